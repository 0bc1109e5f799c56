using System;
using System.Threading.Tasks;
using Application.Dto;

namespace Application.Services.BrandingApi
{
    /// <summary>
    /// Looks up branding by domain identifier.
    /// </summary>
    public interface IBrandingApiService
    {
        /// <summary>
        /// Returns branding information for specific domain
        /// </summary>
        Task<BrandingDto> GetBrandingAsync(Guid domainId);
    }
}
