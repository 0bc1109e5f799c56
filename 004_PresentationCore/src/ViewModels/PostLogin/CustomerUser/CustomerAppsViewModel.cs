/*
 * Lists the published apps assigned to the current user on a single page, using the paginator base
 * class for loading state. GetData asks the service twice: first for one item to learn the total
 * count, then for every item at once. It then stores the items with the pagination data and
 * notifies listeners through the messenger. BackCommand closes the view through the navigation
 * service.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.PublishedApps.Services;
using Application.Rdp;
using Application.Services;
using Application.Shortcut;
using Domain.PublishedApp;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.PostLogin.CustomerUser
{
    public class CustomerAppsViewModel : BasePageWithPaginator<CustomerPublishedApp>, IRegion
    {
        private readonly IPublishedAppsService _publishedAppsService;
        
        public MvxAsyncCommand BackCommand { get; }

        protected override DataViewType DataViewType => DataViewType.Apps;

        public CustomerAppsViewModel(IViewModelContext viewModelContext, IRdpConnectionService connectionService, IMvxMessenger messenger, IPlatformService platformService, IPublishedAppsService publishedAppsService, IShortcutService shortcutService) 
            : base(viewModelContext, messenger, connectionService, platformService, shortcutService)
        {
            _publishedAppsService = publishedAppsService;

            BackCommand = new MvxAsyncCommand(OnBack);
        }

        /// <summary>
        /// Virtual, so a subclass may replace the default of closing this view.
        /// </summary>
        protected virtual Task OnBack()
        {
            return NavigationService.Close(this);
        }

        protected override Task GetData(PaginatorParams paginator)
        {
            // Runs before the requests so both calls below take their token from
            // CancellationTokenSource after it is reloaded.
            ReloadCancellationTokenSource();

            return TryInvokeAsync(async () =>
            {
                // Paging stays disabled for the whole load and is turned back on at the end of
                // this block.
                EnablePaginator(false);

                // A one-item request is enough to read the total. For example, 37 assigned apps
                // give Pagination.TotalCount 37, so the second request asks for a page of 37 and
                // gets every app.
                paginator.PageSize = 1;

                var paginationResultAllPublishedApps = await _publishedAppsService.LoadAssignedApplicationsAsync(paginator.ToString(), CancellationTokenSource.Token)
                                                                                  .ConfigureAwait(false);

                paginator.PageSize = paginationResultAllPublishedApps.Pagination.TotalCount;

                var paginationResult = await _publishedAppsService.LoadAssignedApplicationsAsync(paginator.ToString(), CancellationTokenSource.Token)
                                                                  .ConfigureAwait(false);

                {
                    // A new list is built from the result, so the view receives a fresh collection
                    // object rather than the service's.
                    DataSource = new List<CustomerPublishedApp>(paginationResult.Result);
                    TotalCount = paginationResult.Pagination.TotalCount;

                    InitPaginator(paginationResult.Pagination);

                    // Published only after DataSource, TotalCount and the paginator are set, so
                    // listeners see the finished state.
                    Messenger.Publish(new UpdateDataMessage(this));
                    EnablePaginator(true);
                }
            }, new InvokeAsyncParameter {UseBusyState = true});
        }
    }
}
