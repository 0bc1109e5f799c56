/*
 * Declares device authentication by device id, either with credentials or for an Azure user
 * without them, each returning an AuthenticationResult and accepting cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Domain;
using Domain.Shortcut;

namespace Application.Shortcut
{
    public interface ITrustedDeviceAuthenticationService
    {
        Task<AuthenticationResult> AuthenticateDeviceAsync(Credentials creds, string deviceId, CancellationToken cancellationToken = default);

        Task<AuthenticationResult> AuthenticateDeviceForAzureUserAsync(string deviceId, CancellationToken cancellationToken = default);
    }
}
