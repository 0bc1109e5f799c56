/*
 * A macOS view controller that lists the CustomerPublishedApp items of one domain for
 * SpDomainAppsViewModel, built on the same BaseDataViewController as SPAppsView. It hands its
 * container, total label and search field to the base class and adds domain-level navigation. The
 * Computers button calls ShowDomainMachinesCommand and the back button calls ShowDomainsCommand. A
 * header shows the converted DomainName, and the total label is hidden whenever an empty page is
 * showing.
 */
using System;
using AppKit;
using Domain.PublishedApp;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Binding;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin.SpUser;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Views.PostLogin.Helpers.Base;

namespace Presentation.Mac.Views.PostLogin.SPUser
{
    [MvxFromStoryboard("PostLogin")]
    [Region("MAIN_REGION")]
    [Register("SPDomainAppsView")]
	public class SPDomainAppsView : BaseDataViewController <SpDomainAppsViewModel, CustomerPublishedApp>
	{
		/// <summary>
		/// The runtime uses this handle constructor when it creates the view from the storyboard;
		/// all setup happens in the overrides below.
		/// </summary>
		public SPDomainAppsView (IntPtr handle) : base (handle)
		{
		}

	    protected override AppKit.NSView ViewContainer => DataContainerView;

	    protected override AppKit.NSTextField TotalLabel => DomainsAppsTotalLabel;

	    protected override FenleLioTextField SearchField => SearchAppsTextField;

	    protected override DataViewType DataViewType => DataViewType.Apps;

	    protected override void InitializeUi()
	    {
	        base.InitializeUi();
	      
            // Each link button gets its style before its colour, so if the style sets a colour,
            // the primary colour replaces it.
            DesignHelper.SetLinkButtonStyle(ComputersButton);
            ComputersButton.ForegroundColor = DesignHelper.Colors.Primary;

            DesignHelper.SetLinkButtonStyle(AppsButton);
            AppsButton.ForegroundColor = DesignHelper.Colors.Primary;

	        // The domain header uses medium IBMPlexSans at size 24 in the dark text colour.
	        DomainNameLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 24);
	        DomainNameLabel.TextColor = DesignHelper.Colors.DarkText;

	        DesignHelper.SetLinkButtonStyle(BackButton);
	        // The back button gets 10 points of left padding and a left-arrow image on top of the
	        // link style.
	        BackButton.LeftPadding = 10;
	        BackButton.Image = DesignHelper.Images.LeftArrow;

	        // SearchField is the override property, so this sets SearchAppsTextField to the Simple
	        // type.
	        SearchField.Type = FenleLioTextFieldType.Simple;

	        // In AppKit a view has no Layer until WantsLayer is true, so this line must come
	        // before the background colour is set.
	        IndicatorView.WantsLayer = true;
	        IndicatorView.Layer.BackgroundColor = DesignHelper.Colors.Primary.CGColor;
	    }

        protected override void InitializeBindings(MvxFluentBindingDescriptionSet<IMvxMacView<SpDomainAppsViewModel>, SpDomainAppsViewModel> set)
        {
            base.InitializeBindings(set);

            // AppsButton gets no binding here; only the Computers and back buttons call commands.
            set.Bind(ComputersButton)
                .For(v => v.Command)
                .To(vm => vm.ShowDomainMachinesCommand);

            set.Bind(BackButton)
                .For(v => v.Command)
                .To(vm => vm.ShowDomainsCommand);

            // DomainName goes through DomainNameBreakModeConverter before it reaches the label.
            set.Bind(DomainNameLabel)
                .For(v => v.StringValue)
                .To(vm => vm.DomainName).WithConversion(new DomainNameBreakModeConverter());
        }


	    /// <summary>
	    /// The base handler runs first. The total label then shows only when EmptyPageType is None
	    /// and is hidden for any other value.
	    /// </summary>
	    protected override void OnEmptyPageTypeChanged()
	    {
	        base.OnEmptyPageTypeChanged();

	        TotalLabel.Hidden = EmptyPageType != Presentation.Core.ViewModels.PostLogin.EmptyPageType.None;
	    }

        /// <summary>
        /// The storyboard connects these outlets when it loads the view; before that they are null.
        /// </summary>
        [Outlet]
        private FenleLioButton AppsButton { get; set; }

        [Outlet]
        private FenleLioButton BackButton { get; set; }

        [Outlet]
        private FenleLioButton ComputersButton { get; set; }

        [Outlet]
        private NSView DataContainerView { get; set; }

        [Outlet]
        private NSTextField DomainNameLabel { get; set; }

        [Outlet]
        private NSTextField DomainsAppsTotalLabel { get; set; }

        [Outlet]
        private NSView IndicatorView { get; set; }

        [Outlet]
        private FenleLioTextField SearchAppsTextField { get; set; }

        /// <summary>
        /// Each of the eight outlets is disposed and set to null; the null checks make repeated
        /// calls harmless.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (AppsButton != null)
            {
                AppsButton.Dispose();
                AppsButton = null;
            }

            if (BackButton != null)
            {
                BackButton.Dispose();
                BackButton = null;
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

            if (DomainsAppsTotalLabel != null)
            {
                DomainsAppsTotalLabel.Dispose();
                DomainsAppsTotalLabel = null;
            }

            if (SearchAppsTextField != null)
            {
                SearchAppsTextField.Dispose();
                SearchAppsTextField = null;
            }
        }
    }
}
