/*
 * Lists the desktops of one customer domain for an SP admin; the domain is supplied through
 * Prepare. Prepare stores the domain and turns filters off for Azure-origin domains. The overrides
 * treat the user as admin but not technical admin, switch off the additional filter, and hide apps
 * for Azure domains. GetData restricts the paginator to the domain and loads all its desktops in
 * two calls, the first only to read the total. The empty page depends on the domain's origin,
 * machine count and user count.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.Machines.Services;
using Application.Rdp;
using Application.Services;
using Application.Shortcut;
using Common.Enums;
using Domain.CustomerDomain;
using Domain.Machine;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.ViewModels.Parameters;
using PaginationResult = Application.Dto.PaginationResult<Domain.Machine.Machine>;

namespace Presentation.Core.ViewModels.PostLogin.SpUser
{
    public class SpDomainMachinesViewModel : BaseMachinesViewModel<CustomerDomain>
    {
        /// <summary>
        /// Set in Prepare and read by IsAppsHidden, IsAzureUser, GetData, GetEmptyPageType and the
        /// apps command, so Prepare must run before any of them.
        /// </summary>
        private CustomerDomain _domain;
        private readonly IMachinesService _machinesService;

        public string DomainName { get; set; }

        public IMvxAsyncCommand ShowDomainsCommand { get; }
        public MvxAsyncCommand OpenApplicationsCommand { get; }

        /// <summary>
        /// Uses the same test as IsAzureUser, so apps are hidden exactly for Azure-origin domains.
        /// </summary>
        public bool IsAppsHidden => _domain.DomainOrigin == DomainOrigin.Azure;

        public override bool IsAzureUser => _domain.DomainOrigin == DomainOrigin.Azure;

        protected override bool IsTechAdmin => false;

        public override bool IsAdmin => true;

        public override bool AdditionalFilter => false;

        public SpDomainMachinesViewModel(IViewModelContext viewModelContext,
                                       IMvxMessenger messenger,
                                       IRdpConnectionService connectionService,
                                       IMachinesService machinesService,
                                       IPlatformService platformService,
                                       IShortcutService shortcutService)
            : base(viewModelContext, messenger, connectionService, platformService, machinesService, shortcutService)
        {
            _machinesService = machinesService;

            ShowDomainsCommand = new MvxAsyncCommand(OnShowDomains);
            OpenApplicationsCommand = new MvxAsyncCommand(OnShowDomainsApps);
        }

        private Task OnShowDomains()
        {
            // Publishes false before opening the domain list, the same flag value the domain apps
            // view sends for this move.
            Messenger.Publish(new PosLoginShelTabsVisibilityMessage(this, false));
            return NavigationService.Navigate<SpDomainsViewModel>();
        }

        private Task OnShowDomainsApps()
        {
            // Publishes true because the apps view is another per-domain page, and the same domain
            // goes along as its parameter.
            Messenger.Publish(new PosLoginShelTabsVisibilityMessage(this, true));
            return NavigationService.Navigate<SpDomainAppsViewModel, CustomerDomain>(_domain);
        }

        public override void Prepare(CustomerDomain parameter)
        {
            base.Prepare(parameter);

            _domain = parameter;

            DomainName = _domain.DomainName;
            // Azure domains get no filters; every other origin has them.
            HasFilters = _domain.DomainOrigin != DomainOrigin.Azure;
        }

        protected override Task GetData(PaginatorParams paginator)
        {
            ReloadCancellationTokenSource();

            return TryInvokeAsync(async () =>
            {
                EnablePaginator(false);

                // Set before the first call, so both requests are limited to this domain's id.
                paginator.DomainId = _domain.Id.ToString();

                // For example, a domain with 20 desktops returns TotalCount 20 here, so the second
                // call asks for one page of 20.
                paginator.PageSize = 1;

                var pagination = await _machinesService.LoadCustomerDesktops(paginator.ToString(), CancellationTokenSource.Token);

                paginator.PageSize = pagination.Pagination.TotalCount;

                var machineData = await _machinesService.LoadCustomerDesktops(paginator.ToString(), CancellationTokenSource.Token);

                {
                    DataSource = new List<Machine>(machineData.Result);
                    TotalCount = machineData.Pagination.TotalCount;

                    InitPaginator(machineData.Pagination);

                    Messenger.Publish(new UpdateDataMessage(this));

                    EnablePaginator(true);
                }
            }, new InvokeAsyncParameter {UseBusyState = true});
        }

        protected override EmptyPageType GetEmptyPageType()
        {
            // An Azure domain without machines gets its own page before the user count is checked.
            if (_domain.DomainOrigin == DomainOrigin.Azure && AllMachinesCount == 0)
            {
                return EmptyPageType.NoMyDomainsSpAdminUser;
            }

            // For example, a non-Azure domain with 0 machines and UsersCount 0 gives
            // NoDomainDesktopsAndUsers; with UsersCount 4 it gives NoDomainDesktops.
            if (AllMachinesCount == 0)
            {
                return _domain.UsersCount == 0 ? EmptyPageType.NoDomainDesktopsAndUsers : EmptyPageType.NoDomainDesktops;
            }

            // Any machine present means no empty page, whatever the domain's origin.
            return EmptyPageType.None;
        }
    }
}
