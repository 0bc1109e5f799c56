/*
 * Exception built from a message and a count of seconds.
 */
using System;

namespace Common.Exceptions
{
    public class RapidRequestException : Exception
    {
        public RapidRequestException(string message, int seconds) : base(message)
        {
        }
    }
}
