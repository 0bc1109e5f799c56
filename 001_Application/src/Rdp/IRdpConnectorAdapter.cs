/*
 * Declares one asynchronous step that establishes a connection from prepared RDP connection
 * parameters.
 */
using System.Threading.Tasks;
using Domain.Rdp;

namespace Application.Rdp
{
    public interface IRdpConnectorAdapter
    {
        Task EstablishConnectionAsync(RdpConnectionParameters connectionParameters);
    }
}
