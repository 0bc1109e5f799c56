/*
 * Exception with a fixed message; its constructor takes no arguments.
 */
using System;

namespace Common.Exceptions
{
    public class MachineIsOfflineException : Exception
    {
        public MachineIsOfflineException() : base("The machine is offline.")
        {
        }
    }
}
