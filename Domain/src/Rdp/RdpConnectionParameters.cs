using System;
using System.Web;

namespace Domain.Rdp
{
    /// <summary>
    /// The connector address that opens one remote session. The session is named by the
    /// address's connectionId query value, else by its last path segment.
    /// </summary>
    public class RdpConnectionParameters
    {
        private RdpConnectionParameters(Uri uri, string connectionId)
        {
            Uri = uri;
            ConnectionId = connectionId;
        }

        public Uri Uri { get; }

        public string ConnectionId { get; }

        public static RdpConnectionParameters FromUri(Uri uri)
        {
            var connectionId = HttpUtility.ParseQueryString(uri.Query)["connectionId"] ?? uri.Segments[uri.Segments.Length - 1].Trim('/');
            return new RdpConnectionParameters(uri, connectionId);
        }
    }
}
