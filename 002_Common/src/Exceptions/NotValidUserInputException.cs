/*
 * Exception for refused user input. Its LoginErrorType stays None (0) unless the exception is
 * built with the constructor that takes one, so the other two constructors never set it.
 */
using System;
using Common.Enums;

namespace Common.Exceptions
{
    public class NotValidUserInputException : Exception
    {
        public NotValidUserInputException(string message) : base(message)
        {
        }

        public NotValidUserInputException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public NotValidUserInputException(string message, LoginErrorType loginErrorType) : base(message)
        {
            LoginErrorType = loginErrorType;
        }

        public LoginErrorType LoginErrorType { get; }
    }
}
