/*
 * Declares resetting MFA from a ResetMfaDto request, and verifying a phone number by its last
 * digits, which returns a string.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Dto;

namespace Application.Services.LoginApi
{
    public interface IResetMfaApiService
    {
        Task ResetMfaAsync(ResetMfaDto resetMfaRequest, CancellationToken cancellationToken = default);
        
        Task<string> VerifyPhoneNumberAsync(string phoneNumberLastDigits, CancellationToken cancellationToken = default);
    }
}
