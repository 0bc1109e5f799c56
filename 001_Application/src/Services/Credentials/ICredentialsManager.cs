using Domain;

namespace Application.Services.Credentials
{
    /// <summary>
    /// Stores the signed-in user's credentials, the installation identifier and the Azure AD token
    /// cache.
    /// </summary>
    public interface ICredentialsManager
    {
        /// <summary>
        /// Call before the getter to check that credentials have been stored.
        /// </summary>
        bool UserCredentialsExists();

        Domain.Credentials GetUserCredentials();

        Domain.Credentials GetCredentialsForUser(string userName);

        void SetUserCredentials(Domain.Credentials credentials);

        void RemoveUserCredentials();

        void SetInstallationId(string id);

        string GetInstallationId();

        void SetAzureAdTokenCache(byte[] cache);

        byte[] GetAzureAdTokenCache();
    }
}
