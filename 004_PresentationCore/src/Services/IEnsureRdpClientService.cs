/*
 * Exposes a single synchronous Check that returns a bool about the RDP client.
 */
namespace Presentation.Core.Services
{
    public interface IEnsureRdpClientService
    {
        bool Check();
    }
}
