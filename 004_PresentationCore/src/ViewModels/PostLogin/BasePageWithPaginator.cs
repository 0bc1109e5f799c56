/*
 * Base for list pages that load one page of items at a time: filter, search, sort and page changes
 * are collected in one PaginatorParams object, and most changes call the subclass's GetData with
 * it. Loads tied to filters and paging run only while the view is shown. ViewAppeared subscribes
 * to paginator and refresh messages, loads page 1, then marks the page as appeared and starts a
 * five-minute timer that publishes refresh requests; ViewDisappeared undoes this. After a full
 * reload it picks the empty-state page from the data view type and the user's role. It also runs
 * connect and shortcut commands for a remote resource and publishes paginator state messages.
 */
using Application;
using Application.Context;
using Application.Rdp;
using Application.Services;
using Application.Shortcut;
using Domain;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace Presentation.Core.ViewModels.PostLogin
{
    public abstract class BasePageWithPaginator<T> : BaseViewModel
    {
        /// <summary>
        /// 300000 ms is 5 minutes between automatic refresh requests.
        /// </summary>
        private const int REFRESH_TIME_IN_MILLISECONDS = 300000;
        /// <summary>
        /// The search query is sent only after typing pauses for this long.
        /// </summary>
        private const int SEARCH_TIME_DELAY_IN_MILLISECONDS = 500;

        private readonly IPlatformService _platformService;
        private readonly IShortcutService _shortcutService;
        private readonly IRdpConnectionService _connectionService;
        /// <summary>
        /// A single mutable query object: every handler edits it in place and passes the same
        /// instance to GetData.
        /// </summary>
        private readonly PaginatorParams _paginator;

        private Timer _timer;
        /// <summary>
        /// Set only after the first load in ViewAppeared; while false, filter and paging handlers
        /// just record the new value.
        /// </summary>
        private bool _isAppeared;
        /// <summary>
        /// Belongs to the pending search delay and is replaced on each search change.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private MvxSubscriptionToken _paginatorCurrentPageChangedToken;
        private MvxSubscriptionToken _paginatorPageSizeChangedToken;
        private MvxSubscriptionToken _refreshDataRequestMessageToken;
        private bool _isEmptyApplied;
        private bool _isButtonPressed;
        private EmptyPageType _emptyPageType;

        protected abstract DataViewType DataViewType { get; }

        public bool IsEmptyApplied
        {
            get => _isEmptyApplied;
            private set => SetProperty(ref _isEmptyApplied, value);
        }

        public bool IsButtonPressed
        {
            get => _isButtonPressed;
            private set => SetProperty(ref _isButtonPressed, value);
        }

        public EmptyPageType EmptyPageType
        {
            get => _emptyPageType;
            set => SetProperty(ref _emptyPageType, value);
        }

        private List<T> _dataSource;
        /// <summary>
        /// The setter doesn't compare values, so assigning the same list still notifies;
        /// OnDataSourceChanged runs first, so derived flags are current when bindings read the
        /// list.
        /// </summary>
        public List<T> DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                OnDataSourceChanged();
                RaisePropertyChanged(() => DataSource);
            }
        }

        private string _search;
        public string Search
        {
            get => _search;
            set => SetProperty(ref _search, value, OnSearchChangedAsync);
        }

        private OrderParam _oder;
        public OrderParam Order
        {
            get => _oder;
            set => SetProperty(ref _oder, value, OnOrderChangedAsync);
        }

        private Kind _kind;
        public Kind Kind
        {
            get => _kind;
            set => SetProperty(ref _kind, value, OnKindChangedAsync);
        }

        private Assigned _assigned;
        public Assigned Assigned
        {
            get => _assigned;
            set => SetProperty(ref _assigned, value, OnAssignedChangedAsync);
        }

        private int _totalCount;
        public int TotalCount
        {
            get => _totalCount;
            set => SetProperty(ref _totalCount, value);
        }



        /// <summary>
        /// Taken from the last PaginationInfo in InitPaginator; BaseMachinesViewModel uses them to
        /// tell a filtered-empty list from one with no machines at all.
        /// </summary>
        public int AllMachinesCount { get;  set; }

        public int AssignedMachinesCount { get; set; }

        public bool IsShortcutEnabled => ApplicationContext.Instance.CanHaveTrustedDevice;
        protected IMvxMessenger Messenger { get; }


        public IMvxCommand EmptyPageButtonCommand { get; }
        public IMvxCommand EmptyPageLinkCommand { get; }
        public IMvxAsyncCommand<IRemoteResource> ConnectCommand { get; }
        public IMvxAsyncCommand<IRemoteResource> CreateShortcutCommand { get; }


        private bool _paginatorEnable;
        private bool _paginatorIsHidden;


        protected BasePageWithPaginator(
            IViewModelContext viewModelContext,
            IMvxMessenger messenger,
            IRdpConnectionService connectionService,
            IPlatformService platformService,
            IShortcutService shortcutService)
            : base(viewModelContext)
        {
            Messenger = messenger;
            _connectionService = connectionService;
            _platformService = platformService;
            _shortcutService = shortcutService;

            // Starts at page 1 with size 10, ascending on the default field and an empty search;
            // GetDefaultSortedField reads the abstract DataViewType here in the base constructor,
            // so an override must not depend on subclass constructor state.
            _paginator = new PaginatorParams
            {
                PageNumber = 1,
                PageSize = 10,
                OrderByField = GetDefaultSortedField(),
                OrderBy = OrderBy.Asc,
                SearchQuery = string.Empty
            };
            // This runs the virtual OnDataSourceChanged before any subclass constructor body has
            // run.
            DataSource = new List<T>();

            ConnectCommand = new MvxAsyncCommand<IRemoteResource>(OnConnect);
            EmptyPageButtonCommand = new MvxCommand(OnEmptyPageButton);
            EmptyPageLinkCommand = new MvxCommand(OnEmptyPageLink);
            CreateShortcutCommand = new MvxAsyncCommand<IRemoteResource>(CreateShortcutAction);

        }

        /// <summary>
        /// Any DataViewType other than Apps, Machines or Domains throws, and since this is called
        /// from the constructor, construction fails.
        /// </summary>
        private Fields GetDefaultSortedField()
        {
            switch (DataViewType)
            {
                case DataViewType.Apps:
                    return Fields.AppName;

                case DataViewType.Machines:
                    return Fields.Hostname;
                case DataViewType.Domains:
                    return Fields.DnsName;
                default:
                    throw new NotImplementedException("This data type view is not implemented.");
            }
        }


        private async Task OnConnect(IRemoteResource value)
        {
            Analytics.TrackEvent("Connect");
            IsButtonPressed = true;

            // IsButtonPressed is reset once the connect call ends, whether or not it throws.
            try
            {
                await _connectionService.ConnectToRemoteResourceAsync(value, AppConstants.CONNECT_RDP_SESSION_DURATION_IN_SECONDS);
            }
            finally
            {
                IsButtonPressed = false;
            }
        }

        private void OnEmptyPageButton()
        {
            _platformService.OpenURL("https://www.vendor.example");
        }

        private void OnEmptyPageLink()
        {
            _platformService.OpenURL("https://www.vendor.example/docs/installsentry");
        }

        /// <summary>
        /// Creates the shortcut only when the EULA check returns true; otherwise the command does
        /// nothing.
        /// </summary>
        private async Task CreateShortcutAction(IRemoteResource resource)
        {
            if (await _connectionService.IsEulaAccepted())
                await _shortcutService.CreateShortcutAsync(resource);
        }

    

        /// <summary>
        /// Async void because SetProperty takes an Action callback; the value is always copied, but
        /// a load starts only while the view is shown.
        /// </summary>
        protected async void OnKindChangedAsync()
        {
            _paginator.Kind = Kind;

            if (_isAppeared)
            {
                await GetData(_paginator);
            }
        }

        protected async void OnAssignedChangedAsync()
        {
            _paginator.Assigned = Assigned;

            if (_isAppeared)
            {
                await GetData(_paginator);
            }
        }

        protected virtual void OnDataSourceChanged()
        {

        }

        /// <summary>
        /// Copies the sort field and direction and reloads at the current page number.
        /// </summary>
        protected virtual async void OnOrderChangedAsync()
        {
            _paginator.OrderByField = Order.OrderByField;
            _paginator.OrderBy = Order.OrderBy;

            await GetData(_paginator);
        }

        /// <summary>
        /// Debounce example: typing "a" then "b" quickly starts delay A, then cancels A's token and
        /// starts B; after 500 ms A sees the cancellation and returns, and B writes "ab" into the
        /// query on the main thread and loads.
        /// </summary>
        protected virtual async void OnSearchChangedAsync()
        {
            CancelPreviousRequest();

            await DelayActionAsync(SEARCH_TIME_DELAY_IN_MILLISECONDS, () => InvokeOnMainThreadAsync(async () =>
            {
                _paginator.SearchQuery = Search;
                await GetData(_paginator);
            }), _cancellationTokenSource.Token);
        }

        /// <summary>
        /// The old source's token stays with its pending delay, which reads it after waking; the
        /// new source serves the next delay.
        /// </summary>
        private void CancelPreviousRequest()
        {
            _cancellationTokenSource?.Cancel(false);
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// The delay itself is not cancelled; the token is checked only after the full wait, so a
        /// cancelled call still sleeps before returning.
        /// </summary>
        private async Task DelayActionAsync(int delay, Action action, CancellationToken cancellationToken)
        {
            await Task.Delay(delay);

            if(cancellationToken.IsCancellationRequested)
                return;

            action();
        }

        /// <summary>
        /// With no role, no empty-state page is chosen; Machines and Apps map the role to a page,
        /// and every other view type, such as Domains, gets None.
        /// </summary>
        protected virtual EmptyPageType GetEmptyPageType()
        {
            ApplicationRoles? applicationRole = ApplicationContext.Instance?.ApplicationRole;
            if (!applicationRole.HasValue)
                return EmptyPageType.None;

            EmptyPageType pageType;
            switch (DataViewType)
            {
                case DataViewType.Machines:

                    if (applicationRole.HasValue)
                    {
                        switch (applicationRole.GetValueOrDefault())
                        {
                            // A paying personal user is on the BUSINESS plan, a free one on
                            // BASIC (the NoDesktopsPersonalUser page).
                            case ApplicationRoles.PersonalUser:
                                pageType = EmptyPageType.NoDesktopsBusinessUser;
                                break;
                            case ApplicationRoles.CustomerAdmin:
                                pageType = EmptyPageType.NoWorkSpaceCustomerAdmin;
                                break;
                            case ApplicationRoles.SpAdmin:
                                // A null Sentries array counts as zero; for example, a non-Azure
                                // SP admin with no sentries gets NoSentryCustomerAdmin, while an
                                // Azure SP admin with none gets NoComputersAssigned.
                                pageType = (ApplicationContext.Instance.UserInfo.Sentries?.Length ?? 0) == 0 && !ApplicationContext.Instance.IsAzureUser ?
                                EmptyPageType.NoSentryCustomerAdmin : EmptyPageType.NoComputersAssigned;
                                break;
                            case ApplicationRoles.CorpAdmin:
                                pageType = (ApplicationContext.Instance.UserInfo.Sentries?.Length ?? 0) == 0 && !ApplicationContext.Instance.IsAzureUser ?
                                EmptyPageType.NoSentryCustomerAdmin : EmptyPageType.NoComputersAssigned;
                                break;
                            case ApplicationRoles.FreePersonalUser:
                                pageType = EmptyPageType.NoDesktopsPersonalUser;
                                break;
                            case ApplicationRoles.TechAdmin:
                                pageType = EmptyPageType.NoComputersAssigned;
                                break;
                            case ApplicationRoles.SpTechUser:
                                pageType = EmptyPageType.NoComputersAssigned;
                                break;

                            default:
                                pageType = EmptyPageType.NoWorkSpaceCustomerUser;
                                break;
                        }
                    }
                    else
                        pageType = EmptyPageType.NoWorkSpaceCustomerUser;
                    break;
                case DataViewType.Apps:
                    // Admin and tech roles get the page that points to assigning apps on the web;
                    // any other role gets NoAppsAssigned.
                    if (applicationRole.HasValue && (applicationRole.GetValueOrDefault() == ApplicationRoles.SpAdmin ||
                        applicationRole.GetValueOrDefault() == ApplicationRoles.SpTechUser ||
                        applicationRole.GetValueOrDefault() == ApplicationRoles.CustomerAdmin ||
                        applicationRole.GetValueOrDefault() == ApplicationRoles.CorpAdmin ||
                        applicationRole.GetValueOrDefault() == ApplicationRoles.TechAdmin))
                    {
                        pageType = EmptyPageType.NoAppsAssignmentsOnWeb;
                    }
                    else
                        pageType = EmptyPageType.NoAppsAssigned;

                    break;
                default:
                    pageType = EmptyPageType.None;
                    break;
            }


            return pageType;
        }

        protected virtual void VerificationForEmptyPages()
        {
            // A null or empty list asks GetEmptyPageType, which a subclass may override;
            // IsEmptyApplied is true exactly when the result is not None.
            if(DataSource == null || DataSource.Count == 0)
                EmptyPageType = GetEmptyPageType();
            else
                EmptyPageType = EmptyPageType.None;
            IsEmptyApplied = EmptyPageType != EmptyPageType.None;
        }

        private async Task GetDataAndVerificationForEmptyPages()
        {
            // A refresh or first appearance always restarts from page 1; the check runs after the
            // awaited load, so it sees whatever DataSource that load left.
            _paginator.PageNumber = 1;
            await GetData(_paginator);
            VerificationForEmptyPages();
        }

        protected abstract Task GetData(PaginatorParams paginator);

        private async void OnRefreshDataAsync(RefreshDataRequestMessage obj)
        {
            await GetDataAndVerificationForEmptyPages();
        }

        /// <summary>
        /// A size equal to the current one is ignored; otherwise the page goes back to 1 and the
        /// size is clamped to at least 10, so a message of 5 becomes 10.
        /// </summary>
        private async void OnPaginatorPageSizeChanged(PaginatorPageSizeChangedMessage paginatorPageSize)
        {
            if (_paginator.PageSize == paginatorPageSize.PageSize)
                return;

            _paginator.PageNumber = 1;
            _paginator.PageSize = Math.Max(paginatorPageSize.PageSize, 10);

            if (_isAppeared)
            {
                await GetData(_paginator);
            }
        }

        private async void OnPaginatorCurrentPageChanged(PaginatorCurrentPageChangedMessage paginatorCurrentPage)
        {
            if (_paginator.PageNumber == paginatorCurrentPage.CurrentPage)
                return;

            // Page numbers below 1 are clamped; for example, 0 becomes 1.
            _paginator.PageNumber = Math.Max(paginatorCurrentPage.CurrentPage, 1);

            if (_isAppeared)
            {
                await GetData(_paginator);
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The paginator is hidden while the view appears; the message also carries the current
            // enable flag.
            HidePaginator(true);
        }

        /// <summary>
        /// Subscriptions come first, then the load, and only then is _isAppeared set, so filter or
        /// paging changes during the first load are recorded without starting a second load; the
        /// timer starts last.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            _paginatorCurrentPageChangedToken =
                Messenger.Subscribe<PaginatorCurrentPageChangedMessage>(OnPaginatorCurrentPageChanged);
            _paginatorPageSizeChangedToken =
                Messenger.Subscribe<PaginatorPageSizeChangedMessage>(OnPaginatorPageSizeChanged);
            _refreshDataRequestMessageToken = Messenger.Subscribe<RefreshDataRequestMessage>(OnRefreshDataAsync);

            await GetDataAndVerificationForEmptyPages();

            _isAppeared = true;

            SetTimer();
        }

        /// <summary>
        /// Unsubscribes each token that was set and clears _isAppeared, so later changes only
        /// update the parameters; the timer is stopped and released.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            if (_paginatorCurrentPageChangedToken != null)
            {
                Messenger.Unsubscribe<PaginatorCurrentPageChangedMessage>(_paginatorCurrentPageChangedToken);
            }

            if (_paginatorPageSizeChangedToken != null)
            {
                Messenger.Unsubscribe<PaginatorPageSizeChangedMessage>(_paginatorPageSizeChangedToken);
            }

            if (_refreshDataRequestMessageToken != null)
            {
                Messenger.Unsubscribe<RefreshDataRequestMessage>(_refreshDataRequestMessageToken);
            }

            _isAppeared = false;

            StopTimer();
        }

        protected void InitPaginator(PaginationInfo paginator)
        {
            // Publishes the page info for the paginator view, then keeps the two machine counts
            // for empty-page decisions.
            Messenger.Publish(new PaginatorInitMessage(this, paginator));
            AllMachinesCount = paginator.AllMachinesCount;
            AssignedMachinesCount = paginator.AssignedMachinesCount;

        }

        /// <summary>
        /// Enabling also un-hides the paginator; disabling leaves the hidden flag as it is, and
        /// both flags go out in one message.
        /// </summary>
        protected void EnablePaginator(bool enable)
        {
            _paginatorEnable = enable;

            if (_paginatorEnable)
            {
                _paginatorIsHidden = false;
            }

            Messenger.Publish(new PaginatorMessage(this) { Enable = _paginatorEnable, Hidden = _paginatorIsHidden });
        }

        /// <summary>
        /// Changes only the hidden flag and republishes it with the stored enable flag.
        /// </summary>
        protected void HidePaginator(bool hidden)
        {
            _paginatorIsHidden = hidden;

            Messenger.Publish(new PaginatorMessage(this) { Enable = _paginatorEnable, Hidden = _paginatorIsHidden });
        }

        private void SetTimer()
        {
            // A new timer is made on each appearance; with AutoReset it fires every 5 minutes
            // until StopTimer runs.
            _timer = new Timer(REFRESH_TIME_IN_MILLISECONDS);
            _timer.Elapsed += OnTimedEvent;
            _timer.AutoReset = true;
            _timer.Start();
        }

        private void StopTimer()
        {
            // The null check makes a second call, or a call before any appearance, do nothing.
            if (_timer == null)
                return;

            _timer.Stop();
            _timer.Close();
            _timer.Dispose();
            _timer = null;
        }

        /// <summary>
        /// The timer doesn't reload directly: it publishes a refresh request, and the messenger
        /// delivers it to every subscriber of that message type, including this page's
        /// OnRefreshDataAsync.
        /// </summary>
        private void OnTimedEvent(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            Messenger.Publish(new RefreshDataRequestMessage(this));
        }
    }

    /// <summary>
    /// Parameter-taking variant; Prepare does nothing unless a subclass overrides it.
    /// </summary>
    public abstract class BasePageWithPaginatorAndParameter<T, TParameter> : BasePageWithPaginator<T>, IMvxViewModel<TParameter>
        where TParameter : class
    {
        protected BasePageWithPaginatorAndParameter(
            IViewModelContext viewModelContext,
            IMvxMessenger messenger,
            IRdpConnectionService connectionService,
            IPlatformService platformService,
            IShortcutService shortcutService)
            : base(viewModelContext, messenger, connectionService, platformService, shortcutService)
        {
        }

        public virtual void Prepare(TParameter parameter) { }
    }
}
