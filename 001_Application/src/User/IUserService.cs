/*
 * Declares user flows: sign-in validation by user name, returning either the raw DTO or a checked
 * SignInResult; password login returning a UserModel; Azure AD login with a hybrid-encrypted
 * token; logout; MFA code requests by user id; and license agreement acceptance.
 */
using System.Threading;
using System.Threading.Tasks;
using Domain.User;
using Application.Dto;
using System;
using Application.Models;

namespace Application.User
{
    public interface IUserService
    {
        Task<SigninValidationResultDto> PerformSigninValidationAsync(string userName);

        Task<SignInResult> PerformSigninValidationWithCheckAsync(string userName);

        Task<UserModel> LoginUserAsync(LoginModel model, CancellationToken cancellationToken = default);

        Task LoginAzureAdUserAsync(string userName, HybridEncryptedData token, CancellationToken cancellationToken = default);

        void LogoutUser();

        Task RequestMfaCodeAsync(Guid userId);
        
        Task<bool> AcceptLicenseAgreementAsync();
    }
}
