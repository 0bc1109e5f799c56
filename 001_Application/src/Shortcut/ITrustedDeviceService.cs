/*
 * Declares device-id helpers: getting the current id, comparing two ids, and checking whether an
 * associated id matches.
 */
namespace Application.Shortcut
{
    public interface ITrustedDeviceService
    {
        bool AreIdsEqual(string firstId, string secondId);

        string GetId();
        
        [System.Obsolete("Use get Id only")]
        string GetIdCompatible();

        bool IsCurrentIdOrCompatible(string associatedDeviceId);
    }
}
