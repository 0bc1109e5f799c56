/*
 * Extension that copies a sign-in validation DTO into a SignInResult, whose setters are internal.
 */
using Application.Dto;
using Application.Models;

namespace Application.Helpers
{
    public static class SignInResultMapper
    {
        /// <summary>
        /// Copies each shared property one to one. SignInResult has no Roles or
        /// IsAzureAdStaySignedInEnabled members, so those two DTO values are dropped. PhoneMask
        /// carries over the DTO's default mask when the server sent none. A null DTO throws on the
        /// first property access.
        /// </summary>
        public static SignInResult MapToSignInResult(this SigninValidationResultDto signInResultDto)
        {
            return new SignInResult
            {
                DomainId = signInResultDto.DomainId,
                UserId = signInResultDto.UserId,
                EmailMask = signInResultDto.EmailMask,
                IsAdPasswordResetAvailable = signInResultDto.IsAdPasswordResetAvailable,
                IsMfaEnabled = signInResultDto.IsMfaEnabled,
                IsMfaPinSetup = signInResultDto.IsMfaPinSetup,
                IsPhoneSetup = signInResultDto.IsPhoneSetup,
                MfaType = signInResultDto.MfaType,
                PhoneMask = signInResultDto.PhoneMask,
                DomainOrigin = signInResultDto.DomainOrigin,
                IsBrandingActive = signInResultDto.IsBrandingActive,
                IsResetMfaAvailable = signInResultDto.IsResetMfaAvailable,
                BrandingUpdatedAt = signInResultDto.BrandingUpdatedAt,
                IsRememberMeEnabled = signInResultDto.IsRememberMeEnabled,
                CanHaveTrustedDevice = signInResultDto.CanHaveTrustedDevice,
                TrustedDeviceExpirationDays = signInResultDto.TrustedDeviceExpirationDays,
                IsShortcutMfaRequired = signInResultDto.IsShortcutMfaRequired
            };
        }
    }
}
