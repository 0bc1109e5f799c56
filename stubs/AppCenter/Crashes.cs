// Stand-in for App Center Crashes: handled errors go to the log.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenterLog.Write("Error", exception?.ToString(), properties);
        }
    }
}
