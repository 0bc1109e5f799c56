/*
 * Exception that keeps the failure behind it as its inner exception.
 */
using System;

namespace Common.Exceptions
{
    public class LoginException : Exception
    {
        public LoginException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
