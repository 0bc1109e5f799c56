using System;
using System.Collections.Generic;

namespace Domain.Common
{
    /// <summary>
    /// An error to log: its message, the exception behind it if any, and extra values.
    /// </summary>
    public class Error
    {
        private Error(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public Exception Exception { get; }

        public string Message { get; }

        public IEnumerable<KeyValuePair<string, object>> AdditionalParams { get; } = new List<KeyValuePair<string, object>>();

        public static Error FromMessage(string message)
        {
            return new Error(message, null);
        }
    }
}
