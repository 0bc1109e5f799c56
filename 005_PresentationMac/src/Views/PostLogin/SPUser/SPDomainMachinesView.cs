/*
 * Shows the machines of a single domain, with a back link to the domain list, a domain name
 * heading, and an apps/computers tab strip. The abstract members of BaseMachinesDataViewController
 * map the storyboard outlets into the base class's container, total label, search and filter
 * fields. InitializeUi only styles the controls, while InitializeBindings connects them to
 * SpDomainMachinesViewModel. OnDataSourceChanged fills in the empty-result text when a filter
 * matches nothing.
 */
using System;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Core.ViewModels.PostLogin.SpUser;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.TableViews;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using AppKit;
using Foundation;

namespace Presentation.Mac.Views.PostLogin.SPUser
{
    [MvxFromStoryboard("PostLogin")]
    [Region("MAIN_REGION")]
    [Register("SPDomainMachinesView")]
    public class SPDomainMachinesView : BaseMachinesDataViewController<SpDomainMachinesViewModel>
    {
        #region-Constructor --> For initializing Designer properties on view

        public SPDomainMachinesView(IntPtr handle) : base(handle)
        { }

        #endregion

        #region-Properties - Public

        /// <summary>
        /// Each of these overrides hands a storyboard outlet to the base class, so the base class's
        /// shared table, search and filter logic drives the controls of this screen.
        /// </summary>
        protected override NSView ViewContainer => DataContainerView;

        protected override NSTextField TotalLabel => ViewByLabel;

        protected override FenleLioTextField SearchField => SearchCoumuterTextField;

        protected override DataViewType DataViewType => DataViewType.Machines;

        protected override FenleLioTextField FilterField => ComputerFilterTextField;
        protected override NSLayoutConstraint FilterFieldWidthConstraint => ComputerFilterWidthConstraint;

        protected override FenleLioButton AppsButton => AppsTabButton;

        /// <summary>
        /// This screen has no general-apps button, so the base class receives null here.
        /// </summary>
        protected override FenleLioButton GeneralAppsButton => null;

        #endregion

        #region-UI Methods

        /// <summary>
        /// Runs after base.InitializeUi, so these settings are applied on top of whatever styling
        /// the base class sets.
        /// </summary>
        protected override void InitializeUi()
        {
            base.InitializeUi();
            
            // Removes any right-side image from the apps tab button.
            AppsButton.RightImage = null;

            DesignHelper.SetLinkButtonStyle(ComputersButton);
            ComputersButton.ForegroundColor = DesignHelper.Colors.Primary;

            // The domain heading uses a 24-point medium font.
            DomainNameLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 24);
            DomainNameLabel.TextColor = DesignHelper.Colors.DarkText;

            DesignHelper.SetLinkButtonStyle(BackButton);
            // Indents the back button by 10 points to leave room for the left-arrow image set
            // below.
            BackButton.LeftPadding = 10;
            BackButton.Image = DesignHelper.Images.LeftArrow;
            
            // An AppKit view only has a Layer once WantsLayer is true; without this line the Layer
            // on the next line would not be available to colour.
            IndicatorView.WantsLayer = true;
            IndicatorView.Layer.BackgroundColor = DesignHelper.Colors.Primary.CGColor;
        }

        #endregion

        #region-Binding

        /// <summary>
        /// Calls the base bindings first, then adds the ones specific to this screen.
        /// </summary>
        protected override void InitializeBindings(MvxFluentBindingDescriptionSet<IMvxMacView<SpDomainMachinesViewModel>, SpDomainMachinesViewModel> set)
        {
            base.InitializeBindings(set);

            set.Bind(BackButton).For(v => v.Command).To(vm => vm.ShowDomainsCommand);

            set.Bind(DomainNameLabel).For(view => view.StringValue).To(vm => vm.DomainName).WithConversion<DomainNameBreakModeConverter>();
            // The apps button, the computers button and the indicator view all bind to the same
            // IsAppsHidden flag, so the whole tab strip is shown or hidden together.
            set.Bind(AppsButton).For(v => v.Hidden).To(vm => vm.IsAppsHidden);
            set.Bind(ComputersButton).For(v => v.Hidden).To(vm => vm.IsAppsHidden);

            set.Bind(IndicatorView).For(v => v.Hidden).To(vm => vm.IsAppsHidden);
        }

        #endregion
        /// <summary>
        /// Uses the `as` cast because TableViewController is typed more generally than
        /// MachinesView.
        /// </summary>
        protected override void OnDataSourceChanged()
        {              
            var machineView = TableViewController as MachinesView;
            // Only the filtered-empty case sets new texts; when the flag is false, the titles
            // already on the table view are left as they are.
            if (ViewModel.IsNoResultFoundWithFilterOption)
            {
                // The title is 18-point bold and the subtitle below is 18-point regular, both in
                // dark text.
                machineView.NoResultFoundTitle = new AttributedStringHelper().Add("No results found", DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 18)).Build();
                machineView.NoResultFoundSubTitle = new AttributedStringHelper().Add("Change filter options", DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 18)).Build();
            }
        }

        #region-Outlets

        [Outlet]
        private FenleLioButton AppsTabButton { get; set; }

        [Outlet]
        private FenleLioButton BackButton { get; set; }

        [Outlet]
        private FenleLioTextField ComputerFilterTextField { get; set; }

        [Outlet]
        private NSLayoutConstraint ComputerFilterWidthConstraint { get; set; }

        [Outlet]
        private FenleLioButton ComputersButton { get; set; }

        [Outlet]
        private NSView DataContainerView { get; set; }

        [Outlet]
        private NSTextField DomainNameLabel { get; set; }

        [Outlet]
        private NSView IndicatorView { get; set; }

        [Outlet]
        private FenleLioTextField SearchCoumuterTextField { get; set; }

        [Outlet]
        private NSTextField ViewByLabel { get; set; }

        /// <summary>
        /// Disposes each of the ten outlets and sets it to null, skipping any that are already
        /// null, so calling it more than once is harmless.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (BackButton != null)
            {
                BackButton.Dispose();
                BackButton = null;
            }

            if (ComputerFilterTextField != null)
            {
                ComputerFilterTextField.Dispose();
                ComputerFilterTextField = null;
            }

            if (ComputersButton != null)
            {
                ComputersButton.Dispose();
                ComputersButton = null;
            }

            if (DataContainerView != null)
            {
                DataContainerView.Dispose();
                DataContainerView = null;
            }

            if (DomainNameLabel != null)
            {
                DomainNameLabel.Dispose();
                DomainNameLabel = null;
            }

            if (IndicatorView != null)
            {
                IndicatorView.Dispose();
                IndicatorView = null;
            }

            if (SearchCoumuterTextField != null)
            {
                SearchCoumuterTextField.Dispose();
                SearchCoumuterTextField = null;
            }

            if (ViewByLabel != null)
            {
                ViewByLabel.Dispose();
                ViewByLabel = null;
            }

            if (AppsTabButton != null)
            {
                AppsTabButton.Dispose();
                AppsTabButton = null;
            }

            if (ComputerFilterWidthConstraint != null)
            {
                ComputerFilterWidthConstraint.Dispose();
                ComputerFilterWidthConstraint = null;
            }
        }

        #endregion
    }
}
