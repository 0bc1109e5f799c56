/*
 * Exception for an API answer, built from a status code and a message.
 */
using System;

namespace Common.Exceptions
{
    public class ApiResponseException : Exception
    {
        public ApiResponseException(System.Net.HttpStatusCode statusCode, string message) : base(message)
        {
        }
    }
}
