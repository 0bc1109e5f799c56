/*
 * Talks to the MFA setup endpoints of the web API through the injected HttpClientProvider's
 * client. It loads the country list, asks the server for a verification code by email or text
 * message, and posts MFA data and an SMS PIN for checking. The code requests return an
 * MfaVerificationCodeDto on success and map 409 to VerificationCodeAttemptsExceededException. The
 * two POSTs report 400 as false, and the country lookup returns an empty dictionary on a failure
 * status.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;
using Application.Helpers;
using Application.Models;
using Common.Exceptions;
using Common.Network;
using Newtonsoft.Json;
using LogManager=NLog.LogManager;
using Logger=NLog.Logger;

namespace Application.Services.LoginApi
{
    public sealed class SetupMfaApiService : ISetupMfaApiService
    {
        private static readonly Logger Logger = LogManager.GetLogger("MfaSetup");

        private readonly HttpClientProvider _httpClientProvider;

        public SetupMfaApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        public async Task<Dictionary<string, CountryDto>> GetCountriesListAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/Countries");

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // The body is first read from the stream as an untyped JSON token, then written
                // back out with ToString and parsed again into a dictionary keyed by string.
                var jsonSerializer = JsonSerializer.CreateDefault();
                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                var jsonTextReader = new JsonTextReader(new StreamReader(stream));
                var deserializedResponse = jsonSerializer.Deserialize(jsonTextReader);

                // A JSON null body leaves the token null, and the empty-string fallback then
                // deserializes to null, so this path can return null rather than an empty
                // dictionary.
                return JsonConvert.DeserializeObject<Dictionary<string, CountryDto>>(deserializedResponse?.ToString() ?? string.Empty);
            }

            if (response.Content != null)
            {
                var content = await response.Content.ReadAsStringAsync();
                LogHelper.LogWarn(Logger, "GetCountries", content);
            }

            // A failure status never throws; callers get an empty dictionary, and only the log
            // shows the cause.
            return new Dictionary<string, CountryDto>();
        }

        public async Task<MfaVerificationCodeDto> RequestVerificationCodeByEmailAsync(string userEmail, System.Guid userId, CancellationToken cancellationToken = default)
        {
            // The email is escaped before it is put into the query string.
            var urlQuery = $"api/auth/mfa/RequestVerificationCodeByEmail?emailAddress={System.Uri.EscapeDataString(userEmail ?? string.Empty)}&userId={userId}";

            var request = new HttpRequestMessage(HttpMethod.Get, urlQuery);

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<MfaVerificationCodeDto>(content);
            }

            // The reason is parsed only on failure, and a body that is not a JSON string throws
            // here.
            var reason = JsonConvert.DeserializeObject<string>(content);

            // The check uses the parsed reason, but the raw body is what gets logged.
            if (!string.IsNullOrEmpty(reason))
            {
                LogHelper.LogWarn(Logger, "RequestMfa", content);
            }

            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new VerificationCodeAttemptsExceededException(reason);
            }
            
            throw new ApiResponseException(response.StatusCode, reason);
        }

        public async Task<MfaVerificationCodeDto> RequestVerificationCodeByTextMessageAsync(string phoneNumber, int dialCode, System.Guid userId, CancellationToken cancellationToken = default)
        {
            // This overload always sends isMfaSetup=True; the five-argument form lets a caller
            // pass false.
            return await RequestVerificationCodeByTextMessageAsync(phoneNumber, dialCode, true, userId, cancellationToken);
        }
        
        public async Task<MfaVerificationCodeDto> RequestVerificationCodeByTextMessageAsync(
            string phoneNumber,
            int dialCode,
            bool isMfaSetup,
            System.Guid userId,
            CancellationToken cancellationToken = default)
        {
            // The values are interpolated directly: dialCode as decimal digits, isMfaSetup as True
            // or False, and userId in the Guid "D" format.
            var urlQuery = $"api/auth/mfa/RequestVerificationCodeByTextMessage?toPhone={phoneNumber}&code={dialCode}&isMfaSetup={isMfaSetup}&userId={userId}";

            var request = new HttpRequestMessage(HttpMethod.Get, urlQuery);
            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<MfaVerificationCodeDto>(content);
            }

            var reason = JsonConvert.DeserializeObject<string>(content);

            if (!string.IsNullOrEmpty(reason))
            {
                LogHelper.LogWarn(Logger, "RequestMfa", content);
            }

            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                throw new VerificationCodeAttemptsExceededException(reason);
            }
            
            throw new ApiResponseException(response.StatusCode, reason);
        }

        public async Task<bool> SendNewMfaAsync(MfaDataDto data, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/mfa/SetMfa")
            {
                Content = data.ToJsonContent()
            };

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // A 400 returns false before EnsureSuccessStatusCode, which would otherwise throw
            // HttpRequestException for it.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                return false;
            }

            // Any other non-2xx status throws HttpRequestException, and the response body is never
            // read or logged.
            response.EnsureSuccessStatusCode();

            return true;
        }

        public async Task<bool> VerifySmsPinAsync(SmsVerificationDto verificationModel, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/auth/mfa/VerifySms")
            {
                Content = verificationModel.ToJsonContent()
            };

            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // Same contract as SendNewMfaAsync: 400 gives false, other failures throw, and 2xx
            // gives true.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                return false;
            }

            response.EnsureSuccessStatusCode();

            return true;
        }
    }
}
