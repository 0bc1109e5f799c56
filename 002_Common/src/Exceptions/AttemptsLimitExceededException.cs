/*
 * Exception that carries only the message its caller passes in.
 */
using System;

namespace Common.Exceptions
{
    public class AttemptsLimitExceededException : Exception
    {
        public AttemptsLimitExceededException(string message) : base(message)
        {
        }
    }
}
