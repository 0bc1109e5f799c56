/*
 * Loads a page of customer domains from the machines API and maps each API DTO onto the domain
 * model. The constructor builds a private AutoMapper configuration for this instance, and the load
 * method depends on it. API failures come back as a general exception with a fixed message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;
using Application.Services.MachinesApi;
using AutoMapper;
using Common.Exceptions;
using NLog;

namespace Application.CustomerDomain
{
    public class CustomerDomainService : ICustomerDomainService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Built once in the constructor from the local configuration below and used for every load
        /// call.
        /// </summary>
        private readonly IMapper _mapper;
        private readonly IMachinesApiService _machinesApiService;

        /// <summary>
        ///     Starts an instance of <see cref="CustomerDomainService"/>.
        /// </summary>
        /// <param name="machinesApiService"></param>
        public CustomerDomainService(IMachinesApiService machinesApiService)
        {
            _machinesApiService = machinesApiService;

            // Maps both ways between the domain model and the DTO.
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Domain.CustomerDomain.CustomerDomain, CustomerDomainDto>();
                // HasSentries is derived, not copied: for example, two sentries give true and an
                // empty array gives false.
                cfg.CreateMap<CustomerDomainDto, Domain.CustomerDomain.CustomerDomain>()
                    .ForMember(model => model.HasSentries, dto => dto.MapFrom(o => o.Sentries.Any()));
            });

            _mapper = config.CreateMapper();
        }

        /// <inheritdoc cref="ICustomerDomainService.LoadCustomerDomains"/>
        public async Task<PaginationResult<Domain.CustomerDomain.CustomerDomain>> LoadCustomerDomains(string searchAttributes,
            CancellationToken cancellationToken)
        {
            try
            {
                // The search string and cancellation token are forwarded unchanged to the API
                // service.
                var apiDomains = await _machinesApiService.LoadCustomerDomainsAsync(searchAttributes, cancellationToken);
                // Only the items are mapped; the API's pagination info is passed through as it
                // arrived.
                return new PaginationResult<Domain.CustomerDomain.CustomerDomain>(
                    _mapper.Map<System.Collections.Generic.List<Domain.CustomerDomain.CustomerDomain>>(apiDomains.Result),
                    apiDomains.Pagination);
            }
            catch (ApiResponseException)
            {
                // Only ApiResponseException is replaced, and the original is not kept as an inner
                // exception; other exceptions propagate unchanged.
                throw new Exception("Unable to load assigned applications");
            }
        }
    }
}
