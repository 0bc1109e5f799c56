/*
 * Declares the machines API: paginated, cancellable queries that each take a search-attributes
 * string and return user machines, customer machines, customer domains or published apps, plus a
 * check of whether any machines exist, building a connector URI, and text encryption.
 */
using Application.Dto;
using Application.PublishedApps.Models;
using Application.Apps.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Services.MachinesApi
{
    public interface IMachinesApiService
    {
        /// <summary>
        /// The three UserMachineDto queries share the same parameters and result type and differ
        /// only in which set they load.
        /// </summary>
        Task<PaginationResult<UserMachineDto>> LoadMspMachinesAsync(string searchAttributes, CancellationToken cancellationToken);

        Task<PaginationResult<UserMachineDto>> LoadPersonalUserMachinesAsync(string searchAttributes, CancellationToken cancellationToken);

        Task<bool> HasMachinesAsync(CancellationToken cancellationToken);

        Task<PaginationResult<UserMachineDto>> LoadUserRoleMachinesAsync(string searchAttributes, CancellationToken cancellationToken);

        Task<PaginationResult<CustomerMachineDto>> LoadCustomerMachinesAsync(string searchAttributes, CancellationToken cancellationToken);

        Task<PaginationResult<CustomerDomainDto>> LoadCustomerDomainsAsync(string searchAttributes, CancellationToken cancellationToken);

        Task<PaginationResult<PublishedAppDto>> LoadAssignedPublishedAppsAsync(string searchAttributes, CancellationToken cancellationToken);

        Task<PaginationResult<CustomerPublishedAppDto>> LoadCustomerPublishedAppsAsync(string searchAttributes, CancellationToken cancellationToken);

        /// <summary>
        /// applicationName defaults to null, so callers may leave it out.
        /// </summary>
        Task<Uri> GetConnectorUriAsync(Guid machineId, string userLogin, string passwordHash, string applicationName = null);

        [Obsolete("This method breaks security and should not be used. Use 'SecureEncrypt' instead")]
        Task<string> EncryptAsync(string text);

        Task<string> SecureEncryptAsync(string text);
    }
}
