/*
 * Lists a personal user's desktops on a single page. GetData reloads the cancellation token, reads
 * the total with a one-item request, and sends a second request sized to that total. It then sets
 * the data source, total and paginator and publishes an update message. Unlike the customer and SP
 * machine views, it derives from the plain paginator base and holds the machines service itself.
 */
using System;
using System.Collections.Generic;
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

namespace Presentation.Core.ViewModels.PostLogin.PersonalUser
{
    public class PersonalMachinesViewModel : BasePageWithPaginator<Machine>, IRegion
    {
        private readonly IMachinesService _machinesService;

        protected override DataViewType DataViewType => DataViewType.Machines;

        public PersonalMachinesViewModel(IViewModelContext viewModelContext,
                                         IMvxMessenger messenger,
                                         IRdpConnectionService connectionService,
                                         IPlatformService platformService,
                                         IMachinesService machinesService,
                                         IShortcutService shortcutService) : base(viewModelContext, messenger, connectionService, platformService, shortcutService)
        {
            _machinesService = machinesService;
        }

        protected override Task GetData(PaginatorParams paginator)
        {
            ReloadCancellationTokenSource();

            return TryInvokeAsync(async () =>
            {
                EnablePaginator(false);

                // Set to 1 only to learn the total. For example, TotalCount 5 makes the next
                // request ask for a page of 5 items.
                paginator.PageSize = 1;

                // The role passed comes from the global application context, not from a
                // constructor argument.
                var paginationSource = await _machinesService.LoadMyDesktops(ApplicationContext.Instance.UserRole, paginator.ToString(), CancellationTokenSource.Token);

                paginator.PageSize = paginationSource.Pagination.TotalCount;

                var machineDataSource = await _machinesService.LoadMyDesktops(ApplicationContext.Instance.UserRole, paginator.ToString(), CancellationTokenSource.Token);

                {
                    // The list, total and paginator state are all replaced before listeners are
                    // notified below.
                    DataSource = new List<Machine>(machineDataSource.Result);
                    TotalCount = machineDataSource.Pagination.TotalCount;

                    InitPaginator(machineDataSource.Pagination);

                    Messenger.Publish(new UpdateDataMessage(this));
                    EnablePaginator(true);
                }
            }, new InvokeAsyncParameter {UseBusyState = true});
        }
    }
}
