/*
 * Exception with only a message, which callers catch by its type.
 */
using System;

namespace Common.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
