/*
 * Declares checking credentials against an expiration period, plus try-style delete, read and save
 * operations that each report success as a bool.
 */
namespace Application.Shortcut
{
    public interface IShortcutCredentialsService
    {
        bool IsCredentialsValid(Domain.Credentials tgCreds, int expirationPeriod);

        bool TryDeleteCredentials(string upn);

        bool TryReadCredentials(out Domain.Credentials tgCreds, string upn);

        bool TrySaveCredentials(Domain.Credentials tgCreds);
    }
}
