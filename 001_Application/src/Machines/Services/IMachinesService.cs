/*
 * Declares machine operations: two paginated, cancellable desktop queries filtered by a
 * search-attributes string, one of which also takes a role, and starting an RDP session for a
 * machine with given credentials.
 */
using Application.Dto;
using Domain;
using System.Threading;
using System.Threading.Tasks;
using Domain.Machine;

namespace Application.Machines.Services
{
    public interface IMachinesService
    {
        Task<PaginationResult<Domain.Machine.Machine>> LoadMyDesktops(Common.Enums.Roles role, string searchAttributes, CancellationToken cancellationToken);
        Task<PaginationResult<Domain.Machine.Machine>> LoadCustomerDesktops(string searchAttributes, CancellationToken cancellationToken);
        Task StartRdpSessionAsync(Machine machine, Credentials credentials);
    }
}
