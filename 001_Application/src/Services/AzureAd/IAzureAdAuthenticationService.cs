using System.Threading;
using System.Threading.Tasks;

namespace Application.Services.AzureAd
{
    /// <summary>
    /// Cloud directory sign-in for a given user login, interactive or silent; silent mode returns
    /// false instead of prompting.
    /// </summary>
    public interface IAzureAdAuthenticationService
    {
        /// <summary>
        /// Authenticates the user in Azure AD in interactive mode
        /// </summary>
        /// <param name="username">User login</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task AuthenticateAsync(string username, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sign out the user from Azure AD
        /// </summary>
        /// <param name="username">User login</param>
        Task SignOutAsync(string username);

        /// <summary>
        /// Authenticates the user in Azure AD in silent mode
        /// </summary>
        /// <param name="username">User login</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Successfully authenticated - true, otherwise - false</returns>
        Task<bool> TryAuthenticateInSilentModeAsync(string username, CancellationToken cancellationToken = default);
    }
}
