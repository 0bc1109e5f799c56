/*
 * Fetches branding for a domain from the web API using the client held by the injected
 * HttpClientProvider, and turns the JSON body into a BrandingDto. A failure status does not throw:
 * the body is logged as a warning and null is returned, so callers must handle a missing result.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Application.Dto;
using Application.Helpers;
using Common.Network;
using Newtonsoft.Json;
using LogManager=NLog.LogManager;
using Logger=NLog.Logger;

namespace Application.Services.BrandingApi
{
    public sealed class BrandingApiService : IBrandingApiService
    {
        private static readonly Logger Logger = LogManager.GetLogger("Branding");

        private readonly HttpClientProvider _httpClientProvider;

        public BrandingApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        public async Task<BrandingDto> GetBrandingAsync(Guid domainId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/Company/GetNativeBranding?domainId={domainId}");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<BrandingDto>(content);
            }

            // An empty error body is not logged, but null is still returned to the caller.
            if (!string.IsNullOrEmpty(content))
            {
                LogHelper.LogWarn(Logger, "GetBranding", content);
            }

            return null;
        }
    }
}
