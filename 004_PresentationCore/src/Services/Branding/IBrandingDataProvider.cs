/*
 * Supplies a BrandingModel asynchronously through its single GetBranding method.
 */
using Application.Models;
using System.Threading.Tasks;

namespace Presentation.Core.Services.Branding
{
    public interface IBrandingDataProvider
    {
        Task<BrandingModel> GetBranding();
    }
}
