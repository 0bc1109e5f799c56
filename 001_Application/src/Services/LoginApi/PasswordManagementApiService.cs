/*
 * Wraps the password reset and password change endpoints of the web API, sending each call through
 * the client held by the injected HttpClientProvider. Methods that carry user input post it as
 * form-urlencoded fields, while the options lookup passes the user id in a GET query. On failure
 * each method reads the body, logs it under the "PasswordManagement" logger and throws. Most
 * methods map 403 to AttemptsLimitExceededException, and other codes fall through to
 * ApiResponseException with the unquoted body as the reason. The SMS path takes two calls: the
 * hash returned by the last-four-digits lookup is passed to the SMS code check.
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
    public sealed class PasswordManagementApiService : IPasswordManagementApiService
    {
        private readonly HttpClientProvider _httpClientProvider;
        /// <summary>
        /// Static, so every instance writes its warnings under the same "PasswordManagement" logger
        /// name.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("PasswordManagement");

        public PasswordManagementApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        public async Task<ResetPasswordOptionsDto> GetResetPasswordOptionsAsync(Guid userId)
        {
            // A Guid interpolates in its default "D" format, 36 characters with hyphens, so it
            // needs no escaping in the query.
            var request = new HttpRequestMessage(HttpMethod.Get, $"/api/adPasswordReset/ForgotPassword?userId={userId}");

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            // The body is read before the status check because both the success DTO and the
            // failure reason come from it.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<ResetPasswordOptionsDto>(content);
            }

            // Error bodies are expected to be a JSON string literal. An empty body yields a null
            // reason, and a body that is not a JSON string makes Newtonsoft throw here, before any
            // status mapping.
            var reason = JsonConvert.DeserializeObject<string>(content);

            // This check tests only for null, so an empty-string reason is still logged.
            if (reason != null)
            {
                LogHelper.LogWarn(Logger, "GetResetOptions", reason);
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    throw new AttemptsLimitExceededException(reason);
                // In this method and in ResetPasswordAsync, 406 maps to
                // SentryCommunicationException. The SMS hash lookup maps 406 to
                // NotValidUserInputException instead.
                case HttpStatusCode.NotAcceptable:
                    throw new SentryCommunicationException(reason);
                default:
                    throw new ApiResponseException(response.StatusCode, reason);
            }
        }

        public async Task ValidateResetPasswordMfaCodeAsync(
            Guid userId,
            string mfaCode,
            CancellationToken cancellationToken = default)
        {
            // FormUrlEncodedContent percent-encodes each key and value, so the code travels in the
            // body as a form field rather than in the URL.
            var data = new Dictionary<string, string>
            {
                { "userId", userId.ToString() },
                { "mfaCode", mfaCode }
            };

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/adPasswordReset/VerifyMfaCode");
            request.Content = new FormUrlEncodedContent(data);

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // A 2xx status is the only success signal; the body is read only when the call failed.
            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var reason = JsonConvert.DeserializeObject<string>(content);

                if (!string.IsNullOrEmpty(reason))
                {
                    LogHelper.LogWarn(Logger, "ValidateMfaCode", reason);
                }

                // There is no 406 mapping here, so every failure other than 403 becomes
                // ApiResponseException.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new AttemptsLimitExceededException(reason);
                }

                throw new ApiResponseException(response.StatusCode, reason);
            }
        }

        /// <summary>
        /// First step of the SMS path. The returned string is the hash that
        /// ValidateResetPasswordSmsCodeAsync expects as smsHash.
        /// </summary>
        public async Task<string> GetResetPasswordSmsHashByLastFourPhoneDigitsAsync(
            Guid userId,
            string lastFourPhoneDigits,
            CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, string>
            {
                { "userId", userId.ToString() },
                { "lastFour", lastFourPhoneDigits }
            };

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/AdPasswordReset/VerifyLastFourDigits");
            request.Content = new FormUrlEncodedContent(data);

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // This is parsed before the status check, so on success the body must also be a JSON
            // string. For example, a body of "abc" in quotes returns abc without the quotes.
            var reason = JsonConvert.DeserializeObject<string>(content);

            if (response.IsSuccessStatusCode)
            {
                return reason;
            }

            if (!string.IsNullOrEmpty(reason))
            {
                LogHelper.LogWarn(Logger, "GetPhoneConfirmation", reason);
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    throw new AttemptsLimitExceededException(reason);
                case HttpStatusCode.NotAcceptable:
                    throw new NotValidUserInputException(reason);
                // 409 maps to VerificationCodeAttemptsExceededException, kept separate from the
                // 403 attempts limit.
                case HttpStatusCode.Conflict:
                    throw new VerificationCodeAttemptsExceededException(reason);
                default:
                    throw new ApiResponseException(response.StatusCode, reason);
            }
        }

        /// <summary>
        /// Sends back the hash from the last-four-digits lookup along with smsCode. It returns
        /// normally only on a 2xx status.
        /// </summary>
        public async Task ValidateResetPasswordSmsCodeAsync(
            Guid userId,
            string smsHash,
            string smsCode,
            CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, string>
            {
                { "userId", userId.ToString() },
                { "smsHash", smsHash },
                { "smsCode", smsCode }
            };

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/AdPasswordReset/VerifySmsCode");
            request.Content = new FormUrlEncodedContent(data);

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var reason = JsonConvert.DeserializeObject<string>(content);

                if (!string.IsNullOrEmpty(reason))
                {
                    LogHelper.LogWarn(Logger, "VerifyPhoneNumber", reason);
                }

                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new AttemptsLimitExceededException(reason);
                }

                throw new ApiResponseException(response.StatusCode, reason);
            }
        }

        public async Task SendResetPasswordEmailAsync(
            Guid userId,
            bool isBranded = false,
            CancellationToken cancellationToken = default)
        {
            // An empty key makes FormUrlEncodedContent write the body as "=" followed by the Guid,
            // which is a bare value rather than a named field.
            var data = new Dictionary<string, string>
            {
                { string.Empty, userId.ToString() }
            };

            // A bool interpolates as "True" or "False", so the query reads isBranded=True or
            // isBranded=False.
            var request = new HttpRequestMessage(HttpMethod.Post, $"/api/AdPasswordReset/SendResetEmail?isBranded={isBranded}");
            request.Content = new FormUrlEncodedContent(data);

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var reason = JsonConvert.DeserializeObject<string>(content);

            if (!string.IsNullOrEmpty(reason))
            {
                LogHelper.LogWarn(Logger, "GetEmailConfirmation", reason);
            }

            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new AttemptsLimitExceededException(reason);
            }

            throw new ApiResponseException(response.StatusCode, reason);
        }

        /// <summary>
        /// Every failure, including 403, surfaces as ApiResponseException; no status code gets its
        /// own mapping.
        /// </summary>
        public async Task ChangePasswordAsync(
            Guid userId,
            string oldPassword,
            string newPassword,
            CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, string>
            {
                { "userId", userId.ToString() },
                { "newPassword", newPassword },
                { "oldPassword", oldPassword }
            };

            var request = new HttpRequestMessage(HttpMethod.Post, $"/api/AdPasswordReset/ChangePassword");
            request.Content = new FormUrlEncodedContent(data);

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var reason = JsonConvert.DeserializeObject<string>(content);

            if (!string.IsNullOrEmpty(reason))
            {
                LogHelper.LogWarn(Logger, "ChangePassword", reason);
            }

            throw new ApiResponseException(response.StatusCode, reason);
        }

        /// <summary>
        /// On success, the JSON string body is unquoted and returned to the caller.
        /// </summary>
        public async Task<string> ResetPasswordAsync(
            Guid userId,
            string password,
            CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, string>
            {
                { "userId", userId.ToString() },
                { "password", password }
            };

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/AdPasswordReset/ResetPassword");
            request.Content = new FormUrlEncodedContent(data);

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var reason = JsonConvert.DeserializeObject<string>(content);

            if (response.IsSuccessStatusCode)
            {
                return reason;
            }

            if (!string.IsNullOrEmpty(reason))
            {
                LogHelper.LogWarn(Logger, "ResetPassword", reason);
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    throw new AttemptsLimitExceededException(reason);
                case HttpStatusCode.NotAcceptable:
                    throw new SentryCommunicationException(reason);
                default:
                    throw new ApiResponseException(response.StatusCode, reason);
            }
        }
        
        /// <summary>
        /// Posts with no request body and takes no cancellation token, so the caller cannot cancel
        /// this call.
        /// </summary>
        public async Task SkipForeverPhoneSetupForPasswordReset()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"/api/auth/mfa/SkipSetupPhoneForPasswordReset");

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!string.IsNullOrEmpty(content))
            {
                // Here the raw body is logged, not the unquoted reason.
                LogHelper.LogWarn(Logger, "SkipPhoneSetupForPasswordReset", content);
            }

            // Deserialization runs inside the throw argument, so a body that is not a JSON string
            // raises a Newtonsoft exception instead of ApiResponseException.
            throw new ApiResponseException(
                             response.StatusCode,
                             JsonConvert.DeserializeObject<string>(content));
        }
    }
}
