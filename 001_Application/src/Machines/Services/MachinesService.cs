/*
 * Loads the desktops a user may open and starts RDP sessions to them. LoadMyDesktops picks one of
 * three machines-API calls by role. Personal users get their own machines, with the active ones
 * capped at their limit; customer roles and all others use separate endpoints. Non-personal users
 * with an unverified domain, or who are neither Azure users nor have sentries, get an empty
 * result. Loaded DTOs become Domain machines through MachineMap. Starting a session encrypts the
 * password through the API, requests a connector URI, parses it and hands the parameters to the
 * RDP connector adapter.
 */
using System;
using System.Collections.Generic;
using Application.Context;
using Application.Dto;
using Application.Machines.Helpers;
using Application.Rdp;
using Application.Services.MachinesApi;
using Common;
using Common.Enums;
using Common.Exceptions;
using Domain;
using Domain.Machine;
using Domain.Rdp;
using NLog;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Application.Helpers;

namespace Application.Machines.Services
{
    public class MachinesService : IMachinesService
    {
        private readonly IMachinesApiService _machinesApiService;
        private readonly IRdpConnectorAdapter _connectorAdapter;
        /// <summary>
        /// Created directly through LogManager with a fixed name, so it does not go through the
        /// configuration check in LogHelper.GetLogger.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger("Machines");

        public MachinesService(IMachinesApiService machinesApiService, IRdpConnectorAdapter connectorAdapter)
        {
            _machinesApiService = machinesApiService;
            _connectorAdapter = connectorAdapter;
        }

        public async Task<PaginationResult<Machine>> LoadMyDesktops(Roles role, string searchAttributes, CancellationToken cancellationToken)
        {
            try
            {
                // A load cancelled between its requests (e.g. by a sign-out) ends here, before the
                // cleared context is read.
                cancellationToken.ThrowIfCancellationRequested();

                IEnumerable<UserMachineDto> machinesData = null;
                PaginationInfo paginationInfo = null;

                // Personal flags are tested first, so a role that also carries customer flags
                // still takes the personal path.
                if (role.IsPersonalUser())
                {
                    var personalResponse = await _machinesApiService.LoadPersonalUserMachinesAsync(searchAttributes, cancellationToken);
                    machinesData = personalResponse.Result;
                    paginationInfo = personalResponse.Pagination;
                    EnsureActiveLimitNotExceeded(machinesData);
                }
                else
                {
                    // Checked before any request, so an unverified domain returns an empty result
                    // without calling the API.
                    if (ApplicationContext.Instance.UserInfo.DomainStatus != VerificationStatus.Ok)
                    {
                        return new PaginationResult<Machine>();
                    }

                    bool isNotAzureUser = !ApplicationContext.Instance.IsAzureUser;
                    bool hasSentries = ApplicationContext.Instance.UserInfo.Sentries.Any();

                    // Azure users are exempt from the sentries requirement; a non-Azure user with
                    // no sentries gets nothing back.
                    if (isNotAzureUser && !hasSentries)
                    {
                        return new PaginationResult<Machine>();
                    }

                    // Any customer flag selects the user-role endpoint; every other non-personal
                    // role uses the MSP endpoint.
                    if ((role & Roles.CustomerRoles) != 0)
                    {
                        var userRoleResponse = await _machinesApiService.LoadUserRoleMachinesAsync(searchAttributes, cancellationToken);
                        machinesData = userRoleResponse.Result;
                        paginationInfo = userRoleResponse.Pagination;
                    }
                    else
                    {
                        var mspResponse = await _machinesApiService.LoadMspMachinesAsync(searchAttributes, cancellationToken);
                        machinesData = mspResponse.Result;
                        paginationInfo = mspResponse.Pagination;
                    }
                }

                return new PaginationResult<Machine>(machinesData.Select(x => x.MapToDomain()), paginationInfo);
            }
            catch (ApiResponseException)
            {
                // Only ApiResponseException is replaced, by a plain Exception with a fixed message
                // and no inner exception. Cancellation and other errors propagate unchanged.
                throw new Exception("Unable to load machines");
            }
        }

        public async Task<PaginationResult<Machine>> LoadCustomerDesktops(string searchAttributes, CancellationToken cancellationToken)
        {
            try
            {
                var customerResponse = await _machinesApiService.LoadCustomerMachinesAsync(searchAttributes, cancellationToken);

                return new PaginationResult<Machine>(customerResponse.Result.Select(x => x.MapToDomain()), customerResponse.Pagination);
            }
            catch (ApiResponseException)
            {
                // Same handling as in LoadMyDesktops: the API error is swapped for a fixed-message
                // Exception.
                throw new Exception("Unable to load customer machines");
            }
        }

        public async Task StartRdpSessionAsync(Machine machine, Domain.Credentials credentials)
        {
            string tag = "StartRdpSession";
            
            // The whole machine is serialized for the debug entry.
            LogHelper.LogDebug(_logger, tag, JsonConvert.SerializeObject(machine));
            LogHelper.LogInfo(_logger,tag, $"Starting RDP session for machine {machine.Id}");

            // Order matters here. The connector URI request needs the encrypted password, and
            // machine.Connect runs only after EstablishConnectionAsync completes, so a failed
            // connection leaves the machine's state unchanged. Errors from these calls are not
            // caught in this method.
            var encryptedPassword = await _machinesApiService
                .SecureEncryptAsync(credentials.Password)
                .ConfigureAwait(false);

            var server = await _machinesApiService
                .GetConnectorUriAsync(machine.Id, credentials.Username, encryptedPassword)
                .ConfigureAwait(false);

            var connParams = RdpConnectionParameters.FromUri(server);

            LogHelper.LogInfo(_logger,tag, $"Establishing connection", new Dictionary<string, object> { { "connectionId", connParams.ConnectionId } });
            await _connectorAdapter.EstablishConnectionAsync(connParams).ConfigureAwait(false);

            machine.Connect();
            
            LogHelper.LogInfo(_logger, tag,"Connected to machine", new Dictionary<string, object> { { "Id", machine.Id } });
        }

        /// <summary>
        /// Counts active machines in list order and clears IsActive on each one past the personal
        /// limit. With limit 2 and flags true, false, true, true, only the fourth is switched off;
        /// a limit of zero switches off all of them. An array is used as is, and any other sequence
        /// is copied into one.
        /// </summary>
        private void EnsureActiveLimitNotExceeded(IEnumerable<UserMachineDto> machinesData)
        {
            var machinesDataArray = machinesData as UserMachineDto[] ?? machinesData.ToArray();

            for (int i = 0, activeMachineCount = 0; i < machinesDataArray.Count(); i++)
                if (machinesDataArray[i].IsActive)
                    if (++activeMachineCount > ApplicationContext.Instance.UserInfo.PersonalMachineLimit)
                        machinesDataArray[i].IsActive = false;
        }
    }
}
