/*
 * Wraps the authentication endpoints of a remote HTTP API. Each public method builds one request
 * with a relative path, which is resolved against the base address of the client held by the
 * injected HttpClientProvider, and sends it. On success most methods deserialize the JSON body
 * into a DTO or a bool. On failure the body is logged under a per-method tag, selected status
 * codes become domain exceptions, and the rest mostly end in ApiResponseException carrying the
 * status and reason phrase. The class keeps no per-call state: the logger is static and the
 * provider is only read.
 */
using Application.Dto;
using Application.Helpers;
using Common.Exceptions;
using Common.Network;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Services.LoginApi
{
    public class LoginApiService : ILoginApiService
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("LoginApi");
        private readonly HttpClientProvider _httpClientProvider;

        public LoginApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        /// <summary>
        /// Asks the server whether a login name may sign in, posting it as the form field
        /// domainusername. The body is read before the status is checked, so the same text serves
        /// as the success payload or as the warning log entry.
        /// </summary>
        public async Task<SigninValidationResultDto> PerformSignInValidationAsync(string userLogin)
        {
            var bodyContent = new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                {"domainusername", userLogin}
            });

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/performsigninvalidation");
            request.Content = bodyContent;

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
                return JsonConvert.DeserializeObject<SigninValidationResultDto>(result);

            if (!string.IsNullOrEmpty(result))
                LogHelper.LogWarn(Logger, "ValidateEmail", result);

            // Only 400 and 403 get their own exceptions, and the 400 case puts the login into the
            // inner SigninValidationException message. Every other failure status reaches the
            // ApiResponseException below, which carries the reason phrase; the body is only
            // logged.
            switch (response.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    throw new LoginException("Invalid login email address.",
                        new SigninValidationException($"Could not validate email address: {userLogin}"));
                case HttpStatusCode.Forbidden:
                    throw new LimitedAccessException(Common.Resources.ExceptionMessage_BlockedAccountFromLogin);
            }

            throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Posts the user name, password and MFA pin as form fields. The cancellation token goes to
        /// SendAsync only, so it does not interrupt the body read that follows.
        /// </summary>
        public async Task<LoginResultDto> AuthenticateUserAsync(string userName, string password, string mfaPin, CancellationToken cancellationToken = default)
        {
            var bodyContent = new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
            {
                { "username", userName },
                { "password", password },
                { "mfapin", mfaPin }
            });

            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/authenticateuser");
            request.Content = bodyContent;

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
                return JsonConvert.DeserializeObject<LoginResultDto>(resultContent);

            if (!string.IsNullOrEmpty(resultContent))
                LogHelper.LogWarn(Logger, "Authenticate", resultContent);

            switch (response.StatusCode)
            {
                case HttpStatusCode.Forbidden:
                    throw new LimitedAccessException(Common.Resources.ExceptionMessage_BlockedAccountFromLogin);
                // A 409 is treated as an expired password, and the raw response body becomes the
                // exception message unchanged.
                case HttpStatusCode.Conflict:
                    throw new PasswordExpiredException(resultContent);
            }

            throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Sends the user name and the hybrid-encrypted token as a JSON body whose property names,
        /// userName and token, come from the anonymous object.
        /// </summary>
        public async Task<LoginResultDto> AzureAdUserAuthenticateAsync(string userName, HybridEncryptedData token, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/AzureAdAuthenticate");
            request.Content = new { userName, token }.ToJsonContent();

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
                return JsonConvert.DeserializeObject<LoginResultDto>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            // Every failure status, 403 included, ends in ApiResponseException here. Only a null
            // Content skips the log, so an empty body is still logged.
            if (response.Content != null)
            {
                var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                LogHelper.LogWarn(Logger, "AzureAdAuthenticate", resultContent);
            }

            throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Ends the server session; a successful body must be a JSON boolean, which becomes the
        /// return value.
        /// </summary>
        public async Task<bool> LogoutAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/logout");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
                return JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            if (response.Content != null)
            {
                var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                LogHelper.LogWarn(Logger, "LogOut", resultContent);
            }

            throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
        }

        public async Task RequestMfaCodeAsync(Guid userId)
        {
            // The Guid is written in its default hyphenated form, which needs no URL escaping.
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/auth/RequestMfaCode" + $"?userId={userId}");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
                return;

            var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The body is parsed before the status is inspected; its members are read only when it
            // is a JSON object. For 409 it must be a JSON string. A body that is no JSON, such as a
            // gateway's error page, is left unparsed, so the status still reaches the caller.
            dynamic parsedResponse = null;
            try
            {
                parsedResponse = JsonConvert.DeserializeObject<object>(resultContent);
            }
            catch (JsonReaderException)
            {
            }

            if (!string.IsNullOrEmpty(resultContent))
                LogHelper.LogWarn(Logger, "RequestMfa", resultContent);

            switch (response.StatusCode)
            {
                // Worked case: a 403 with {"errorMessage":"Wait","seconds":30} throws
                // RapidRequestException("Wait", 30). A 403 whose body is not an object skips this
                // case and reaches the default branch.
                case HttpStatusCode.Forbidden when parsedResponse is Newtonsoft.Json.Linq.JObject:
                    string message = parsedResponse.errorMessage;
                    int seconds = Convert.ToInt32(parsedResponse.seconds);
                    throw new RapidRequestException(message, seconds);
                case HttpStatusCode.Conflict:
                    var errorMessage = JsonConvert.DeserializeObject<string>(resultContent);
                    throw new VerificationCodeAttemptsExceededException(errorMessage);
                default:
                    // Falls back to the reason phrase when the body is no object with a message.
                    throw new ApiResponseException(response.StatusCode, (parsedResponse as Newtonsoft.Json.Linq.JObject)?["message"]?.ToString() ?? response.ReasonPhrase);
            }
        }

        /// <inheritdoc />
        public async Task<UserInfoDto> GetUserInfoAsync(CancellationToken cancellationToken = default)
        {
            // Unlike the other paths in this class, this one has no leading slash, so it resolves
            // under the base address's path rather than from its root.
            var request = new HttpRequestMessage(HttpMethod.Get, "api/Account/GetInitialUserData");

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // Failure is checked first here, and the body is read on only one of the two branches.
            if (!response.IsSuccessStatusCode)
            {
                if (response.Content != null)
                {
                    var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    LogHelper.LogWarn(Logger, "GetUserInfo", resultContent);
                }

                throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }

            return JsonConvert.DeserializeObject<UserInfoDto>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        /// <inheritdoc />
        public async Task<bool> CheckIfMfaSetupWithTGAuthenticatorAsync(string userEmail)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/auth/mfa/IsTgAuthenticator" + $"?email={Uri.EscapeDataString(userEmail)}");

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }

            if (response.Content != null)
            {
                var resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                LogHelper.LogWarn(Logger, "CheckMfaSetup", resultContent);
            }

            // Any failure status is logged and then answered with true, the same value a
            // successful positive check returns.
            return true;
        }
    }
}
