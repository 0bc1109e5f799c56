/*
 * Builds one HttpClient whose requests pass through SessionHandler and then an HttpClientHandler
 * that shares the provider's cookie container. The handler turns send failures into
 * InternetConnectionException and clears the expired flag whenever a response sets a cookie.
 * ExpireSession does the reverse: it marks the base address's cookies expired, sets the flag and
 * raises SessionExpired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Common.Exceptions;

namespace Common.Network
{
    /// <summary>
    /// Owns the one HttpClient of the API services: the server's base address and the cookie that
    /// carries the signed-in session.
    /// </summary>
    public class HttpClientProvider : ISessionManager
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        public HttpClientProvider(string baseUrl)
        {
            var handler = new SessionHandler(this) { InnerHandler = new HttpClientHandler { CookieContainer = _cookies } };
            // baseUrl must be an absolute address, since Uri throws otherwise.
            Client = new HttpClient(handler) { BaseAddress = new Uri(baseUrl) };
        }

        public HttpClient Client { get; }

        public bool IsCurrentSessionExpired { get; private set; }

        public event EventHandler SessionExpired;

        public void ExpireSession()
        {
            foreach (var cookie in GetCookies())
                cookie.Expired = true;
            IsCurrentSessionExpired = true;
            // Raised after the flag is set, so handlers read IsCurrentSessionExpired as true.
            SessionExpired?.Invoke(this, EventArgs.Empty);
        }

        public List<Cookie> GetCookies()
        {
            // Lists only the cookies that the container would send to the base address.
            return _cookies.GetCookies(Client.BaseAddress).Cast<Cookie>().ToList();
        }

        /// <summary>
        /// A server that can't be reached becomes InternetConnectionException; a new session
        /// cookie ends the expired state.
        /// </summary>
        private class SessionHandler : DelegatingHandler
        {
            private readonly HttpClientProvider _provider;

            public SessionHandler(HttpClientProvider provider)
            {
                _provider = provider;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                HttpResponseMessage response;
                try
                {
                    response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
                catch (HttpRequestException ex)
                {
                    // Cancellation and time-out aren't HttpRequestException, so they pass through
                    // unchanged.
                    throw new InternetConnectionException("The server can't be reached. Please check your internet connection.", ex);
                }

                // Any Set-Cookie header counts, whatever the status code; error answers are
                // returned as they are, not thrown.
                if (response.Headers.Contains("Set-Cookie"))
                    _provider.IsCurrentSessionExpired = false;
                return response;
            }
        }
    }
}
