/*
 * Declares one asynchronous query that takes a search-attributes string and a cancellation token
 * and returns a paginated result of customer domains.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;
using Domain.CustomerDomain;

namespace Application.CustomerDomain
{
    public interface ICustomerDomainService
    {
        Task<PaginationResult<Domain.CustomerDomain.CustomerDomain>> LoadCustomerDomains(string searchAttributes, CancellationToken cancellationToken);
    }
}
