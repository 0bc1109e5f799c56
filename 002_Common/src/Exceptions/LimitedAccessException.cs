/*
 * Exception with a caller-given message and no further data.
 */
using System;

namespace Common.Exceptions
{
    public class LimitedAccessException : Exception
    {
        public LimitedAccessException(string message) : base(message)
        {
        }
    }
}
