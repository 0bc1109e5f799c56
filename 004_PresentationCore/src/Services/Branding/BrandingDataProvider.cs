/*
 * Supplies the branding for the signed-in user's domain, reusing a cached copy in the
 * user-defaults store when possible. It reads the sign-in result. If branding is active, it
 * compares the server's branding timestamp and domain with the stored ones to choose between an
 * API fetch and the cache. A fetched branding is saved together with its domain and timestamp. An
 * inactive or missing sign-in resets the store and yields a model with IsActive false.
 */
using System;
using System.Threading.Tasks;
using Application.Models;
using Application.Services.BrandingApi;
using Presentation.Core.Helpers;

namespace Presentation.Core.Services.Branding
{
    public class BrandingDataProvider : IBrandingDataProvider
    {
        private readonly IUserDefaultsService _userDefaultsService;
        private readonly IBrandingApiService _brandingApiService;
        private readonly ILoginManagerService _loginManagerService;
        /// <summary>
        /// These three keys are written together, through SaveBranding only.
        /// </summary>
        private static readonly string BrandingKey = "BrandingKey";
        private static readonly string BrandingDomainIdKey = "BrandingDomainIdKey";
        private static readonly string BrandingLastUpdateKey = "BrandingLastUpdateKey";

        public BrandingDataProvider(IUserDefaultsService userDefaultsService,
                                    IBrandingApiService brandingApiService,
                                    ILoginManagerService loginManagerService)
        {
            _userDefaultsService = userDefaultsService;
            _brandingApiService = brandingApiService;
            _loginManagerService = loginManagerService;
        }

        public async Task<BrandingModel> GetBranding()
        {
            var signInResult = await _loginManagerService.GetSignInResult();

            if (signInResult != null && signInResult.IsBrandingActive)
            {
                // if is saved both domainid and lastupdated
                // if branding updated at is not set/ not latest / new domainid:
                //      then call endpoint and branding info
                //      build model branding
                //      Save branding, save lastupdate, save domainid
                // else  use the 2 saved properties from Device

                var brandingLastUpdate = _userDefaultsService.GetValue<DateTime>(BrandingLastUpdateKey);
                var brandingDomainId = _userDefaultsService.GetValue<Guid>(BrandingDomainIdKey);

                // Refetch when the server gives no timestamp, when its timestamp is newer than the
                // stored one (server 10:05 vs stored 10:00 gives Compare > 0), or when the domain
                // changed. A null timestamp forces a fetch on every call.
                if ((signInResult.BrandingUpdatedAt == null || DateTime.Compare((DateTime)signInResult.BrandingUpdatedAt, brandingLastUpdate) > 0
                            || signInResult.DomainId != brandingDomainId))
                {
                    var brandingDto = await _brandingApiService.GetBrandingAsync(signInResult.DomainId);
                    // The service answers null when the branding can't be loaded; the screens then
                    // show the default look.
                    if (brandingDto == null)
                        return new BrandingModel() { IsActive = false };
                    var brandingModel = brandingDto.MapToBrandingModel();
                    // Without a server timestamp, the current local time is stored instead.
                    SaveBranding(brandingModel, signInResult.DomainId, signInResult.BrandingUpdatedAt ?? DateTime.Now);
                    return brandingDto.MapToBrandingModel();
                }

                return _userDefaultsService.GetValue<BrandingModel>(BrandingKey);
            }
            // Reached when there is no sign-in result or when its branding is inactive.
            _userDefaultsService.Reset();
            return new BrandingModel() { IsActive = false };
        }

        private void SaveBranding(BrandingModel branding, Guid domainId, DateTime lastUpdate)
        {
            _userDefaultsService.SetValue(BrandingKey, branding);
            _userDefaultsService.SetValue(BrandingDomainIdKey, domainId);
            _userDefaultsService.SetValue(BrandingLastUpdateKey, lastUpdate);
        }
    }
}
