/*
 * Shows the SP user's own desktops through the machines base view model. It loads all of them on
 * one page after a one-item request reads the total. Filters are available only when the
 * application role is neither Empty nor ReadOnly, which is decided once in the constructor.
 * Opening applications goes to the SP apps view, and each load flags an empty pooled listing for
 * an SP user.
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

namespace Presentation.Core.ViewModels.PostLogin.SpUser
{
    public class SpMachinesViewModel : BaseMachinesViewModel
    {
        public bool IsNoComputersAssigned { get; set; }

        public SpMachinesViewModel(IViewModelContext viewModelContext,
                                   IMvxMessenger messenger,
                                   IMachinesService machinesService,
                                   IRdpConnectionService connectionService,
                                   IPlatformService platformService,
                                   IShortcutService shortcutService) : base(viewModelContext, messenger, connectionService, platformService, machinesService, shortcutService)
        {
            // Read from the application context only at construction, so a later role change does
            // not update HasFilters here.
            HasFilters = ApplicationContext.Instance.ApplicationRole != Application.ApplicationRoles.Empty
                         && ApplicationContext.Instance.ApplicationRole != Application.ApplicationRoles.ReadOnly;
        }

        protected override async Task OpenApplications()
        {
            // Overrides the base behaviour to open the SP apps view without a parameter.
            await NavigationService.Navigate<SpAppsViewModel>();
        }

        protected override Task GetData(PaginatorParams paginator)
        {
            ReloadCancellationTokenSource();

            return TryInvokeAsync(async () =>
            {
                EnablePaginator(false);

                // One item is enough to read Pagination.TotalCount. For example, a total of 6
                // makes the next call request a single page of 6.
                paginator.PageSize = 1;

                PaginationResult pagination = await MachinesService.LoadMyDesktops(ApplicationContext.Instance.UserRole, paginator.ToString(), CancellationTokenSource.Token);

                paginator.PageSize = pagination.Pagination.TotalCount;

                PaginationResult machineData = await MachinesService.LoadMyDesktops(ApplicationContext.Instance.UserRole, paginator.ToString(), CancellationTokenSource.Token);

                // True only for an empty result with Kind Pooled while the user role is SpUser; in
                // any other case this load sets it to false.
                IsNoComputersAssigned = !machineData.Result.Any() && paginator.Kind == Kind.Pooled && ApplicationContext.Instance.UserRole == Common.Enums.Roles.SpUser;
                {
                    DataSource = new List<Machine>(machineData.Result);
                    TotalCount = machineData.Pagination.TotalCount;

                    InitPaginator(machineData.Pagination);

                    Messenger.Publish(new UpdateDataMessage(this));
                    EnablePaginator(true);
                }
            }, new InvokeAsyncParameter {UseBusyState = true});
        }
    }
}
