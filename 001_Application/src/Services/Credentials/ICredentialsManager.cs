using Domain;

namespace Application.Services.Credentials
{
    /// <summary>
    /// Stores the signed-in user's credentials and the installation identifier.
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
    }
}
