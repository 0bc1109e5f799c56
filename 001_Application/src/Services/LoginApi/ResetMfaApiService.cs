/*
 * Calls the MFA reset endpoints of the web API through the injected HttpClientProvider's client.
 * One call is a JSON-bodied PIN reset; the other form-posts the last digits of the phone number
 * for checking. Both map 405, not 403, to AttemptsLimitExceededException. The phone check also
 * maps 409 to VerificationCodeAttemptsExceededException, and all other failures become
 * ApiResponseException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;
using Application.Helpers;
using Common.Exceptions;
using Common.Network;
using Newtonsoft.Json;
using LogManager=NLog.LogManager;
using Logger=NLog.Logger;

namespace Application.Services.LoginApi
{
    public sealed class ResetMfaApiService : IResetMfaApiService
    {
        private static readonly Logger Logger = LogManager.GetLogger("MfaReset");

        private readonly HttpClientProvider _httpClientProvider;

        public ResetMfaApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        public async Task ResetMfaAsync(ResetMfaDto resetMfaRequest, CancellationToken cancellationToken = default)
        {
            // The DTO becomes the request body through the ToJsonContent extension, set in the
            // initializer so the request is complete before it is sent.
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/mfa/ResetWithPin")
                          {
                              Content = resetMfaRequest.ToJsonContent()
                          };

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // A null Content is turned into an empty string, which later deserializes to a null
            // reason rather than throwing.
            var content = response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : string.Empty;

            if (!string.IsNullOrEmpty(content))
            {
                LogHelper.LogWarn(Logger, "ResetMfa", content);
            }

            // This service treats 405 as the attempts limit, while the password management service
            // uses 403.
            if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
            {
                throw new AttemptsLimitExceededException(JsonConvert.DeserializeObject<string>(content));
            }

            throw new ApiResponseException(response.StatusCode, JsonConvert.DeserializeObject<string>(content));
        }

        public async Task<string> VerifyPhoneNumberAsync(string phoneNumberLastDigits, CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, string>
            {
                { "phoneNumberLastDigits", phoneNumberLastDigits }
            };

            var request = new HttpRequestMessage(HttpMethod.Post, "api/auth/mfa/VerifyPhoneNumber");
            request.Content = new FormUrlEncodedContent(data);

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // This is parsed before the status check, so a successful body must be a JSON string;
            // that unquoted string is what the method returns.
            var reason = JsonConvert.DeserializeObject<string>(content);

            if (response.IsSuccessStatusCode)
            {
                return reason;
            }

            // Only a non-empty reason is logged. The exception is thrown either way, with a null
            // reason when the body is empty.
            if (!string.IsNullOrEmpty(reason))
            {
                LogHelper.LogWarn(Logger, "VerifyPhone", reason);
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.MethodNotAllowed:
                    throw new AttemptsLimitExceededException(reason);
                case HttpStatusCode.Conflict:
                    throw new VerificationCodeAttemptsExceededException(reason);
                default:
                    throw new ApiResponseException(response.StatusCode, reason);
            }
        }
    }
}
