/*
 * Wraps a remote REST API for reading and changing RDP configuration for domains and users. Every
 * method sends its request through the HttpClient that HttpClientProvider holds. Each method
 * builds an HttpRequestMessage, sends it and reads the result as JSON with Newtonsoft. A
 * non-success status becomes an ApiResponseException that carries the status code and either the
 * reason phrase or the response body. The configuration getters replace a null result with a
 * default configuration. ReceiveConfigurationForUserOrDefaultAsync turns any failure of the user
 * lookup into a fullscreen-only configuration, so its callers never see an exception.
 */
using Application.Dto;
using Common.Exceptions;
using Common.Network;
using Domain.Rdp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Services.RdpConfigurationApi
{
    public class RdpConfigurationApiService : IRdpConfigurationApiService
    {
        /// <summary>
        /// Source of the client used for every call here; because most request paths are relative,
        /// the client must already have a base address set.
        /// </summary>
        private readonly HttpClientProvider _httpClientProvider;

        public RdpConfigurationApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
        }

        public async Task<DomainShortDataDto> GetAssignedDomainAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Asks the server for only active domains and expects one domain object back, not a
            // list.
            var request = new HttpRequestMessage(HttpMethod.Get, "api/Domains/GetDomainShortData?&onlyActiveDomains=true");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<DomainShortDataDto>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }

            // Any non-success status ends here; the exception carries the status code and reason
            // phrase.
            throw new ApiResponseException(response.StatusCode, response?.ReasonPhrase);
        }

        public async Task<IEnumerable<DomainShortDataDto>> GetCustomerDomainsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "api/Domains/GetCustomerDomains?onlyShortData=true&onlyActiveDomains=true");
            // This is the only method that passes its cancellation token to SendAsync, so only
            // this call can be aborted by the caller.
            var response = await _httpClientProvider.Client.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // The body is expected to be a JSON array; a literal null body gives a null
                // result, not an empty sequence.
                return JsonConvert.DeserializeObject<IEnumerable<DomainShortDataDto>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }

            throw new ApiResponseException(response.StatusCode, response?.ReasonPhrase);
        }

        public async Task UpdateDomainsRdpConfigurationAsync(RdpConfiguration configuration, IEnumerable<Guid> domainIds)
        {
            // The anonymous object becomes one JSON body with the properties "configuration" and
            // "domainIds", so both values travel in a single request.
            var parameters = JsonConvert.SerializeObject(new { configuration, domainIds });
            var request = new HttpRequestMessage(HttpMethod.Post, "api/Connectors/UpdateRdpConfigsForDomains")
            {
                Content = new StringContent(parameters, Encoding.UTF8, "application/json")
            };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // On success nothing is read from the body; a failure reports only the reason
                // phrase.
                throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }
        }

        public async Task UpdateUserRdpConfigurationAsync(RdpConfiguration configuration)
        {
            // Unlike the domain update, the configuration is the whole body with no wrapping
            // object.
            var configurationParam = JsonConvert.SerializeObject(configuration);
            var request = new HttpRequestMessage(HttpMethod.Post, "api/Connectors/UpdateUserRdpConfigs")
            {
                Content = new StringContent(configurationParam, Encoding.UTF8, "application/json")
            };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // Here the error message is the response body text, or an empty string when there
                // is no content, rather than the reason phrase.
                throw new ApiResponseException(response.StatusCode, response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : string.Empty);
            }
        }

        public Task ResetRdpConfigurationAsync(Guid domainId)
        {
            // Wraps the single id in a one-element array so that both overloads send the same
            // request, a JSON array with one GUID.
            return ResetRdpConfigurationAsync(new Guid[] { domainId });
        }

        public async Task ResetRdpConfigurationAsync(IEnumerable<Guid> domainIds)
        {
            // The ids are sent as a bare JSON array; an empty sequence gives "[]".
            string content = JsonConvert.SerializeObject(domainIds);
            // Because this path starts with "/", it resolves from the host root of the base
            // address, so any path segment in the base address is dropped.
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/Connectors/ResetRdpConfiguration")
            {
                Content = new StringContent(content, Encoding.UTF8, "application/json")
            };

            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new ApiResponseException(response.StatusCode, response.ReasonPhrase);
            }
        }

        public async Task<RdpConfiguration> GetRdpConfigurationForDomainAsync(Guid domainId)
        {
            // The Guid is formatted in its default hyphenated form with 8-4-4-4-12 hex digits.
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/Connectors/GetRdpConfigurationForDomain?domainId={domainId}");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiResponseException(response.StatusCode, response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : string.Empty);
            }

            // If the body deserializes to null, for example the text "null", the domain default
            // from PrepareDefaultConfiguration is returned instead.
            return JsonConvert.DeserializeObject<RdpConfiguration>(await response.Content.ReadAsStringAsync().ConfigureAwait(false))
                ?? RdpConfiguration.PrepareDefaultConfiguration();
        }

        public async Task<RdpConfiguration> ReceiveConfigurationForUserAsync(Guid userId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/Connectors/GetRdpSessionConfiguration?userId={userId}");
            var response = await _httpClientProvider.Client.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new ApiResponseException(response.StatusCode, response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : string.Empty);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The template only tells Newtonsoft the shape: the server nests the configuration
            // under a "rdpConfiguration" property, and any other properties are ignored.
            var anonymousTypeDefinition = new { rdpConfiguration = default(RdpConfiguration) };

            // A missing or null "rdpConfiguration" gives a plain new RdpConfiguration with
            // constructor defaults, not PrepareDefaultConfiguration.
            return JsonConvert.DeserializeAnonymousType(content, anonymousTypeDefinition).rdpConfiguration
                ?? new RdpConfiguration();
        }

        public async Task<RdpConfiguration> ReceiveConfigurationForUserOrDefaultAsync(Guid userId)
        {
            try
            {
                // Any exception is caught, both API errors and transport or JSON failures.
                return await ReceiveConfigurationForUserAsync(userId);
            }
            catch (Exception)
            {
                // The fallback sets only ScreenMode; every other property keeps its constructor
                // default.
                return new RdpConfiguration { ScreenMode = ScreenMode.Fullscreen };
            }
        }
    }
}
