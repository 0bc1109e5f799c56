/*
 * Base for settings screens that apply a setting to chosen domains. Prepare stores the navigation
 * parameter and lists every domain except the first as an option, and selected indexes are mapped
 * back to domain IDs with a +1 offset that skips that first entry. Save is enabled by the
 * subclass's CanSave, which is checked again whenever the selection changes, and the subclass's
 * OnSave does the work. Cancel closes the screen and opens the settings shell, either plain or
 * with the saved state from the parameter. When the view appears, a non-negative initial value is
 * raised to the view as the default domain selection.
 */
using Application.Services.RdpConfigurationApi;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Presentation.Core.ViewModels.Settings.ApplySettings
{
    public abstract class BaseApplySettingsViewModel : BaseViewModel<ApplySettingsParam>
    {
        protected readonly IDialogService DialogService;
        protected readonly IRdpConfigurationApiService RdpConfigurationApiService;
        //Input navigation parameters
        protected ApplySettingsParam NavigationParameters;

        private IEnumerable<int> _selectedDomainsIndexes;
        private List<string> _domainsOptions;


        protected abstract Task OnSave();
        protected abstract bool CanSave();

        /// <summary>
        /// Options begin at Domains[1], so option i is Domains[i + 1]; for example, with domains
        /// [A, B, C] the options are B and C, and selection {1} yields C's DomainId. The mapping
        /// runs again each time the property is read.
        /// </summary>
        protected IEnumerable<System.Guid> SelectedDomains => SelectedDomainsIndexes.Select(index => NavigationParameters.Domains[index + 1].DomainId);

        public IEnumerable<int> SelectedDomainsIndexes
        {
            get => _selectedDomainsIndexes;
            set
            {
                SetProperty(ref _selectedDomainsIndexes, value);
                // Raised after the new selection is stored, so the Save button runs CanSave again
                // against it.
                SaveCommand.RaiseCanExecuteChanged();
            } 
        } 
        public List<string> DomainsOptions
        {
            get => _domainsOptions;
            set
            {
                _domainsOptions = value;
                RaisePropertyChanged(() => DomainsOptions);
            }
        }

        public MvxInteraction<int> InitDefaultDomainInteraction { get; } = new MvxInteraction<int>();
        public IMvxAsyncCommand CancelCommand { get; }
        public IMvxAsyncCommand SaveCommand { get; }

        public BaseApplySettingsViewModel(IViewModelContext viewModelContext, IRdpConfigurationApiService rdpConfigurationApiService) : base(viewModelContext)
        {
            DialogService = viewModelContext.DialogService;
            RdpConfigurationApiService = rdpConfigurationApiService;

            SaveCommand = new MvxAsyncCommand(OnSave, CanSave);
            // The Cancel button passes false, so the shell gets the saved state back; a subclass
            // calling OnCancel() with the default navigates to the shell with no state.
            CancelCommand = new MvxAsyncCommand(() => OnCancel(false));

        }

        protected async Task OnCancel(bool needReload=true)
        {
            // This screen is closed before the shell is opened.
            await NavigationService.Close(this);
            if (needReload)
                await NavigationService.Navigate<SettingsShellViewModel>();
            else
                await NavigationService.Navigate<SettingsShellViewModel, SettingsSavedStateModel>(new SettingsSavedStateModel()
                {
                    OriginalRdpConfigurationHash = NavigationParameters.SavedState.OriginalRdpConfigurationHash,
                    IsUserAdmin = NavigationParameters.SavedState.IsUserAdmin,
                    DomainConfigurationCollection = NavigationParameters.SavedState.DomainConfigurationCollection,
                    SelectedDomainIndex = NavigationParameters.SavedState.SelectedDomainIndex,
                    WasChanged = NavigationParameters.SavedState.WasChanged,
                    ActiveTab = NavigationParameters.SavedState.ActiveTab,
                });
        }

        public override void Prepare(ApplySettingsParam parameter)
        {
            NavigationParameters = parameter;
            // Skip(1) leaves out the first domain entry, which matches the +1 offset in
            // SelectedDomains.
            DomainsOptions = new List<string>(NavigationParameters.Domains.Skip(1).Select(t => t.DnsName));
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // A negative value means there is no default domain to raise.
            if (NavigationParameters.InitialStateValue >=0)
            {
                InitDefaultDomainInteraction.Raise(NavigationParameters.InitialStateValue);
            }

        }
    }
}
