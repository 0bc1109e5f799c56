/*
 * Handles trusted-device sign-in and the device id kept on the server, calling the web API through
 * the injected HttpClientProvider's client with JSON bodies built from anonymous objects. Sign-in
 * throws on every failure status. The id lookup and the id update throw only on 400; for other
 * failures they log the body and return null or false.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;
using Application.Helpers;
using Common.Exceptions;
using Common.Network;
using Domain.Shortcut;
using Newtonsoft.Json;
using LogManager=NLog.LogManager;
using Logger=NLog.Logger;

namespace Application.Services.LoginApi
{
    public sealed class TrustedDeviceApiService : ITrustedDeviceApiService
    {
        private static readonly Logger Logger = LogManager.GetLogger("TrustedDevice");
        
        private readonly HttpClientProvider _httpClientProvider;

        public TrustedDeviceApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        public async Task<LoginResultDto> AuthenticateUserWithTrustedDeviceAsync(string username, HybridEncryptedData encryptedData,
                                                                                 CancellationToken cancellationToken = default)
        {
            // The anonymous object's property names come from the variable names, username and
            // encryptedData, as serialized by ToJsonContent.
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/v2/auth/AuthenticateWithTrustedDevice")
            {
                Content = new { username, encryptedData }.ToJsonContent()
            };

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<LoginResultDto>(content);
            }

            if (!string.IsNullOrEmpty(content))
            {
                LogHelper.LogWarn(Logger, "AuthenticateShortcut", content);
            }

            switch (response.StatusCode)
            {
                // 406 becomes UnableToConnectToActiveDirectoryException with no message, and 409
                // becomes PasswordExpiredException carrying the raw body rather than an unquoted
                // string.
                case HttpStatusCode.NotAcceptable:
                    throw new UnableToConnectToActiveDirectoryException();
                case HttpStatusCode.Conflict:
                    throw new PasswordExpiredException(content);
                default:
                    // The default case passes the HTTP reason phrase, not the body, as the
                    // message.
                    throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }
        }

        public async Task<TrustedDeviceDto> GetTrustedDeviceIdAsync(CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/auth/TrustedDeviceId");

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // 400 is checked first so that it throws with the unquoted body; any other failure
            // status is only logged and yields null.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new ApiResponseException(response.StatusCode, JsonConvert.DeserializeObject<string>(content));
            }
            
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<TrustedDeviceDto>(content);
            }

            LogHelper.LogWarn(Logger, "GetTrustedDevice", content);

            return null;
        }

        public async Task<bool> SetTrustedDeviceIdAsync(string currentDeviceId, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/TrustedDeviceId")
            {
                Content = new { currentDeviceId }.ToJsonContent()
            };

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // This is parsed on every response before the status checks, so the body has to be
            // valid JSON even when the call succeeds.
            var badrequestContent = JsonConvert.DeserializeObject<string>(content);

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new ApiResponseException(response.StatusCode, response.Content != null ? badrequestContent : string.Empty);
            }
            
            if (response.IsSuccessStatusCode)
            {
                // The success body is read as a JSON boolean, for example true, and returned
                // unchanged.
                return JsonConvert.DeserializeObject<bool>(content);
            }

            LogHelper.LogWarn(Logger, "SetTrustedDevice", content);

            // Non-400 failures are logged and reported as false, the same result as a server
            // answer of false.
            return false;
        }
    }
}
