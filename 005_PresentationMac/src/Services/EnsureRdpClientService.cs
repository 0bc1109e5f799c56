using AppKit;
using Foundation;
using Presentation.Core.Services;

namespace Presentation.Mac.Services
{
    /// <summary>
    /// Checks that an application is there to open remote-desktop addresses, and tells the user
    /// when there is none.
    /// </summary>
    public class EnsureRdpClientService : IEnsureRdpClientService
    {
        private readonly IDialogService _dialogService;

        public EnsureRdpClientService(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public bool Check()
        {
            if (NSWorkspace.SharedWorkspace.UrlForApplication(new NSUrl("rdp://")) != null)
                return true;

            _dialogService.ShowAlert("Remote Desktop client not found",
                "Please install a remote desktop client to connect to your computers and applications.");
            return false;
        }
    }
}
