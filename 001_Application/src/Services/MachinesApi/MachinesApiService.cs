/*
 * Fetches machine, domain and published-application lists and a connector address from a remote
 * HTTP API, and asks it to encrypt text. The public methods only build a relative request path and
 * hand the request to GetResultAsync or GetPaginationResultAsync. Both of these go through
 * GetResponseAsync, which sends the request and logs any failure body under a tag, then either
 * throws ApiResponseException or runs an optional onError callback. Successful bodies are streamed
 * into one shared JsonSerializer, and list calls add PaginationInfo read from the X-Pagination
 * response header.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Domain;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Common.Exceptions;
using Common.Network;
using Application.PublishedApps.Models;
using Application.Apps.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace Application.Services.MachinesApi
{
    public class MachinesApiService : IMachinesApiService
    {
        private static readonly Logger Logger = LogManager.GetLogger("MachinesApi");
        /// <summary>
        /// Used by every DeserializeContent call. DateTimeZoneHandling.Utc converts parsed DateTime
        /// values to UTC, but GetPaginationInfo uses JsonConvert directly and so does not get this
        /// setting.
        /// </summary>
        private readonly JsonSerializer _serializer;
        private readonly HttpClientProvider _httpClientProvider;

        public MachinesApiService(HttpClientProvider clientProvider)
        {
            _httpClientProvider = clientProvider;
            _serializer = new JsonSerializer() { DateTimeZoneHandling = DateTimeZoneHandling.Utc };
        }

        /// <summary>
        /// Sends the text URL-encoded in the query string, whereas SecureEncryptAsync posts the
        /// same text as a JSON body.
        /// </summary>
        [Obsolete]
        public async Task<string> EncryptAsync(string text)
        {
            var query = "?text=" + HttpUtility.UrlEncode(text);

            var request = new HttpRequestMessage(HttpMethod.Get, "api/encryption/encrypt" + query);
            return await GetResultAsync<string>(request, CancellationToken.None, "Encrypt");
        }

        /// <inheritdoc />
        public async Task<Uri> GetConnectorUriAsync(Guid machineId, string userLogin, string passwordHash, string applicationName = null)
        {
            // A null applicationName concatenates as nothing, so appName is simply omitted. The
            // other values are URL-encoded; for example, a space in the login becomes +.
            var query = $"?machineId={machineId}&userLogin={HttpUtility.UrlEncode(userLogin)}&passwordHash={HttpUtility.UrlEncode(passwordHash)}"
                + (applicationName == null ? null : $"&appName={HttpUtility.UrlEncode(applicationName)}");

            var request = new HttpRequestMessage(HttpMethod.Get, "api/connectors/getconnectoruri" + query);
            // The callback runs only for non-success statuses. 403, 406 and 405 become specific
            // exceptions, and any other status throws HttpRequestException through
            // EnsureSuccessStatusCode, so the callback never returns for a failed response.
            var result = await GetResultAsync<object>(request, CancellationToken.None, "GetConnectorUri", async resp =>
            {
                switch (resp.StatusCode)
                {
                    case HttpStatusCode.Forbidden:
                        throw new NotEnoghLicencesException();
                    case HttpStatusCode.NotAcceptable:
                        throw new RapidClicksNotAcceptableException();
                    case HttpStatusCode.MethodNotAllowed:
                        throw new MachineIsOfflineException();
                    default:
                        resp.EnsureSuccessStatusCode();
                        break;
                }
            });

            // The body is read as a loose object, turned back into text and parsed to reach
            // connectorUri. A missing property casts to null, which the Uri constructor rejects.
            return new Uri((string)JObject.Parse(result.ToString())["connectorUri"]);
        }

        /// <inheritdoc />
        public async Task<bool> HasMachinesAsync(CancellationToken cancellationToken)
        {
            // Only personal users cost a request: any other role returns true at once. For
            // personal users the null search attributes append nothing to the path, so the
            // server's default page is loaded and checked for at least one machine.
            return !RolesHelper.IsPersonalUser(ApplicationContext.Instance.UserRole) || (await LoadPersonalUserMachinesAsync(null, cancellationToken).ConfigureAwait(false)).Result.Any();
        }

        /// <inheritdoc />
        public async Task<PaginationResult<PublishedAppDto>> LoadAssignedPublishedAppsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            // searchAttributes is appended verbatim, so the caller must supply the leading ? and
            // any encoding.
            var requestUri = "api/v2/MachinesApplications/GetAssignedPublishedApplications" + searchAttributes;

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await GetPaginationResultAsync<PublishedAppDto>(request, "LoadApps", cancellationToken);
        }

        public async Task<PaginationResult<CustomerDomainDto>> LoadCustomerDomainsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = "api/v2/Domains/GetCustomerDomains" + searchAttributes;

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await GetPaginationResultAsync<CustomerDomainDto>(request, "LoadDomains", cancellationToken);
        }

        /// <inheritdoc />
        public async Task<PaginationResult<CustomerMachineDto>> LoadCustomerMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = "api/v2/machines/CustomerDomainMachines" + searchAttributes;

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await GetPaginationResultAsync<CustomerMachineDto>(request, "LoadCustomerMachines", cancellationToken);
        }

        /// <inheritdoc />
        public async Task<PaginationResult<CustomerPublishedAppDto>> LoadCustomerPublishedAppsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = "api/v2/MachinesApplications/GetCustomerPublishedApplications" + searchAttributes;

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await GetPaginationResultAsync<CustomerPublishedAppDto>(request, "LoadCustomerMachines", cancellationToken);
        }

        /// <inheritdoc />
        public async Task<PaginationResult<UserMachineDto>> LoadMspMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = "api/v2/Machines/DomainMachines" + searchAttributes;

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await GetPaginationResultAsync<UserMachineDto>(request, "LoadMachines", cancellationToken);
        }

        /// <inheritdoc />
        public async Task<PaginationResult<UserMachineDto>> LoadPersonalUserMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = "api/v2/Machines/PersonalMachines" + searchAttributes;

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await GetPaginationResultAsync<UserMachineDto>(request, "LoadMachines", cancellationToken);
        }

        /// <inheritdoc />
        public async Task<PaginationResult<UserMachineDto>> LoadUserRoleMachinesAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            var requestUri = "api/v2/Machines/AssignedMachines" + searchAttributes;

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
            return await GetPaginationResultAsync<UserMachineDto>(request, "LoadMachines", cancellationToken);
        }

        /// <inheritdoc />
        public async Task<string> SecureEncryptAsync(string text)
        {
            // The text is serialized as a JSON string literal, so quotes and backslashes inside it
            // are escaped rather than read as JSON syntax.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/encryption/encrypt");
            request.Content = new StringContent(JsonConvert.SerializeObject(text), Encoding.UTF8, "application/json");

            return await GetResultAsync<string>(request, CancellationToken.None, "Encrypt");
        }

        /// <summary>
        /// Reads the whole body as a JSON array of T and pairs it with paging data from the headers
        /// of the same response.
        /// </summary>
        private async Task<PaginationResult<T>> GetPaginationResultAsync<T>(HttpRequestMessage requestMessage, string tag,
            CancellationToken cancellationToken, Func<HttpResponseMessage, ValueTask> onError = null)
        {
            var response = await GetResponseAsync(requestMessage, cancellationToken, tag, onError).ConfigureAwait(false);
            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

            return new PaginationResult<T>(DeserializeContent<IEnumerable<T>>(stream), GetPaginationInfo(response));
        }

        private async Task<T> GetResultAsync<T>(HttpRequestMessage requestMessage,
            CancellationToken cancellationToken, string tag, Func<HttpResponseMessage, ValueTask> onError = null)
        {
            var response = await GetResponseAsync(requestMessage, cancellationToken, tag, onError).ConfigureAwait(false);
            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

            return DeserializeContent<T>(stream);
        }

        private async Task<HttpResponseMessage> GetResponseAsync(HttpRequestMessage requestMessage,
            CancellationToken cancellationToken, string tag, Func<HttpResponseMessage, ValueTask> onError = null)
        {
            // A token already canceled throws the shared CheckoutException.Canceled before
            // anything is sent; cancellation after the send has begun surfaces from SendAsync
            // instead.
            if (cancellationToken.IsCancellationRequested)
                throw CheckoutException.Canceled;

            var response = await _httpClientProvider.Client.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // A null Content falls back to the reason phrase. An empty body yields an empty
                // message, which is neither logged nor replaced.
                var errorMessage = response.Content == null ? response.ReasonPhrase : await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(errorMessage))
                    LogHelper.LogWarn(Logger, tag, errorMessage);

                if (onError == null)
                    throw new ApiResponseException(response.StatusCode, errorMessage);

                // If onError returns without throwing, the failed response is handed back and its
                // body is deserialized as if it were a success.
                await onError(response);
            }

            return response;
        }

        private T DeserializeContent<T>(Stream stream)
        {
            // Disposing the readers also disposes the response stream, so each stream is
            // deserialized only once.
            using var textReader = new StreamReader(stream);
            using var jsonReader = new JsonTextReader(textReader);

            return _serializer.Deserialize<T>(jsonReader);
        }

        private PaginationInfo GetPaginationInfo(HttpResponseMessage response)
        {
            // Only the first header value is used, and it must be JSON for PaginationInfo. Without
            // the header the result reports page 1 with a page size of 10, whatever the server
            // actually returned.
            if (response.Headers.TryGetValues("X-Pagination", out var values))
                return JsonConvert.DeserializeObject<PaginationInfo>(values.First());

            return new PaginationInfo { CurrentPage = 1, PageSize = 10 };
        }
    }
}
