/*
 * Builds the machines list page on top of the paginated page base. It picks which filter a user
 * sees from the application role and domain origin, and turns the selected filter index into the
 * Kind or Assigned value that the base class puts into its query parameters. Tech admins get the
 * Assigned filter, SP and Corp admins get the Kind filter, and an additional Kind filter is driven
 * by its own index. Initialize sets the options and indexes before the base initialization runs,
 * so the first load after the view appears already carries the chosen filter. After each data
 * change it flags the case where an active filter, not a search, left the list empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application;
using Application.Context;
using Application.Machines.Services;
using Application.Rdp;
using Application.Services;
using Application.Shortcut;
using Common.Enums;
using Domain;
using Domain.Machine;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Helpers.Extensions;
using Presentation.Core.Mvvm;
using Presentation.Core.ViewModels.PostLogin.CustomerUser;


namespace Presentation.Core.ViewModels.PostLogin
{
    public abstract class BaseMachinesViewModel : BasePageWithPaginator<Machine>, IRegion
    {
        private int _selectedIndex;
        private int _additionalFilterSelectedIndex;

        /// <summary>
        /// True for the TechAdmin and SpTechUser roles.
        /// </summary>
        protected virtual bool IsTechAdmin =>
            ApplicationContext.Instance.ApplicationRole == ApplicationRoles.TechAdmin ||
            ApplicationContext.Instance.ApplicationRole == ApplicationRoles.SpTechUser;
        public virtual bool IsAzureUser => ApplicationContext.Instance.UserInfo.DomainOrigin == DomainOrigin.AzureAD;
        public virtual bool IsAdmin =>
           ApplicationContext.Instance.ApplicationRole == ApplicationRoles.SpAdmin ||
           ApplicationContext.Instance.ApplicationRole == ApplicationRoles.CorpAdmin;

        /// <summary>
        /// The &amp;&amp; binds tighter than ||, so this reads as (any tech, customer, SP or Corp
        /// admin role and not an Azure user) or (a hybrid AD_AAD user who is a tech admin); for
        /// example, a CustomerAdmin from AzureAD gets false.
        /// </summary>
        public virtual bool AdditionalFilter => (IsTechAdmin ||
                ApplicationContext.Instance.ApplicationRole == ApplicationRoles.CustomerAdmin ||
                ApplicationContext.Instance.ApplicationRole == ApplicationRoles.SpAdmin ||
                ApplicationContext.Instance.ApplicationRole == ApplicationRoles.CorpAdmin)
                && !IsAzureUser ||
                (ApplicationContext.Instance.UserInfo.DomainOrigin == DomainOrigin.AD_AAD && IsTechAdmin);

        protected IMachinesService MachinesService { get; }
        public MvxAsyncCommand OpenApplicationsCommand { get; }
        public bool IsNoResultFoundWithFilterOption { get; set; }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value, OnSelectedIndex);
        }

        public int AdditionalFilterSelectedIndex
        {
            get => _additionalFilterSelectedIndex;
            set => SetProperty(ref _additionalFilterSelectedIndex, value, OnAdditionalFilterSelectedIndex);
        }
        public List<string> FilterOptions { get; set; }


        protected override DataViewType DataViewType => DataViewType.Machines;
        protected bool HasFilters { get; set; }

        protected BaseMachinesViewModel(
            IViewModelContext viewModelContext,
            IMvxMessenger messenger,
            IRdpConnectionService connectionService,
            IPlatformService platformService,
            IMachinesService machinesService,
            IShortcutService shortcutService)
            : base(viewModelContext, messenger, connectionService, platformService, shortcutService)
        {
            MachinesService = machinesService;

            // -1 means nothing is selected yet, so setting 0 in Initialize counts as a change and
            // SetProperty runs OnSelectedIndex.
            _selectedIndex = -1;
            _additionalFilterSelectedIndex = 0;

            // A change here goes through the Kind setter into the paginator parameters; the view
            // has not appeared yet, so no load starts.
            Kind = Kind.All;

            // Initialize sets up the role filters only while this is true.
            HasFilters = true;



            OpenApplicationsCommand = new MvxAsyncCommand(OpenApplications);
        }

        protected virtual async Task OpenApplications()
        {
            await NavigationService.Navigate<CustomerAppsViewModel>();
        }


        /// <summary>
        /// The index is cast straight to Kind, so the option order must match the numeric values of
        /// Kind.
        /// </summary>
        private void OnAdditionalFilterSelectedIndex()
        {
            Kind = (Kind)AdditionalFilterSelectedIndex;
        }

        /// <summary>
        /// Under the base role checks the tech-admin and admin role sets don't overlap, so only one
        /// cast applies; FilterOptions is then raised so the view rebinds its option list.
        /// </summary>
        private void OnSelectedIndex()
        {
            if (IsTechAdmin)
            {
                Assigned = (Assigned)SelectedIndex;
            }

            if (IsAdmin && !IsAzureUser)
            {
                Kind =(Kind)SelectedIndex;
            }

            RaisePropertyChanged(() => FilterOptions);
        }


        /// <summary>
        /// The explicit On*ChangedAsync calls push the value into the paginator even when the
        /// setter saw no change; for example, Assigned already equal to its cast from 0 never fires
        /// its callback.
        /// </summary>
        public override Task Initialize()
        {
            if (HasFilters && !IsAzureUser ||
                HasFilters && ApplicationContext.Instance.UserInfo.DomainOrigin == DomainOrigin.AD_AAD ||
                HasFilters && IsAzureUser && IsTechAdmin)
            {
                if (IsTechAdmin)
                {
                    FilterOptions = EnumExtensions.GetDescriptions<Assigned>();

                    SelectedIndex = 0;
                    OnAssignedChangedAsync();
                }

                if (IsAdmin)
                {
                    FilterOptions = EnumExtensions.GetDescriptions<Kind>();

                    SelectedIndex = 0;
                    OnKindChangedAsync();
                }
            }

            // Applies the additional filter index, initially 0, to Kind and copies it into the
            // paginator.
            if (AdditionalFilter)
            {
                OnAdditionalFilterSelectedIndex();
                OnKindChangedAsync();
            }

            return base.Initialize();
        }

        /// <summary>
        /// Counts come from the last InitPaginator call; if the server reported any machines or any
        /// assigned ones, an empty page comes from filtering, so no empty-state page is shown.
        /// </summary>
        protected override EmptyPageType GetEmptyPageType()
        {
            if (AllMachinesCount > 0 || AssignedMachinesCount > 0)
                return EmptyPageType.None;

            return base.GetEmptyPageType();
        }

        protected override void OnDataSourceChanged()
        {
            base.OnDataSourceChanged();

            // For example, no rows with Kind not All and a blank search gives true; the same with
            // search text "web" gives false.
            IsNoResultFoundWithFilterOption = !DataSource.Any() && (Kind != Kind.All || Assigned != Assigned.All)
                && string.IsNullOrWhiteSpace(Search);
        }
    }

    /// <summary>
    /// Adds the MvvmCross parameter contract; Prepare does nothing unless a subclass overrides it.
    /// </summary>
    public abstract class BaseMachinesViewModel<TParameter> : BaseMachinesViewModel, IMvxViewModel<TParameter>
        where TParameter : class
    {
        protected BaseMachinesViewModel(
            IViewModelContext viewModelContext,
            IMvxMessenger messenger,
            IRdpConnectionService connectionService,
            IPlatformService platformService,
            IMachinesService machinesService,
            IShortcutService shortcutService)
            : base(viewModelContext, messenger, connectionService, platformService, machinesService, shortcutService)
        {
        }

        public virtual void Prepare(TParameter parameter) { }
    }
}
