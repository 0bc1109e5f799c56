/*
 * Hosts the RDP settings editor and keeps a dictionary from each domain entry to its
 * RdpConfiguration. That dictionary holds the user's own entry plus managed domains for admins,
 * with null values until a configuration is downloaded. Selecting a domain downloads its
 * configuration and opens a settings tab, passing that configuration object. Change tracking
 * compares the object's current hash code with one stored at load or save, recomputed on each
 * SettingChangedMessage. Save As and admin Reset close this view and navigate to an apply screen,
 * carrying a SettingsSavedStateModel snapshot. When that snapshot comes back through Prepare,
 * ViewAppeared restores it instead of loading again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Application.Services.RdpConfigurationApi;
using Domain.Rdp;
using MvvmCross.Commands;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.ViewModels.Settings.ApplySettings;

namespace Presentation.Core.ViewModels.Settings
{
    public class SettingsShellViewModel : BaseViewModel<SettingsSavedStateModel>
    {
        /// <summary>
        /// Baseline for WasChanged: the hash of the selected configuration when it was last loaded
        /// or saved.
        /// </summary>
        private int _originalRdpConfigurationHash;
        private MvxSubscriptionToken _settingChangedMessageSubscriptionToken;
        private Dictionary<DomainShortDataDto, RdpConfiguration> _domainConfigurationCollection;
        /// <summary>
        /// Non-null from Prepare until ViewAppeared finishes restoring. While set, Initialize skips
        /// loading and ApplyRdpConfiguration skips downloading.
        /// </summary>
        private SettingsSavedStateModel _savedState;

        private readonly IRdpConfigurationApiService _rdpConfigurationApiService;
        private readonly IDialogService _dialogService;
        private readonly IMvxMessenger _messenger;

        private Type _activeTab;

        private DomainShortDataDto _selectedDomain;
        private List<DomainShortDataDto> _domains;
        private int _selectedDomainIndex;
        private bool _wasChanged;
        private bool _isUserAdmin;
        private List<string> _domainsOptions = new List<string>();
        private static bool IsTechAdmin => ApplicationContext.Instance.ApplicationRole == ApplicationRoles.TechAdmin;
        public Type ActiveTab
        {
            get => _activeTab;
            set
            {
                _activeTab = value;
                RaisePropertyChanged(nameof(ActiveTab));
            }
        }
        /// <summary>
        /// The new value is stored before OnSelectedDomainChanged runs. That handler is async void,
        /// so the setter can return before the discard prompt or download finishes, and the
        /// selection may later be reverted.
        /// </summary>
        public DomainShortDataDto SelectedDomain
        {
            get => _selectedDomain;
            set
            {
                var prevSelectedDomain = _selectedDomain;
                _selectedDomain = value;
                OnSelectedDomainChanged(prevSelectedDomain);
                RaisePropertyChanged();
            }
        }
        public List<DomainShortDataDto> Domains
        {
            get => _domains;
            set
            {
                _domains = value;
                RaisePropertyChanged();
                // An empty list leaves the previous options in place. A null list throws on Any().
                if (_domains.Any())
                {
                    DomainsOptions = new List<string>(_domains.Select(t => t.DnsName));
                }
            }
        }
        public int SelectedDomainIndex
        {
            get => _selectedDomainIndex;
            set
            {
                _selectedDomainIndex = value;
                // The index must be within Domains or the indexer throws. Assigning SelectedDomain
                // here starts the same prompt-and-load path as a direct selection.
                SelectedDomain = Domains[_selectedDomainIndex];
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(CanUseSaveAsCommand));
            }
        }
        public bool WasChanged
        {
            get => _wasChanged;
            set
            {
                SetProperty(ref _wasChanged, value);
                // SaveSettingCommand's predicate reads WasChanged, so it has to be re-queried on
                // every change.
                SaveSettingCommand.RaiseCanExecuteChanged();
            }
        }
        public bool IsUserAdmin
        {
            get => _isUserAdmin;
            set
            {
                _isUserAdmin = value;
                RaisePropertyChanged();
            }
        }
        public List<string> DomainsOptions
        {
            get => _domainsOptions;
            set
            {
                _domainsOptions = value;
                RaisePropertyChanged();
            }
        }
        public IMvxAsyncCommand SaveSettingCommand { get; }
        public IMvxAsyncCommand SaveAsSettingCommand { get; }
        public IMvxAsyncCommand ResetSettingCommand { get; }
        public IMvxAsyncCommand ShowGeneralSettingCommand { get; }
        public IMvxAsyncCommand ShowDisplaySettingCommand { get; }
        public IMvxAsyncCommand ShowDeviceRedirectionSettingCommand { get; }
        public IMvxAsyncCommand ShowAudioAndVideoSettingCommand { get; }
        public IMvxAsyncCommand CloseCommand { get; }
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads as (tech admin and not on index 0)
        /// or (not tech admin and user admin). A tech admin on index 0 therefore gets false.
        /// </summary>
        public bool CanUseSaveAsCommand => IsTechAdmin && SelectedDomainIndex != 0 || (!IsTechAdmin && IsUserAdmin);

        public SettingsShellViewModel(IViewModelContext viewModelContext, IRdpConfigurationApiService rdpConfigurationApiService, IMvxMessenger messenger) : base(viewModelContext)
        {
            _rdpConfigurationApiService = rdpConfigurationApiService;
            _dialogService = viewModelContext.DialogService;
            _messenger = messenger;
            _domainConfigurationCollection = new Dictionary<DomainShortDataDto, RdpConfiguration>();

            SaveSettingCommand = new MvxAsyncCommand(OnSaveSetting, () => WasChanged);
            SaveAsSettingCommand = new MvxAsyncCommand(OnSaveAsSetting);
            ResetSettingCommand = new MvxAsyncCommand(OnResetSetting);
            ShowGeneralSettingCommand = new MvxAsyncCommand(OnShowGeneralSetting);
            ShowDisplaySettingCommand = new MvxAsyncCommand(OnShowDisplaySetting);
            ShowDeviceRedirectionSettingCommand = new MvxAsyncCommand(OnShowDeviceRedirectionSetting);
            ShowAudioAndVideoSettingCommand = new MvxAsyncCommand(OnShowAudioAndVideoSetting);
            CloseCommand = new MvxAsyncCommand(OnClose);
        }

        private async Task OnSaveSetting()
        {
            await TryInvokeAsync(async () =>
            {
                await TrySaveRdpConfigurationAsync(SelectedDomain);
                WasChanged = false;
                // The baseline is refreshed after a successful save, so later edits are compared
                // with the saved state.
                _originalRdpConfigurationHash = _domainConfigurationCollection[SelectedDomain].GetHashCode();
                _dialogService.ShowToast("Settings saved", ToastTypeEnum.Success);
            }, new InvokeAsyncParameter
            {
                OnException = OnSaveSettingError
            });
        }

        private async void OnSaveSettingError(Exception exception)
        {
            await _dialogService.ShowAlert("Error", exception.Message, "Ok");
        }

        /// <summary>
        /// SaveSettingForDomains has already closed this view and navigated away before WasChanged
        /// is cleared here.
        /// </summary>
        private async Task OnSaveAsSetting()
        {
            if (SelectedDomain == null)
            {
                return;
            }

            await SaveSettingForDomains("Apply RDP Settings Configuration");
            WasChanged = false;
        }

        private async Task OnResetSetting()
        {
            // Admins reset through the apply screen with the reset flag set. Other users confirm
            // and reset the selected entry directly.
            if (IsUserAdmin)
            {
                await SaveSettingForDomains("Reset All Settings to Default", true);
            }
            else if (await _dialogService.ShowConfirmation("Reset Settings", "Do you really want to reset all settings to default?", "Yes", "No"))
            {
                await TryInvokeAsync(async () =>
                {
                    // An entry with an empty DomainId is reset by its UserId. Any other entry is
                    // reset by its DomainId.
                    await _rdpConfigurationApiService.ResetRdpConfigurationAsync(SelectedDomain.DomainId == Guid.Empty
                        ? SelectedDomain.UserId
                        : SelectedDomain.DomainId);
                    // WasChanged is cleared before Initialize. The selection Initialize makes then
                    // runs ApplyRdpConfiguration without a discard prompt.
                    WasChanged = false;
                    await Initialize();
                    _dialogService.ShowToast("Settings reset", ToastTypeEnum.Success);
                }, new InvokeAsyncParameter
                {
                    // Not busy, so the Initialize call inside, which takes the busy state, still
                    // reloads.
                    UseBusyState = false,
                    OnException = OnSaveSettingError
                });
            }
        }

        private async Task OnShowGeneralSetting()
        {
            await NavigateToTab<SettingsGeneralViewModel>();
        }

        private async Task OnShowDisplaySetting()
        {
            await NavigateToTab<SettingsDisplayViewModel>();
        }

        private async Task OnShowDeviceRedirectionSetting()
        {
            await NavigateToTab<SettingsDeviceRedirectionViewModel>();
        }

        private async Task OnShowAudioAndVideoSetting()
        {
            await NavigateToTab<SettingsAudioAndVideoViewModel>();
        }

        private async Task OnClose()
        {
            // Closes only if nothing changed or the user chose to discard.
            if (await PromptToSaveConfigIfChanged())
            {
                await NavigationService.Close(this);
            }
        }

        private async void OnSelectedDomainChanged(DomainShortDataDto prevSelectedDomain)
        {
            await ApplyRdpConfiguration(prevSelectedDomain);
        }

        private async Task ApplyRdpConfiguration(DomainShortDataDto prevSelectedDomain)
        {
            if (SelectedDomain == null)
            {
                return;
            }

            // Declining the discard prompt restores the previous domain through the backing
            // fields, so neither setter runs again. The notifications then make the view show the
            // old selection.
            if (prevSelectedDomain != null && !await PromptToSaveConfigIfChanged())
            {
                _selectedDomainIndex = Domains.IndexOf(prevSelectedDomain);
                _selectedDomain = prevSelectedDomain;
                await RaisePropertyChanged(nameof(SelectedDomainIndex));
                await RaisePropertyChanged(nameof(SelectedDomain));
                return;
            }

            // we doesn't need to retrieve config, because we take it from view-model navigation state
            if (_savedState != null)
            {
                return;
            }

            await TryInvokeAsync(async () =>
            {
                // The domain is captured before the await. If the user switches domains meanwhile,
                // the late result is still cached but does not reset the baseline or open a tab.
                // For example, select A, then B before A returns: A is stored, and B's load drives
                // the tabs.
                var domain = SelectedDomain;
                var rdpConfiguration = await RetrieveRdpConfigurationAsync(domain);
                // A configuration is downloaded on every selection and replaces any object already
                // cached for that domain.
                _domainConfigurationCollection[domain] = rdpConfiguration;
                if (domain != SelectedDomain)
                {
                    return;
                }
                _originalRdpConfigurationHash = rdpConfiguration.GetHashCode();
                WasChanged = false;
                await OnShowGeneralSetting();
            }, new InvokeAsyncParameter
            {
                UseBusyState = false,
                OnException = ex =>
                {
                    // On failure the previous selection is restored and the alert is shown without
                    // being awaited.
                    _selectedDomain = prevSelectedDomain;
                    RaisePropertyChanged(nameof(SelectedDomain));
                    _dialogService.ShowAlert("Error", ex.Message, "Ok"); }
            });
        }

        private async Task<bool> PromptToSaveConfigIfChanged()
        {
            // Returns true, meaning proceed, when there is nothing to discard.
            if (!WasChanged) return true;

            return await _dialogService.ShowDiscard("Discard changes",
                "Do you really want to leave and discard changes?", "Discard", "Cancel");
        }

        private async Task<RdpConfiguration> RetrieveRdpConfigurationAsync(DomainShortDataDto domain)
        {
            try
            {
                RdpConfiguration configuration;
                // The user's own entry is recognised by matching UserData's UserId and uses the
                // per-user endpoint. Other entries are fetched by DomainId.
                if (domain.UserId == DomainShortDataDto.UserData.UserId)
                {
                    configuration = await _rdpConfigurationApiService.ReceiveConfigurationForUserAsync(DomainShortDataDto.UserData.UserId);
                }
                else
                {
                    configuration = await _rdpConfigurationApiService.GetRdpConfigurationForDomainAsync(domain.DomainId);
                }

                return configuration;
            }
            catch (Exception ex)
            {

                // The original exception is kept as InnerException. The "selected domain " wording
                // is left out for the user's own entry.
                throw new Exception($"Unable to download RDP settings for {(domain.UserId == DomainShortDataDto.UserData.UserId ? "" : "selected domain ")}{domain.DnsName}", ex);
            }
        }

        /// <summary>
        /// isMySettings compares DnsName with the first entry. initialStateValue is the selected
        /// entry's index among Domains without the first entry. With [own, A, B] and B selected,
        /// that list is [A, B] and the result is 1. With own selected, no name matches,
        /// IndexOf(null) is used, and the result is -1.
        /// </summary>
        private async Task SaveSettingForDomains(string title, bool isReset = false)
        {
            var isMySettings = Domains.FirstOrDefault()?.DnsName == SelectedDomain.DnsName;
            var userDomainRemoved = Domains.Skip(1).ToList();
            var initialStateValue = userDomainRemoved.IndexOf(userDomainRemoved.FirstOrDefault(value => value.DnsName == SelectedDomain.DnsName));
            // This view closes before the apply screen opens. The snapshot carries the same
            // dictionary instance plus the tab, index, change flag and baseline, so the editor can
            // be rebuilt through Prepare when it returns.
            await NavigationService.Close(this);
            var navigationState = new ApplySettingsParam
            {
                Domains = Domains,
                Configuration = _domainConfigurationCollection[SelectedDomain],
                Title = title,
                IsReset = isReset,
                IsMySettings = isMySettings,
                InitialStateValue = initialStateValue,
                SavedState = new SettingsSavedStateModel
                {
                    ActiveTab = ActiveTab,
                    IsUserAdmin = IsUserAdmin,
                    SelectedDomainIndex = SelectedDomainIndex,
                    WasChanged = WasChanged,
                    DomainConfigurationCollection = _domainConfigurationCollection,
                    OriginalRdpConfigurationHash = _originalRdpConfigurationHash
                }
            };

            // Tech admins who are saving go to the tech-admin apply screen. Resets and all other
            // roles use the general one.
            if (!isReset && IsTechAdmin)
            {
                await NavigationService.Navigate<ApplySettingsForTechAdminViewModel, ApplySettingsParam>(navigationState);
            }
            else
            {
                await NavigationService.Navigate<ApplySettingsViewModel, ApplySettingsParam>(navigationState);
            }
        }

        private async Task TrySaveRdpConfigurationAsync(DomainShortDataDto domain, RdpConfiguration config = null)
        {
            if (domain == null)
            {
                return;
            }
            
            try
            {
                // With no explicit config, the cached entry for the domain is saved. A missing key
                // throws and is wrapped below.
                var configuration = config ?? _domainConfigurationCollection[domain];

                // The endpoint is chosen by the same own-entry test as
                // RetrieveRdpConfigurationAsync. A domain is sent as a one-element id array.
                var task = domain.UserId == DomainShortDataDto.UserData.UserId
                    ? _rdpConfigurationApiService.UpdateUserRdpConfigurationAsync(configuration)
                    : _rdpConfigurationApiService.UpdateDomainsRdpConfigurationAsync(configuration, new[] { domain.DomainId });
                await task;
                // Also cleared by the callers, which show the "Settings saved" toast.
                WasChanged = false;
            }
            catch (Exception ex)
            {
                throw new Exception($"Unable to save RDP settings for {(domain.UserId == DomainShortDataDto.UserData.UserId ? "" : "selected domain ")}{domain.DnsName}", ex);
            }
        }

        private async Task NavigateToTab<T>() where T : BaseSettingsTabViewModel
        {
            if (SelectedDomain == null)
            {
                return;
            }

            // The tab type is recorded before navigating, so ViewAppeared can reopen it from a
            // saved snapshot.
            ActiveTab = typeof(T);
            await NavigateToActiveTab();
        }

        private async Task NavigateToActiveTab()
        {
            if (ActiveTab == null)
            {
                return;
            }

            // The tab is matched by type name. A type not listed here causes no navigation. Only
            // the device redirection tab also receives the domain entry.
            switch (ActiveTab.Name)
            {
                case nameof(SettingsGeneralViewModel):
                    await NavigationService.Navigate<SettingsGeneralViewModel, SettingsTabParam>(
                        new SettingsTabParam(_domainConfigurationCollection[SelectedDomain]));
                    break;
                case nameof(SettingsDisplayViewModel):
                    await NavigationService.Navigate<SettingsDisplayViewModel, SettingsTabParam>(
                        new SettingsTabParam(_domainConfigurationCollection[SelectedDomain]));
                    break;
                case nameof(SettingsAudioAndVideoViewModel):
                    await NavigationService.Navigate<SettingsAudioAndVideoViewModel, SettingsTabParam>(
                        new SettingsTabParam(_domainConfigurationCollection[SelectedDomain]));
                    break;
                case nameof(SettingsDeviceRedirectionViewModel):
                    await NavigationService.Navigate<SettingsDeviceRedirectionViewModel, SettingsTabParam>(
                        new SettingsTabParam(_domainConfigurationCollection[SelectedDomain], SelectedDomain));
                    break;
            }
        }

        private async Task InitDomainsListAsync()
        {
            // The dictionary is rebuilt with UserData as its first key. Other code treats the
            // first entry as the user's own, for example index 0 in CanUseSaveAsCommand and the
            // first entry in SaveSettingForDomains.
            _domainConfigurationCollection = new Dictionary<DomainShortDataDto, RdpConfiguration>
            {
                { DomainShortDataDto.UserData, null},
            };

            if (IsUserAdmin)
            {
                var domains = await LoadManagedDomainsAsync();
                // ToDictionary throws on duplicate domains, and Add throws if a managed domain
                // equals UserData.
                var uniqueDomains = domains.ToDictionary(domain => domain, _ => (RdpConfiguration)null);
                foreach (var item in uniqueDomains)
                {
                    _domainConfigurationCollection.Add(item.Key, item.Value);
                }
            }

            Domains = _domainConfigurationCollection.Keys.ToList();
        }

        private async Task<List<DomainShortDataDto>> LoadManagedDomainsAsync()
        {
            var applicationRole = ApplicationContext.Instance.ApplicationRole;
            var isSpApproved = ApplicationContext.Instance.UserInfo.SpApplicationWasApproved;

            // Customer and corp admins get their assigned domain, and the tech roles get all
            // customer domains. Any other role gets the assigned domain, plus customer domains
            // when the SP application was approved.
            switch (applicationRole)
            {
                case ApplicationRoles.CustomerAdmin:
                case ApplicationRoles.CorpAdmin:
                    return new List<DomainShortDataDto>
                    {
                        await _rdpConfigurationApiService.GetAssignedDomainAsync(CancellationTokenSource.Token)
                    };
                case ApplicationRoles.TechAdmin:
                case ApplicationRoles.SpTechAdmin:
                case ApplicationRoles.SpTechUser:
                    return new List<DomainShortDataDto>(await _rdpConfigurationApiService.GetCustomerDomainsAsync(CancellationTokenSource.Token));
                default:
                    var domains = new List<DomainShortDataDto>
                    {
                        await _rdpConfigurationApiService.GetAssignedDomainAsync(CancellationTokenSource.Token)
                    };
                    if (isSpApproved)
                    {
                        domains.AddRange(await _rdpConfigurationApiService.GetCustomerDomainsAsync(CancellationTokenSource.Token));
                    }

                    return domains;
            }

        }

        private async void OnInitializeError(Exception obj)
        {
            // The same fixed text is shown whatever the exception was.
            await _dialogService.ShowAlert("Error", "Unable to retrieve data", "Ok");
        }

        private void OnSettingsChanged(SettingChangedMessage message)
        {
            // Requires a selected domain whose key is in the dictionary. The hash is recomputed
            // from the cached object on each change message.
            WasChanged = _domainConfigurationCollection[SelectedDomain].GetHashCode() != _originalRdpConfigurationHash;
        }

        private void NavigationServiceOnDidClose(object sender, IMvxNavigateEventArgs e)
        {
            // Any navigation closing re-raises WasChanged, so bindings refresh after returning
            // from a tab or dialog.
            RaisePropertyChanged(nameof(WasChanged));
        }

        public override async Task Initialize()
        {
            // The token source is renewed before the token is used by the domain-loading calls.
            ReloadCancellationTokenSource();

            await TryInvokeAsync(async () =>
            {
                if (_savedState == null)
                {
                    IsUserAdmin = await RolesHelper.CheckIfUserAdminAsync(_rdpConfigurationApiService);
                    await InitDomainsListAsync();
                    // Admins start on the first key, which is their own entry. Other users start
                    // on the entry matching their UserId, or the first key if none matches. This
                    // assignment triggers the configuration download.
                    SelectedDomain = IsUserAdmin
                        ? _domainConfigurationCollection.Keys.First()
                        : _domainConfigurationCollection.Keys.FirstOrDefault(dom => DomainShortDataDto.UserData.UserId == dom.UserId)
                          ?? _domainConfigurationCollection.Keys.First();
                }
              
            }, new InvokeAsyncParameter
            {
                OnException = OnInitializeError
            });
        }

        public override void Prepare(SettingsSavedStateModel parameter)
        {
            // The snapshot is null when the editor is opened fresh.
            _savedState = parameter;
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            // The subscription is made on every appearance and released in ViewDisappeared.
            _settingChangedMessageSubscriptionToken =
                _messenger.Subscribe<SettingChangedMessage>(OnSettingsChanged);

            if (_savedState != null)
            {
                _originalRdpConfigurationHash = _savedState.OriginalRdpConfigurationHash;
                // The dictionary is restored before Domains and the index, because the index
                // setter looks up Domains and selects a domain.
                _domainConfigurationCollection = _savedState.DomainConfigurationCollection;
                IsUserAdmin = _savedState.IsUserAdmin;
                WasChanged = _savedState.WasChanged;
                ActiveTab = _savedState.ActiveTab;

                Domains = _domainConfigurationCollection.Keys.ToList();
                // ApplyRdpConfiguration returns early here because _savedState is still set. On a
                // freshly prepared instance there is no previous domain, so the check runs before
                // any await.
                SelectedDomainIndex = _savedState.SelectedDomainIndex;

                await NavigateToActiveTab();

                // Cleared only after the tab reopens, so later selections download again.
                _savedState = null;
            }

            // This event handler is paired with the removal in ViewDisappeared.
            NavigationService.DidClose += NavigationServiceOnDidClose;
        }

        public override void ViewDisappeared()
        {
            _messenger.Unsubscribe<SettingChangedMessage>(_settingChangedMessageSubscriptionToken);
            NavigationService.DidClose -= NavigationServiceOnDidClose;
            base.ViewDisappeared();
        }
    }
}
