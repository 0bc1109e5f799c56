/*
 * Times a using block and reports the elapsed time through the supplied callback on disposal, but
 * only while a debugger is attached. Without a debugger nothing is measured or logged.
 */
using System;
using System.Diagnostics;

namespace Application.Helpers
{
    public class PerformanceWatcher : IDisposable
    {
        public PerformanceWatcher(Action<string> logTime, string operationName)
        {
            _logTime = logTime;
            _operationName = operationName;

            if (Debugger.IsAttached) StartTimer();
        }

        private void StartTimer()
        {
            _watcher = new Stopwatch();
            _watcher.Start();
        }

        public void Dispose()
        {
            // _disposed ensures repeated Dispose calls report only once.
            if (!_disposed & Debugger.IsAttached)
            {
                _disposed = true;
                StopTimer();
            }
        }

        private void StopTimer()
        {
            _watcher.Stop();
            _logTime($"Operation '{_operationName}' completed in: {_watcher.Elapsed}");
        }

        private readonly Action<string> _logTime;
        private Stopwatch _watcher;
        private readonly string _operationName;
        private bool _disposed;
    }
}
