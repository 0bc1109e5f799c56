/*
 * Declares shortcut operations: creating one for a remote resource, deleting by path, reading
 * ShortcutData, starting RDP from it with credentials, and saving credentials.
 */
using System.Threading.Tasks;
using Domain;
using Domain.Shortcut;

namespace Application.Shortcut
{
    public interface IShortcutService
    {
        Task CreateShortcutAsync(IRemoteResource resource);

        void DeleteShortcut(string filePath);

        Task<ShortcutData> ReadShortcutAsync(string path);

        Task<bool> StartRdpFromShortcut(ShortcutData data, Credentials credentials);
        
        bool TrySaveCredentials(string username, string password);
    }
}
