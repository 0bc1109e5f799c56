/*
 * Shows the signed-in user's desktops through the machines base view model, loading them in two
 * requests: one item to read the total count, then every item on a single page. After loading, it
 * flags a pooled listing that came back empty for a customer user and publishes an update message.
 * The empty page is skipped when either machine count from the base class is above zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using Application.Machines.Services;
using Application.Rdp;
using Application.Services;
using Application.Shortcut;
using Domain.Machine;
using MvvmCross.Plugin.Messenger;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using PaginationResult = Application.Dto.PaginationResult<Domain.Machine.Machine>;

namespace Presentation.Core.ViewModels.PostLogin.CustomerUser
{
    public class CustomerMachinesViewModel : BaseMachinesViewModel
    {
        /// <summary>
        /// True only when the last load returned no machines, the paginator's Kind was Pooled and
        /// the user role was CustomerUser; it is recomputed on each load.
        /// </summary>
        public bool IsNoComputersAssigned { get; set; }

        public CustomerMachinesViewModel(IViewModelContext viewModelContext,
                                         IMvxMessenger messenger,
                                         IRdpConnectionService connectionService,
                                         IPlatformService platformService,
                                         IMachinesService machinesService,
                                         IShortcutService shortcutService) : base(viewModelContext, messenger, connectionService, platformService, machinesService, shortcutService)
        {
        }

        protected override Task GetData(PaginatorParams paginator)
        {
            ReloadCancellationTokenSource();

            return TryInvokeAsync(async () =>
            {
                EnablePaginator(false);

                // Page size 1 keeps the first call small. Its Pagination.TotalCount, for example
                // 12, becomes the second call's page size, so all 12 come back on one page.
                paginator.PageSize = 1;

                // Both calls pass the user role from the application context together with the
                // paginator's query string.
                PaginationResult pagination = await MachinesService.LoadMyDesktops(ApplicationContext.Instance.UserRole, paginator.ToString(), CancellationTokenSource.Token);

                paginator.PageSize = pagination.Pagination.TotalCount;

                PaginationResult machineData = await MachinesService.LoadMyDesktops(ApplicationContext.Instance.UserRole, paginator.ToString(), CancellationTokenSource.Token);

                IsNoComputersAssigned = !machineData.Result.Any() && paginator.Kind == Kind.Pooled && ApplicationContext.Instance.UserRole == Common.Enums.Roles.CustomerUser;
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
            // For example, AllMachinesCount 0 and AssignedMachinesCount 2 give None; only when
            // both are 0 does the base class choose the page.
            return AllMachinesCount > 0 || AssignedMachinesCount > 0 ? EmptyPageType.None : base.GetEmptyPageType();
        }
    }
}
