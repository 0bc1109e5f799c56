/*
 * Severity of a log entry, numbered from 0 for Debug to 3 for Error.
 */
namespace Domain.Common.Logging
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
    }
}
