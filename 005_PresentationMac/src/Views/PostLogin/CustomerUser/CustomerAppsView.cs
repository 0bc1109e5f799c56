/*
 * Sets up the customer's apps list screen, which loads from the storyboard. It hands its outlets
 * to the generic data-view base, which drives the container, total label and search field. It also
 * adds a styled back button bound to the view model's back command.
 */
using System;
using AppKit;
using Domain.PublishedApp;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin.CustomerUser;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.Cells;

namespace Presentation.Mac.Views.PostLogin.CustomerUser
{
    [MvxFromStoryboard("PostLogin")]
    [Region("MAIN_REGION")]
    [Register("CustomerAppsView")]
    public partial class CustomerAppsView : BaseDataViewController<CustomerAppsViewModel, CustomerPublishedApp>
    {
        public CustomerAppsView(IntPtr handle) : base(handle) { }

        /// <summary>
        /// The base controller hosts the list content inside this outlet.
        /// </summary>
        protected override NSView ViewContainer => AppsViewContainer;

        protected override NSTextField TotalLabel => MyAppsLabel;

        protected override DataViewType DataViewType => DataViewType.Apps;

        protected override FenleLioTextField SearchField => SearchTextField;

        protected override void InitializeUi()
        {
            base.InitializeUi();
            // The base set-up runs first; only the back button needs extra styling here.
            DesignHelper.SetLinkButtonStyle(BackButton);
        }

        protected override void InitializeBindings(MvxFluentBindingDescriptionSet<IMvxMacView<CustomerAppsViewModel>, CustomerAppsViewModel> set)
        {
            base.InitializeBindings(set);

            // Binding the button's Command runs BackCommand on click without a click handler in
            // this class.
            set.Bind(BackButton).For(v => v.Command).To(vm => vm.BackCommand);
        }
    }
}
