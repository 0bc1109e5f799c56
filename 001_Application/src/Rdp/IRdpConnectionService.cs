/*
 * Declares connecting to a remote resource, with or without explicit credentials, and a check of
 * whether the EULA has been accepted.
 */
using System.Threading.Tasks;
using Domain;

namespace Application.Rdp
{
    public interface IRdpConnectionService
    {
        /// <summary>
        /// Both overloads take the same AppConstants default for sessionDuration.
        /// </summary>
        Task ConnectToRemoteResourceAsync(IRemoteResource remoteResource, int sessionDuration = AppConstants.CONNECT_RDP_SESSION_DURATION_IN_SECONDS);

        Task ConnectToRemoteResourceAsync(IRemoteResource remoteResource, Credentials credentials, int sessionDuration = AppConstants.CONNECT_RDP_SESSION_DURATION_IN_SECONDS);

        Task<bool> IsEulaAccepted();
    }
}
