/*
 * Declares published-application operations: two paginated, cancellable queries, one for assigned
 * and one for customer applications, each filtered by a search-attributes string, and starting an
 * RDP session for a published app with given credentials.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;
using Domain;
using Domain.PublishedApp;

namespace Application.PublishedApps.Services
{
    public interface IPublishedAppsService
    {
        Task<PaginationResult<CustomerPublishedApp>> LoadAssignedApplicationsAsync(string searchAttributes, CancellationToken cancellationToken);
        Task<PaginationResult<CustomerPublishedApp>> LoadCustomerApplicationsAsync(string searchAttributes, CancellationToken cancellationToken);
        Task StartRdpSessionAsync(PublishedApp application, Credentials credentials);
    }
}
