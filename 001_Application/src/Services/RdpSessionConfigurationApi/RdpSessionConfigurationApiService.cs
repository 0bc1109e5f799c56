/*
 * Calls two remote endpoints through TgHttpClient. One fetches launch parameters for a named
 * application on a machine, from a host the caller chooses. The other posts RDP file content
 * together with a key to a fixed signing endpoint and returns the signed text. On error, the
 * parameter lookup returns null, while signing throws an ApiResponseException that carries the
 * response body.
 */
using Application.Dto;
using Common.Exceptions;
using Common.Network;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Application.Services.RdpSessionConfigurationApi
{
    public class RdpSessionConfigurationApiService : IRdpSessionConfigurationApiService
    {
        private readonly TgHttpClient _httpClient;

        public RdpSessionConfigurationApiService(TgHttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<RdpApplicationParametersDto> GetApplicationParametersAsync(string baseUrl, Guid machineId, string applicationName)
        {
            var machineIdParam = $"?machineId={machineId}";
            // URL-encoding keeps spaces and '&' from breaking the query; for example "My App"
            // becomes "My+App".
            var appNameParam = "&appName=" + HttpUtility.UrlEncode(applicationName);

            var request = new HttpRequestMessage(HttpMethod.Get, "https://" + baseUrl + $"/api/connectors/appparams{machineIdParam}{appNameParam}");
            var response = await _httpClient.SendAsync(request).ConfigureAwait(false);

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // A non-success status gives null instead of an exception, so callers must check
                // for null.
                return null;
            }

            return JsonConvert.DeserializeObject<RdpApplicationParametersDto>(content);
        }

        public async Task<string> SignRdpFileContent(string rdpContent, string signingKey)
        {
            var apiEndPoint = new Uri("https://rdp-sign.remotehub.example/api/SignRdpContent/SignContent");
            var request = new HttpRequestMessage(HttpMethod.Post, apiEndPoint);

            // "mfakey" and "rdpContent" are the JSON property names the signing endpoint reads.
            var data = JsonConvert.SerializeObject(new { mfakey = signingKey, rdpContent = rdpContent });

            request.Content = new StringContent(data, Encoding.UTF8, "application/json");

            var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new ApiResponseException(response.StatusCode, content);
            }
            // The body is a JSON string literal, so deserializing it to string removes the quotes
            // and unescapes the signed content.
            return JsonConvert.DeserializeObject<string>(content);
        }
    }
}
