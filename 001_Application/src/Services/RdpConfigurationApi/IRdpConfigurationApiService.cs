/*
 * Declares RDP configuration calls: updating it for the user or for a set of domains, resetting it
 * for one or many domains, reading assigned and customer domains, and reading configuration per
 * domain or per user.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;
using Domain.Rdp;

namespace Application.Services.RdpConfigurationApi
{
    public interface IRdpConfigurationApiService
    {
        Task UpdateUserRdpConfigurationAsync(RdpConfiguration configuration);

        /// <summary>
        /// Takes an enumerable of domain ids so one call covers several domains.
        /// </summary>
        Task UpdateDomainsRdpConfigurationAsync(RdpConfiguration configuration, IEnumerable<Guid> domainIds);

        Task ResetRdpConfigurationAsync(Guid domainId);

        Task ResetRdpConfigurationAsync(IEnumerable<Guid> domainIds);

        Task<DomainShortDataDto> GetAssignedDomainAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<DomainShortDataDto>> GetCustomerDomainsAsync(CancellationToken cancellationToken = default);

        Task<RdpConfiguration> GetRdpConfigurationForDomainAsync(Guid domainId);

        Task<RdpConfiguration> ReceiveConfigurationForUserAsync(Guid userId);

        Task<RdpConfiguration> ReceiveConfigurationForUserOrDefaultAsync(Guid userId);
    }
}
