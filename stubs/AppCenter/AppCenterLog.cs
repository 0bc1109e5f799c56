// Stand-in for App Center's reporting channel: everything tracked is written to standard error.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    internal static class AppCenterLog
    {
        public static void Write(string kind, string text, IDictionary<string, string> properties)
        {
            var details = properties == null || properties.Count == 0
                ? string.Empty
                : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            System.Console.Error.WriteLine($"[AppCenter] {kind}: {text}{details}");
        }
    }
}
