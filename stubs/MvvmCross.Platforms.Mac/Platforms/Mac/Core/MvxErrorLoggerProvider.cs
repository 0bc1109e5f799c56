// Stand-in for the log provider a MvvmCross app's setup plugs in: warnings and errors (with their exception) go to
// standard error, so failures that MvvmCross masks (on the main thread, in bindings, in view models) stay visible.
using System;
using Microsoft.Extensions.Logging;

namespace MvvmCross.Platforms.Mac.Core
{
    internal sealed class MvxErrorLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new Logger(categoryName);

        public void Dispose()
        {
        }

        private sealed class Logger : ILogger
        {
            private readonly string _category;

            public Logger(string category)
            {
                _category = category;
            }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Warning && logLevel != LogLevel.None;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel))
                    return;

                var line = $"[{logLevel}] {_category}: {formatter(state, exception)}";
                Console.Error.WriteLine(exception == null ? line : line + Environment.NewLine + exception);
            }
        }
    }
}
