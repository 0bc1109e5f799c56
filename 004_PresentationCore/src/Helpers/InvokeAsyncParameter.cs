/*
 * Options for an async invocation: a busy-state flag plus success and exception callbacks.
 */
using System;

namespace Presentation.Core.Helpers
{
    public class InvokeAsyncParameter
    {
        public InvokeAsyncParameter()
        {
            // Busy state is on unless a caller turns it off.
            UseBusyState = true;
        }

        public bool UseBusyState { get; set; }

        public Action OnSuccess { get; set; }

        public Action<Exception> OnException { get; set; }
    }
}
