using System;
using System.Threading.Tasks;
using AppKit;
using Application.Rdp;
using Domain.Rdp;
using Foundation;

namespace Presentation.Mac.Services
{
    /// <summary>
    /// Hands the connector address to the remote-desktop client, which macOS opens for its scheme.
    /// </summary>
    public class RdpConnectorAdapter : IRdpConnectorAdapter
    {
        public Task EstablishConnectionAsync(RdpConnectionParameters connectionParameters)
        {
            if (!NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(connectionParameters.Uri.AbsoluteUri)))
                throw new InvalidOperationException("The remote desktop client could not be opened.");

            return Task.CompletedTask;
        }
    }
}
