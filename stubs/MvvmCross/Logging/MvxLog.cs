// Stand-in for MvvmCross's internal logging: uses the ILoggerFactory registered in the container,
// else writes to standard error.
using System;
using Microsoft.Extensions.Logging;

namespace MvvmCross.Logging
{
    internal static class MvxLog
    {
        public static void Error(Exception exception, string message)
        {
            ILoggerFactory factory = null;
            if (Mvx.IoCProvider?.TryResolve(out factory) == true)
                factory.CreateLogger("MvvmCross").LogError(exception, message);
            else
                Console.Error.WriteLine($"[MvvmCross] {message}: {exception}");
        }
    }
}
