// Stand-in for App Center Analytics: sessions and events go to the log.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void StartSession()
        {
            AppCenterLog.Write("Session", "started", null);
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenterLog.Write("Event", name, properties);
        }
    }
}
