/*
 * Declares trusted-device calls: signing in a user with hybrid-encrypted data, fetching the
 * trusted device id as a TrustedDeviceDto, and registering the current device id, which returns a
 * boolean.
 */
using System.Threading;
using System.Threading.Tasks;
using Domain.Shortcut;
using Application.Dto;

namespace Application.Services.LoginApi
{
    public interface ITrustedDeviceApiService
    {
        Task<LoginResultDto> AuthenticateUserWithTrustedDeviceAsync(string username, HybridEncryptedData encryptedData, CancellationToken cancellationToken = default);

        Task<TrustedDeviceDto> GetTrustedDeviceIdAsync(CancellationToken cancellationToken = default);

        Task<bool> SetTrustedDeviceIdAsync(string currentDeviceId, CancellationToken cancellationToken = default);
    }
}
