/*
 * Loads published applications for the current user or customer and launches RDP sessions to them.
 * The constructor builds a private AutoMapper configuration from PublishedAppDto to
 * CustomerPublishedApp that skips Icon in member mapping and runs PublishedAppMappingAction
 * afterwards. Both load methods fetch a page from the machines API and map its results through
 * that configuration. Launching follows the same steps as for machines: encrypt the password
 * through the API, request a connector URI for the app's resource and name, parse it and hand it
 * to the RDP connector adapter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Application.Machines.Helpers;
using Application.Rdp;
using Application.Services.MachinesApi;
using Common;
using Common.Exceptions;
using Domain;
using Domain.PublishedApp;
using Domain.Rdp;
using AutoMapper;
using NLog;
using CustomerPublishedAppDto = Application.Apps.Models.CustomerPublishedAppDto;

namespace Application.PublishedApps.Services
{
    public class PublishedAppsService : IPublishedAppsService
    {
        private readonly IMachinesApiService _machinesApiService;
        private readonly IRdpConnectorAdapter _connectorAdapter;
        private readonly Logger _logger = LogManager.GetLogger($"PublishedApps");
        private readonly IMapper _mapper;

        public PublishedAppsService(IMachinesApiService machinesApiService, IRdpConnectorAdapter connectorAdapter)
        {
            _machinesApiService = machinesApiService;
            _connectorAdapter = connectorAdapter;

            // A new MapperConfiguration is built and compiled for each service instance.
            MapperConfiguration mapperConfiguration = new MapperConfiguration(cfg =>
            {
                // The DTO's [IgnoreMap] on Icon does not reach this map (AutoMapper reads it on
                // destination members only), so the icon is left to the after-map action here.
                cfg.CreateMap<Models.PublishedAppDto, CustomerPublishedApp>()
                    .ForMember(app => app.Icon, options => options.Ignore())
                    .AfterMap<PublishedAppMappingAction>();
            });

            _mapper = mapperConfiguration.CreateMapper();
        }

        public async Task<PaginationResult<CustomerPublishedApp>> LoadAssignedApplicationsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            try
            {
                var response = await _machinesApiService.LoadAssignedPublishedAppsAsync(searchAttributes, cancellationToken);

                // Results are mapped to a list here and to an enumerable in
                // LoadCustomerApplicationsAsync; both are wrapped together with the response's
                // pagination.
                return new PaginationResult<CustomerPublishedApp>(_mapper.Map<List<CustomerPublishedApp>>(response.Result), response.Pagination);
            }
            catch (ApiResponseException)
            {
                throw new Exception("Unable to load assigned applications");
            }
        }

        public async Task<PaginationResult<CustomerPublishedApp>> LoadCustomerApplicationsAsync(string searchAttributes, CancellationToken cancellationToken)
        {
            try
            {
                var response = await _machinesApiService.LoadCustomerPublishedAppsAsync(searchAttributes, cancellationToken);

                return new PaginationResult<CustomerPublishedApp>(_mapper.Map<IEnumerable<CustomerPublishedApp>>(response.Result), response.Pagination);
            }
            catch (ApiResponseException)
            {
                throw new Exception("Unable to load customer applications");
            }
        }

        public async Task StartRdpSessionAsync(Domain.PublishedApp.PublishedApp application, Domain.Credentials credentials)
        {
            string tag = "StartRdpSession";
            LogHelper.LogInfo(_logger,tag, $"Starting RDP session for application {application.Name} from machine {application.ResourceId}");
            
            var encryptedPassword = await _machinesApiService
                .SecureEncryptAsync(credentials.Password)
                .ConfigureAwait(false);

            // ResourceId fills the machine-id position of GetConnectorUriAsync, and the app name
            // is passed as the extra argument that selects the published app on that machine.
            var server = await _machinesApiService
                .GetConnectorUriAsync(application.ResourceId, credentials.Username, encryptedPassword,application.Name)
                .ConfigureAwait(false);

            var connParams = RdpConnectionParameters.FromUri(server);

            LogHelper.LogInfo(_logger,tag, $"Establishing connection", new Dictionary<string, object> { { "Id", connParams.ConnectionId } });
            // Unlike the machine flow, no domain object is marked connected afterwards; success is
            // only logged.
            await _connectorAdapter.EstablishConnectionAsync(connParams)
                .ConfigureAwait(false);
            
            LogHelper.LogInfo(_logger, tag, $"Connected to {application.Name} from pooled machine {application.ResourceId}");
        }
    }
}
