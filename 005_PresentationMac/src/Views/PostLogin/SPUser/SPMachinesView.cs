/*
 * Storyboard-loaded machines page for the SP user, built on BaseMachinesDataViewController, which
 * receives its outlets through the property overrides. When the data source changes and no
 * computers are assigned with the search box blank, the page sets an empty-state title and a
 * subtitle with a link on the machines table. InitializeBindings hides both apps buttons for Azure
 * users. Otherwise it binds the two buttons' visibility to IsEmptyApplied so that they are never
 * shown together.
 */
using System;
using AppKit;
using Foundation;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin.SpUser;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.TableViews;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.Binding.BindingContext;
using System.Linq.Expressions;
using static Presentation.Mac.Helpers.DesignHelper;

namespace Presentation.Mac.Views.PostLogin.SPUser
{
    /// <summary>
    /// The attributes load the controller from the PostLogin storyboard, place it in the
    /// MAIN_REGION region and register it under its own name.
    /// </summary>
    [MvxFromStoryboard("PostLogin")]
    [Region("MAIN_REGION")]
    [Register("SPMachinesView")]
    public class SPMachinesView : BaseMachinesDataViewController<SpMachinesViewModel>
    {
        #region Constructors

        public SPMachinesView(IntPtr handle) : base(handle) { }

        #endregion Constructors

        #region Properties

        protected override NSView ViewContainer => ContentContainerView;

        protected override NSTextField TotalLabel => AllComputersLabel;
        protected override FenleLioTextField SearchField => SearchTextField;

        protected override DataViewType DataViewType => DataViewType.Machines;
        /// <summary>
        /// The filter field and its width constraint are handed to the base controller.
        /// </summary>
        protected override FenleLioTextField FilterField => FilterTextField;

        protected override NSLayoutConstraint FilterFieldWidthConstraint => FilterTextFieldWidthConstraint;

        /// <summary>
        /// The two buttons are shown in turn, depending on IsEmptyApplied, through the bindings in
        /// InitializeBindings.
        /// </summary>
        protected override FenleLioButton AppsButton => MyAppsButton;
        protected override FenleLioButton GeneralAppsButton => GeneralMyAppsButton;

        #endregion Properties

        #region Methods

        protected override void OnDataSourceChanged()
        {
            // The base handling runs first, so the text set below is applied after it.
            base.OnDataSourceChanged();
            // Applies only when no computers are assigned and the search text is null, empty or
            // whitespace; an active search keeps the default no-result text.
            if (ViewModel.IsNoComputersAssigned && string.IsNullOrWhiteSpace(ViewModel.Search))
            {
                // Assumes the base's table controller is a MachinesView; the cast yields null for
                // any other type, and setting the properties on it would then throw.
                var tableView = TableViewController as MachinesView;
                tableView.NoResultFoundTitle = new AttributedStringHelper()
                               .Add("No computers reporting in", Colors.DarkText, Font.CTIBMPlexSans(FontType.Bold, 18))
                               .Build();
                // The subtitle joins plain text with a bold link reading "add computers".
                tableView.NoResultFoundSubTitle = new AttributedStringHelper()
                                  .Add("Change view or ", Colors.DarkText, Font.CTIBMPlexSans(FontType.Regular, 18))
                                  .AddLink("add computers", "https://docs.vendor.example/assignusertodesktop", Colors.DarkText, Font.CTIBMPlexSans(FontType.Bold, 18))
                                  .Build();
            }
        }

        protected override void InitializeBindings(MvxFluentBindingDescriptionSet<IMvxMacView<SpMachinesViewModel>, SpMachinesViewModel> set)
        {
            // The base bindings are set up first, before this page's own handling.
            base.InitializeBindings(set);

            // For Azure users both buttons are hidden and no visibility bindings are added, so
            // IsEmptyApplied has no effect on them.
            if (ViewModel.IsAzureUser)
            {
                AppsButton.Hidden = true;
                GeneralAppsButton.Hidden = true;
                return;
            }

            // The converter inverts IsEmptyApplied: when it is true, Hidden becomes false and this
            // button is shown.
            set.Bind(AppsButton).For(v => v.Hidden).To(vm => vm.IsEmptyApplied).WithConversion(new InverseBooleanConverter());

            // Bound without conversion, so when IsEmptyApplied is true this button is hidden while
            // AppsButton shows, and when it is false the reverse holds.
            set.Bind(GeneralAppsButton).For(v => v.Hidden).To(vm => vm.IsEmptyApplied);
        }

        #endregion Methods

        #region Outlets

        [Outlet]
        private NSTextField AllComputersLabel { get; set; }

        [Outlet]
        private NSView ContentContainerView { get; set; }

        [Outlet]
        private FenleLioTextField FilterTextField { get; set; }

        [Outlet]
        private NSLayoutConstraint FilterTextFieldWidthConstraint { get; set; }

        [Outlet]
        private FenleLioButton GeneralMyAppsButton { get; set; }

        [Outlet]
        private FenleLioButton MyAppsButton { get; set; }

        [Outlet]
        private FenleLioTextField SearchTextField { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks make repeated calls do
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (AllComputersLabel != null)
            {
                AllComputersLabel.Dispose();
                AllComputersLabel = null;
            }

            if (ContentContainerView != null)
            {
                ContentContainerView.Dispose();
                ContentContainerView = null;
            }

            if (FilterTextField != null)
            {
                FilterTextField.Dispose();
                FilterTextField = null;
            }

            if (FilterTextFieldWidthConstraint != null)
            {
                FilterTextFieldWidthConstraint.Dispose();
                FilterTextFieldWidthConstraint = null;
            }

            if (GeneralMyAppsButton != null)
            {
                GeneralMyAppsButton.Dispose();
                GeneralMyAppsButton = null;
            }

            if (MyAppsButton != null)
            {
                MyAppsButton.Dispose();
                MyAppsButton = null;
            }

            if (SearchTextField != null)
            {
                SearchTextField.Dispose();
                SearchTextField = null;
            }
        }

        #endregion Outlets
    }
}
