/*
 * Declares the sign-in API calls: password sign-in with an MFA PIN and Azure AD sign-in with a
 * hybrid-encrypted token, both yielding a LoginResultDto, plus user info, logout, per-login
 * sign-in validation and MFA code requests.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;

namespace Application.Services.LoginApi
{
    public interface ILoginApiService
    {
        Task<LoginResultDto> AuthenticateUserAsync(string userName, string password, string mfaPin, CancellationToken cancellationToken = default);

        Task<LoginResultDto> AzureAdUserAuthenticateAsync(string userName, HybridEncryptedData token, CancellationToken cancellationToken = default);

        Task<bool> CheckIfMfaSetupWithTGAuthenticatorAsync(string userEmail);

        Task<UserInfoDto> GetUserInfoAsync(CancellationToken cancellationToken = default);

        Task<bool> LogoutAsync();

        Task<SigninValidationResultDto> PerformSignInValidationAsync(string userLogin);

        Task RequestMfaCodeAsync(Guid userId);
    }
}
