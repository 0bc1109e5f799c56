/*
 * Exception with a fixed message asking the user to sign in again.
 */
using System;

namespace Common.Exceptions
{
    public class SessionExpiredException : Exception
    {
        public SessionExpiredException() : base("Your session has expired. Please sign in again.")
        {
        }
    }
}
