/*
 * Exception carrying only the message that its thrower passes in.
 */
using System;

namespace Common.Exceptions
{
    public class PasswordExpiredException : Exception
    {
        public PasswordExpiredException(string message) : base(message)
        {
        }
    }
}
