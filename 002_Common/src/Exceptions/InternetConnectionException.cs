/*
 * Wraps a lower-level failure; HttpClientProvider raises it when a request can't be sent.
 */
using System;

namespace Common.Exceptions
{
    public class InternetConnectionException : Exception
    {
        public InternetConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
