/*
 * Device-redirection tab: each redirection property reads and writes one configuration field and
 * raises its change, which the base class publishes. Enabling zero trust first switches every
 * redirection off through those same setters, then sets the flag. Initialize asks the
 * configuration API, with the domain from Prepare, whether the user is an admin, and exposes the
 * answer as HasZeroTrust.
 */
namespace Presentation.Core.ViewModels.Settings
{
    using System.Threading.Tasks;
    using Application.Helpers;
    using Application.Services.RdpConfigurationApi;
    using MvvmCross.Plugin.Messenger;
    using Presentation.Core.Mvvm;

    public class SettingsDeviceRedirectionViewModel : BaseSettingsTabViewModel
    {
        /// <summary>
        /// Used only by Initialize for the admin check.
        /// </summary>
        private readonly IRdpConfigurationApiService _rdpConfigurationApiService;

        public SettingsDeviceRedirectionViewModel(IViewModelContext viewModelContext, IMvxMessenger messenger,
            IRdpConfigurationApiService rdpConfigurationApiService)
            : base(viewModelContext, messenger)
        {
            _rdpConfigurationApiService = rdpConfigurationApiService;
        }

        // Zero trust
        public bool IsZeroTrustEnabled
        {
            get => Configuration.IsZeroTrustEnabled;
            set
            {
                // Only turning zero trust on clears the redirections; turning it off leaves them
                // as they are. Enabling raises nine changes, eight from the cleared settings and
                // then one for the flag, so every published configuration before the last still
                // has the old flag.
                if (value)
                {
                    DisableAllRedirectionSettings();
                }

                Configuration.IsZeroTrustEnabled = value;
                RaisePropertyChanged(() => IsZeroTrustEnabled);
            }
        }

        /// <summary>
        /// A plain auto-property: assigning it raises nothing, which is why Initialize raises the
        /// change itself.
        /// </summary>
        public bool HasZeroTrust { get; set; }

        public bool RedirectPrinters
        {
            get => Configuration.IsSharedPrinters;
            set
            {
                Configuration.IsSharedPrinters = value;
                RaisePropertyChanged(() => RedirectPrinters);
            }
        }

        public bool RedirectPOSDevices
        {
            get => Configuration.IsSharedPosDevices;
            set
            {
                Configuration.IsSharedPosDevices = value;
                RaisePropertyChanged(() => RedirectPOSDevices);
            }
        }

        public bool RedirectCOMDevices
        {
            get => Configuration.IsSharedComPorts;
            set
            {
                Configuration.IsSharedComPorts = value;
                RaisePropertyChanged(() => RedirectCOMDevices);
            }
        }

        public bool RedirectSmartCards
        {
            get => Configuration.IsSharedSmartCards;
            set
            {
                Configuration.IsSharedSmartCards = value;
                RaisePropertyChanged(() => RedirectSmartCards);
            }
        }

        public bool RedirectCameras
        {
            get => Configuration.IsSharedCameras;
            set
            {
                Configuration.IsSharedCameras = value;
                RaisePropertyChanged(() => RedirectCameras);
            }
        }

        public bool RedirectPlugAndPlayDevices
        {
            get => Configuration.IsSharedDevices;
            set
            {
                Configuration.IsSharedDevices = value;
                RaisePropertyChanged(() => RedirectPlugAndPlayDevices);
            }
        }

        public string SharedDrivers
        {
            // The view-model name differs from the configuration field it wraps; the drive list is
            // a string, which enabling zero trust clears to empty.
            get => Configuration.SharedDrives;
            set
            {
                Configuration.SharedDrives = value;
                RaisePropertyChanged(() => SharedDrivers);
            }
        }

        public bool RedirectClipboard
        {
            get => Configuration.IsSharedClipboard;
            set
            {
                Configuration.IsSharedClipboard = value;
                RaisePropertyChanged(() => RedirectClipboard);
            }
        }

        #region Private Methods

        /// <summary>
        /// Goes through the public setters rather than the configuration, so the UI is told of each
        /// property change.
        /// </summary>
        private void DisableAllRedirectionSettings()
        {
            RedirectPrinters = false;
            RedirectPOSDevices = false;
            RedirectCOMDevices = false;
            RedirectSmartCards = false;
            RedirectCameras = false;
            RedirectPlugAndPlayDevices = false;
            SharedDrivers = "";
            RedirectClipboard = false;
        }

        #endregion

        #region BaseSettingsTabViewModel

        public override async Task Initialize()
        {
            // SelectedDomain must have been set by Prepare; a null domain here throws before the
            // check runs.
            HasZeroTrust = await RolesHelper.CheckIfUserAdminAsync(_rdpConfigurationApiService, SelectedDomain.DomainId);
            await RaisePropertyChanged(() => HasZeroTrust);
        }

        #endregion
    }
}
