/*
 * Drives the post-login shell. SetupRegions fills the shell with a paginator, a machines list
 * chosen by user role, the profile view, the refresh view and, when a timeout is set, the timeout
 * view. The tab commands and IsMyDomainsSelected switch between the SP machines list and the SP
 * domains list. GetBranding must finish before NavigateAndUpdateUi or a branding link click,
 * because both read the cached branding model. ViewAppeared and ViewDisappeared manage messenger
 * subscriptions and analytics, and keep the sleep and miniaturize subscriptions while the app is
 * minimized, so a sleep arriving then can be deferred.
 */
using System;
using System.Windows.Input;
using Application.Context;
using Application.Helpers;
using Application.Models;
using Application.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.Services.Branding;

namespace Presentation.Core.ViewModels.PostLogin
{
    public class PostLoginShellViewModel : BaseViewModel
    {
        private readonly IMvxMessenger _messenger;
        private readonly IPlatformService _platformService;
        private readonly IBrandingDataProvider _brandingDataProvider;
        private readonly ILoginManagerService _loginManagerService;

        /// <summary>
        /// Each token is passed back to Unsubscribe in ViewDisappeared; the sleep token stays null
        /// when timeout was enabled at the first appearance.
        /// </summary>
        private MvxSubscriptionToken _posLoginShelTabsVisibilityMessageToken;
        private MvxSubscriptionToken _sleepMessageToken;
        private MvxSubscriptionToken _miniaturizeMessageToken;

        private BrandingModel _brandingModel;

        /// <summary>
        /// Set when a sleep message arrives while the app is minimized; ViewAppeared then runs the
        /// postponed sleep logout after the window is restored.
        /// </summary>
        private bool _needPerformSleep;
        private bool _hasDomains;
        private bool _isMyDomainsSelected;
        private bool _isAppMiniaturized;

        public PostLoginShellViewModel(IViewModelContext viewModelContext,
            IMvxMessenger messenger,
            IPlatformService platformService,
            IBrandingDataProvider brandingDataProvider,
            ILoginManagerService loginManagerService) : base(viewModelContext)
        {
            // Assigned through the field, so OnIsMyDomainsSelectionChanged does not navigate
            // during construction.
            _isMyDomainsSelected = true;
            _messenger = messenger;
            _platformService = platformService;
            _brandingDataProvider = brandingDataProvider;
            _loginManagerService = loginManagerService;

            ShowMyDomainsCommand = new MvxAsyncCommand(OnShowMyDomains);
            ShowCustomerDomainsCommand = new MvxAsyncCommand(OnShowCustomerDomains);
            BrandingItemClickCommand = new MvxCommand<string>(BrandingItemClickExecute);
            TabButtonActivatedCommand = new MvxCommand<bool>(TabButtonExecute);
            Log.LogInformation("Initialized");
        }

        public bool HasDomains
        {
            get { return _hasDomains; }
            set { SetProperty(ref _hasDomains, value); }
        }

        public bool IsMyDomainsSelected
        {
            get { return _isMyDomainsSelected; }
            set { SetProperty(ref _isMyDomainsSelected, value, OnIsMyDomainsSelectionChanged); }
        }

        public bool IsAppMiniaturized
        {
            get { return _isAppMiniaturized; }
            set { SetProperty(ref _isAppMiniaturized, value); }
        }

        /// <summary>
        /// True only when user info exists and its timeout duration is positive; with a duration of
        /// 0 there is no timeout region, and this shell handles sleep itself.
        /// </summary>
        public bool IsTimeoutEnabled
        {
            get { return ApplicationContext.Instance.UserInfo != null &&
                        ApplicationContext.Instance.UserInfo.TimeoutDuration > 0; }
        }

        /// <summary>
        /// Raised by NavigateAndUpdateUi with the cached branding model, which is null until
        /// GetBranding completes.
        /// </summary>
        public MvxInteraction<BrandingModel> ShouldUpdateUiInteraction { get; } = new MvxInteraction<BrandingModel>();

        public ICommand ShowMyDomainsCommand { get; }

        public ICommand ShowCustomerDomainsCommand { get; }

        public ICommand BrandingItemClickCommand { get; }

        public ICommand TabButtonActivatedCommand { get; }

        /// <summary>
        /// Navigates only if the My Domains tab is already selected; otherwise the
        /// IsMyDomainsSelected setter is what switches lists.
        /// </summary>
        private async System.Threading.Tasks.Task OnShowMyDomains()
        {
            if (!IsMyDomainsSelected)
            {
                return;
            }

            await NavigationService.Navigate<SpUser.SpMachinesViewModel>();
        }

        /// <summary>
        /// Mirror of OnShowMyDomains: navigates to SP domains only while the customer tab is
        /// selected.
        /// </summary>
        private async System.Threading.Tasks.Task OnShowCustomerDomains()
        {
            if (IsMyDomainsSelected)
            {
                return;
            }

            await NavigationService.Navigate<SpUser.SpDomainsViewModel>();
        }

        /// <summary>
        /// Opens the URL only if it matches one of the five contact links in the cached branding
        /// model and is not blank, so no other string is opened. Any exception, including one from
        /// reading the model, is logged and not rethrown.
        /// </summary>
        private void BrandingItemClickExecute(string url)
        {
            try
            {
                if (url == _brandingModel.ContactInformation.Website ||
                    url == _brandingModel.ContactInformation.FacebookLink ||
                    url == _brandingModel.ContactInformation.TwitterLink ||
                    url == _brandingModel.ContactInformation.YoutubeLink ||
                    url == _brandingModel.ContactInformation.LinkedinLink)
                {
                    if (!string.IsNullOrWhiteSpace(url))
                        _platformService.OpenURL(url);
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, "");
            }
        }

        /// <summary>
        /// The setter runs OnIsMyDomainsSelectionChanged, which does the navigation.
        /// </summary>
        private void TabButtonExecute(bool isMyDomain)
        {
            IsMyDomainsSelected = isMyDomain;
        }

        /// <summary>
        /// Runs as the setter's change callback, so callers cannot await it: true shows SP machines
        /// and false shows SP domains.
        /// </summary>
        private async void OnIsMyDomainsSelectionChanged()
        {
            if (IsMyDomainsSelected)
            {
                await NavigationService.Navigate<SpUser.SpMachinesViewModel>();
            }
            else
            {
                await NavigationService.Navigate<SpUser.SpDomainsViewModel>();
            }
        }

        /// <summary>
        /// Personal users are checked first. A personal user who is also an approved customer still
        /// gets PersonalMachinesViewModel. Other approved customers get SP machines plus the domain
        /// tabs. Everyone else gets customer machines.
        /// </summary>
        public async System.Threading.Tasks.Task SetupRegions()
        {
            var isCustomer = ApplicationContext.Instance.UserInfo.CanHaveCustomerElements;
            var isSpAppWasApproved = ApplicationContext.Instance.UserInfo.SpApplicationWasApproved;
            var isPersonal = RolesHelper.IsPersonalUser(ApplicationContext.Instance.UserRole);
            var isApprovedSpCustomer = isSpAppWasApproved && isCustomer;

            // The tabs stay hidden unless the SP branch below turns them on.
            HasDomains = false;
            // The paginator listens before any list loads, so it hears the first load's pages.
            await NavigationService.Navigate<TablePaginatorViewModel>();
            if (isPersonal)
            {
                await NavigationService.Navigate<PersonalUser.PersonalMachinesViewModel>();
            }
            else if (isApprovedSpCustomer)
            {
                await NavigationService.Navigate<SpUser.SpMachinesViewModel>();
                // In this branch isSpAppWasApproved is already true, so the domain tabs become
                // visible.
                HasDomains = isSpAppWasApproved;
            }
            else
            {
                await NavigationService.Navigate<CustomerUser.CustomerMachinesViewModel>(); ;
            }

            await NavigationService.Navigate<UserProfileViewModel>();
            await NavigationService.Navigate<RefreshDataViewModel>();

            if (IsTimeoutEnabled)
            {
                await NavigationService.Navigate<TimeoutViewModel>();
            }
        }

        public void NavigateAndUpdateUi()
        {
            ShouldUpdateUiInteraction.Raise(_brandingModel);
        }

        public async System.Threading.Tasks.Task GetBranding()
        {
            _brandingModel = await _brandingDataProvider.GetBranding();
        }

        /// <summary>
        /// While minimized, the logout is only flagged; otherwise the login manager logs the user
        /// out before sleep.
        /// </summary>
        private void SleepAction(SleepMessage obj)
        {
            if (IsAppMiniaturized)
            {
                _needPerformSleep = true;
                return;
            }

            _loginManagerService.LogOutBeforeSleep(this);
        }

        private void OnTabsVisibilityChanged(PosLoginShelTabsVisibilityMessage obj)
        {
            HasDomains = !obj.IsTabHidden;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            Log.LogInformation("Appeared");
            // Subscribed on every appearance because ViewDisappeared always removes it, unlike the
            // miniaturize and sleep subscriptions.
            _posLoginShelTabsVisibilityMessageToken = _messenger.Subscribe<PosLoginShelTabsVisibilityMessage>(OnTabsVisibilityChanged);

            // Returning from minimize: the earlier subscriptions and analytics session were kept,
            // so only the postponed sleep is handled before returning without subscribing again.
            if (IsAppMiniaturized)
            {
                IsAppMiniaturized = false;

                // The postponed sleep runs only when the shell owns sleep handling; SleepAction
                // now sees IsAppMiniaturized false and logs out.
                if (!IsTimeoutEnabled && _needPerformSleep)
                {
                    SleepAction(null);
                    _needPerformSleep = false;
                }

                return;
            }

            _miniaturizeMessageToken = _messenger.Subscribe<AppWillMiniaturizeMessage>(e =>
            {
                IsAppMiniaturized = true;
            });

            // With a timeout enabled, sleep is left to TimeoutViewModel and _sleepMessageToken
            // stays null.
            if (!IsTimeoutEnabled)
            {
                _sleepMessageToken = _messenger.Subscribe<SleepMessage>(SleepAction);
            }

            Analytics.StartSession();
            Analytics.TrackEvent("Login");
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Log.LogInformation("Disappeared");
            _messenger.Unsubscribe<PosLoginShelTabsVisibilityMessage>(_posLoginShelTabsVisibilityMessageToken);

            // While minimized, the miniaturize and sleep subscriptions are kept so a sleep can
            // still be recorded, and no Logout event is tracked.
            if(IsAppMiniaturized)
            {
                return;
            }

            _messenger.Unsubscribe<AppWillMiniaturizeMessage>(_miniaturizeMessageToken);

            if (_sleepMessageToken != null)
            {
                _messenger.Unsubscribe<SleepMessage>(_sleepMessageToken);
            }

            Analytics.TrackEvent("Logout");
        }
    }
}
