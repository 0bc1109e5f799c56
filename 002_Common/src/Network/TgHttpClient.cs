using System.Net.Http;

namespace Common.Network
{
    /// <summary>
    /// An HttpClient for calls with absolute addresses, outside the signed-in session.
    /// </summary>
    public class TgHttpClient : HttpClient
    {
    }
}
