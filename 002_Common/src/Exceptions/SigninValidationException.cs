/*
 * Exception with a caller-given message and no other fields.
 */
using System;

namespace Common.Exceptions
{
    public class SigninValidationException : Exception
    {
        public SigninValidationException(string message) : base(message)
        {
        }
    }
}
