/*
 * Shared base for the settings tabs: each tab edits one RdpConfiguration handed in through Prepare
 * and reports every change over the messenger as a SettingChangedMessage carrying that whole
 * configuration. Derived tabs read and write Configuration directly in their property accessors,
 * so Prepare must run before any of them is read.
 */
namespace Presentation.Core.ViewModels.Settings
{
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Application.Dto;
    using Domain.Rdp;
    using MvvmCross.Plugin.Messenger;
    using Presentation.Core.Helpers;
    using Presentation.Core.Mvvm;
    using Presentation.Core.ViewModels.Parameters;

    public abstract class BaseSettingsTabViewModel : BaseViewModel<SettingsTabParam>, IRegion
    {
        protected IMvxMessenger Messenger { get; }

        protected RdpConfiguration Configuration { get; private set; }

        public DomainShortDataDto SelectedDomain { get; private set; }

        public BaseSettingsTabViewModel(IViewModelContext viewModelContext,
            IMvxMessenger messenger)
            : base(viewModelContext)
        {
            Messenger = messenger;
        }

        public override void Prepare(SettingsTabParam parameter)
        {
            // Configuration and SelectedDomain come only from the navigation parameter; until
            // Prepare runs both are null, and RaisePropertyChanged then publishes nothing.
            Configuration = parameter.Configuration;
            SelectedDomain = parameter.SelectedDomain;
        }

        /// <summary>
        /// Every property change, including ones only for the UI such as HasZeroTrust, publishes
        /// the whole configuration as changed; without a configuration nothing is published.
        /// </summary>
        public override Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            if (Configuration != null)
                Messenger.Publish(new SettingChangedMessage(Configuration));
            return base.RaisePropertyChanged(whichProperty);
        }
    }
}
