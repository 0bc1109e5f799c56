/*
 * Exception with a caller-given message; nothing else is stored.
 */
using System;

namespace Common.Exceptions
{
    public class VerificationCodeAttemptsExceededException : Exception
    {
        public VerificationCodeAttemptsExceededException(string message) : base(message)
        {
        }
    }
}
