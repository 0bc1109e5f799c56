/*
 * Lists the published applications of one customer domain for an SP user; the domain is handed in
 * through Prepare. GetData always sends the domain id in the paginator. When the domain has app
 * publishing enabled, it requests one item to read the total and then all apps on one page.
 * Otherwise it keeps a default-constructed result and makes no service call. Two commands leave
 * the view, one to the domain list and one to the same domain's desktops, each first publishing a
 * tab-visibility message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.Dto;
using Application.PublishedApps.Services;
using Application.Rdp;
using Application.Services;
using Application.Shortcut;
using Domain.CustomerDomain;
using Domain.PublishedApp;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.PostLogin.SpUser
{
    public class SpDomainAppsViewModel : BasePageWithPaginatorAndParameter<CustomerPublishedApp, CustomerDomain>, IRegion
    {
        private readonly IPublishedAppsService _publishedAppsService;

        /// <summary>
        /// Set in Prepare and read by GetData and the desktops command, so Prepare must run before
        /// either of them.
        /// </summary>
        private CustomerDomain _domain;

        /// <summary>
        /// Copied from the domain in Prepare so the view can bind to it.
        /// </summary>
        public string DomainName { get; set; }

        public IMvxAsyncCommand ShowDomainMachinesCommand { get; }

        public IMvxAsyncCommand ShowDomainsCommand { get; }

        protected override DataViewType DataViewType => DataViewType.Apps;

        public SpDomainAppsViewModel(IViewModelContext viewModelContext, IMvxMessenger messenger, IRdpConnectionService connectionService, IPlatformService platformService, IPublishedAppsService publishedAppsService, IShortcutService shortcutService) : base(viewModelContext, messenger, connectionService, platformService, shortcutService)
        {
            _publishedAppsService = publishedAppsService;

            ShowDomainMachinesCommand = new MvxAsyncCommand(OnShowDomainMachines);
            ShowDomainsCommand = new MvxAsyncCommand(OnShowDomains);
        }

        private Task OnShowDomains()
        {
            // The domain list is shown under the post-login tabs, so they are shown again before
            // navigating there.
            Messenger.Publish(new PosLoginShelTabsVisibilityMessage(this, false));
            return NavigationService.Navigate<SpDomainsViewModel>();
        }

        private Task OnShowDomainMachines()
        {
            // The desktops view belongs to a single domain and keeps the tabs hidden, so the same
            // domain is passed on.
            Messenger.Publish(new PosLoginShelTabsVisibilityMessage(this, true));
            return NavigationService.Navigate<SpDomainMachinesViewModel, CustomerDomain>(_domain);
        }

        protected override Task GetData(PaginatorParams paginator)
        {
            ReloadCancellationTokenSource();

            return TryInvokeAsync(async () =>
            {
                EnablePaginator(false);

                // Stays default-constructed when publishing is off, and the block below then reads
                // its Result and Pagination as constructed.
                PaginationResult<CustomerPublishedApp> paginationResult = new PaginationResult<CustomerPublishedApp>();

                // Set before any request, so each query string carries this domain's id.
                paginator.DomainId = _domain.Id.ToString();

                if (_domain.IsAppPublishingEnabled)
                {
                    // A one-item page is used just to read the total. For example, 8 apps lead to
                    // a second request with page size 8.
                    paginator.PageSize = 1;

                    PaginationResult<CustomerPublishedApp> paginationResultAllPublishedApps = await _publishedAppsService.LoadCustomerApplicationsAsync(paginator.ToString(), CancellationTokenSource.Token)
                                                                                                                         .ConfigureAwait(false);

                    paginator.PageSize = paginationResultAllPublishedApps.Pagination.TotalCount;

                    paginationResult = await _publishedAppsService.LoadCustomerApplicationsAsync(paginator.ToString(), CancellationTokenSource.Token)
                                                                  .ConfigureAwait(false);
                }

                {
                    DataSource = new List<CustomerPublishedApp>(paginationResult.Result);
                    TotalCount = paginationResult.Pagination.TotalCount;

                    InitPaginator(paginationResult.Pagination);

                    Messenger.Publish(new UpdateDataMessage(this));
                    EnablePaginator(true);
                }
            }, new InvokeAsyncParameter {UseBusyState = true});
        }

        protected override EmptyPageType GetEmptyPageType()
        {
            // Returned regardless of the domain or the loaded counts.
            return EmptyPageType.NoDomainApps;
        }

        /// <summary>
        /// Calls the base Prepare first, then keeps the domain and its name for the commands and
        /// GetData.
        /// </summary>
        public override void Prepare(CustomerDomain parameter)
        {
            base.Prepare(parameter);

            _domain = parameter;

            DomainName = _domain.DomainName;
        }
    }
}
