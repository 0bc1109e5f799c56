/*
 * Declares password-reset and password-change calls, all keyed by user id except
 * SkipForeverPhoneSetupForPasswordReset. GetResetPasswordOptionsAsync returns the available
 * options. On the SMS path, a hash is first obtained from the last four phone digits and then
 * passed back to ValidateResetPasswordSmsCodeAsync together with the code. Other calls validate an
 * MFA code or send a reset email. ResetPasswordAsync returns a string.
 */
using Application.Dto;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Services.LoginApi
{
    public interface IPasswordManagementApiService
    {
        Task<ResetPasswordOptionsDto> GetResetPasswordOptionsAsync(Guid userId);

        Task ValidateResetPasswordMfaCodeAsync(Guid userId, string mfaCode, CancellationToken cancellationToken = default);

        Task<string> GetResetPasswordSmsHashByLastFourPhoneDigitsAsync(Guid userId, string lastFourPhoneDigits, CancellationToken cancellationToken = default);

        Task ValidateResetPasswordSmsCodeAsync(Guid userId, string smsHash, string smsCode, CancellationToken cancellationToken = default);
        
        Task SendResetPasswordEmailAsync(Guid userId, bool isBranded = false, CancellationToken cancellationToken = default);

        Task ChangePasswordAsync(Guid userId, string oldPassword, string newPassword, CancellationToken cancellationToken = default);
        
        Task<string> ResetPasswordAsync(Guid userId, string password, CancellationToken cancellationToken = default);
        
        Task SkipForeverPhoneSetupForPasswordReset();
    }
}
