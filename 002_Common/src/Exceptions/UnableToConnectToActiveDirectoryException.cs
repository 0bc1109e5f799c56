/*
 * Exception with three constructors: one with a fixed default message, one with a given message,
 * and one with a given message plus the inner failure behind it.
 */
using System;

namespace Common.Exceptions
{
    public class UnableToConnectToActiveDirectoryException : Exception
    {
        public UnableToConnectToActiveDirectoryException() : base("Unable to connect to Active Directory.")
        {
        }

        public UnableToConnectToActiveDirectoryException(string message) : base(message)
        {
        }

        public UnableToConnectToActiveDirectoryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
