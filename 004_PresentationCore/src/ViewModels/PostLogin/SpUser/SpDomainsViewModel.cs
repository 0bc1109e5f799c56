/*
 * Lists the customer domains visible to an SP user, limited to active ones, and opens a chosen
 * domain's desktops. GetData sets OnlyActiveDomains on the paginator and reads the total with a
 * one-item request. It then loads every domain on a single page and publishes an update. Selecting
 * a domain publishes a tab-visibility message and navigates to the per-domain desktops view with
 * that domain as its parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.CustomerDomain;
using Application.Dto;
using Application.Rdp;
using Application.Services;
using Application.Shortcut;
using Domain.CustomerDomain;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.PostLogin.SpUser
{
    public class SpDomainsViewModel : BasePageWithPaginator<CustomerDomain>, IRegion
    {
        private readonly ICustomerDomainService _customerDomainService;

        /// <summary>
        /// Receives the selected domain as the command parameter and passes it unchanged to the
        /// desktops view.
        /// </summary>
        public IMvxAsyncCommand<CustomerDomain> SelectionChangedCommand { get; }

        protected override DataViewType DataViewType => DataViewType.Domains;

        public SpDomainsViewModel(IViewModelContext viewModelContext, IMvxMessenger messenger, IRdpConnectionService connectionService, IPlatformService platformService, ICustomerDomainService customerDomainService, IShortcutService shortcutService) : base(viewModelContext, messenger, connectionService, platformService, shortcutService)
        {
            _customerDomainService = customerDomainService;

            SelectionChangedCommand = new MvxAsyncCommand<CustomerDomain>(OnSelectionChanged);
        }

        private Task OnSelectionChanged(CustomerDomain domain)
        {
            // The per-domain views have their own back and computers/apps buttons, so the
            // post-login tabs are hidden before navigating.
            Messenger.Publish(new PosLoginShelTabsVisibilityMessage(this, true));
            return NavigationService.Navigate<SpDomainMachinesViewModel, CustomerDomain>(domain);
        }
        
        protected override Task GetData(PaginatorParams paginator)
        {
            ReloadCancellationTokenSource();

            return TryInvokeAsync(async () =>
                                  {
                                      EnablePaginator(false);

                                      paginator.PageSize = 1;
                                      // Set together with the page size, so both the count request
                                      // and the full request carry the active-only filter.
                                      paginator.OnlyActiveDomains = true;

                                      // For example, 3 active domains give TotalCount 3, which
                                      // becomes the page size of the next call.
                                      var pagination = await _customerDomainService.LoadCustomerDomains(paginator.ToString(), CancellationTokenSource.Token);

                                      paginator.PageSize = pagination.Pagination.TotalCount;

                                      var domainsData = await _customerDomainService.LoadCustomerDomains(paginator.ToString(), CancellationTokenSource.Token);

                                      {
                                          // A new list from the result replaces the data source;
                                          // the total, paginator and message follow in that order.
                                          DataSource = new List<CustomerDomain>(domainsData.Result);
                                          TotalCount = domainsData.Pagination.TotalCount;

                                          InitPaginator(domainsData.Pagination);

                                          Messenger.Publish(new UpdateDataMessage(this));
                                          EnablePaginator(true);
                                      }
                                  }, new InvokeAsyncParameter {UseBusyState = true});
        }
        
        protected override EmptyPageType GetEmptyPageType()
        {
            // Fixed regardless of the loaded counts.
            return EmptyPageType.NoCustomerDomainsSpAdminUser;
        }
    }
}
