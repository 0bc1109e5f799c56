/*
 * Exception holding a caller-given message, which callers catch by its type.
 */
using System;

namespace Common.Exceptions
{
    public class SentryCommunicationException : Exception
    {
        public SentryCommunicationException(string message) : base(message)
        {
        }
    }
}
