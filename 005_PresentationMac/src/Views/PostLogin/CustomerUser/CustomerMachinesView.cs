/*
 * Sets up the customer's computers list by mapping its outlets onto the machines data-view base:
 * the container, labels, search and filter fields, the filter width constraint and two apps
 * buttons. Bindings decide which apps button is visible. After each data source change, the
 * empty-state message is replaced when the customer has no computers assigned and no search is
 * typed.
 */
using System;
using AppKit;
using Domain.Machine;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin.CustomerUser;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.TableViews;

namespace Presentation.Mac.Views.PostLogin.CustomerUser
{
    [MvxFromStoryboard("PostLogin")]
    [Region("MAIN_REGION")]
    [Register("CustomerMachinesView")]
    public partial class CustomerMachinesView : BaseMachinesDataViewController<CustomerMachinesViewModel>
    {
        public CustomerMachinesView(IntPtr handle) : base(handle) { }

        protected override NSView ViewContainer => MachinesViewContainer;

        protected override NSTextField TotalLabel => AllComputersLabel;

        protected override DataViewType DataViewType => DataViewType.Machines;

        protected override FenleLioTextField SearchField => SearchTextField;

        protected override FenleLioTextField FilterField => FilterTextField;

        protected override NSLayoutConstraint FilterFieldWidthConstraint => FilterTextFieldWidthConstraint;

        protected override FenleLioButton AppsButton => MyAppsButton;

        protected override FenleLioButton GeneralAppsButton => GeneralMyAppsButton;

        protected override void InitializeBindings(MvxFluentBindingDescriptionSet<IMvxMacView<CustomerMachinesViewModel>, CustomerMachinesViewModel> set)
        {
            base.InitializeBindings(set);

            // For these users both apps buttons are hidden, and the return skips the Hidden
            // bindings below, so nothing here makes them visible again.
            if (ViewModel.IsAzureUser)
            {
                AppsButton.Hidden = true;
                GeneralAppsButton.Hidden = true;
                return;
            }

            // With the inverse converter, AppsButton is hidden while IsEmptyApplied is false.
            // GeneralAppsButton below is hidden while it is true, so exactly one of the two shows
            // at a time.
            set.Bind(AppsButton)
                .For(v => v.Hidden)
                .To(vm => vm.IsEmptyApplied)
                .WithConversion<InverseBooleanConverter>();

            set.Bind(GeneralAppsButton)
                .For(v => v.Hidden)
                .To(vm => vm.IsEmptyApplied);
        }

        protected override void OnDataSourceChanged()
        {
            // The base handling runs first, and the empty-state texts are set after it.
            base.OnDataSourceChanged();

            // A blank search means the empty list comes from having no computers, not from a
            // search with no matches, so only then does the message tell the user to add
            // computers.
            if (ViewModel.IsNoComputersAssigned && string.IsNullOrWhiteSpace(ViewModel.Search))
            {
                // Expects the table controller to be a MachinesView, because its empty-state title
                // and subtitle are set next.
                var view = TableViewController as MachinesView;

                view.NoResultFoundTitle = new AttributedStringHelper().Add("No computers reporting in", DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 18)).Build();

                // The subtitle joins regular text with a bold link segment.
                view.NoResultFoundSubTitle = new AttributedStringHelper().Add("Change view or ", DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 18))
                    .AddLink("add computers", "https://www.vendor.example/docs/assignusertodesktop", DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 18)).Build();
            }
        }
    }
}
