/*
 * A macOS view controller, loaded from the PostLogin storyboard, that lists CustomerPublishedApp
 * items for SpAppsViewModel. It hands its outlets to BaseDataViewController through overridden
 * properties: the data container, the total label, the search field and the Apps data view type.
 * Its own setup and bindings run after the base versions and add only a back button, styled as a
 * link and bound to BackCommand.
 */
using System;
using AppKit;
using Domain.PublishedApp;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Binding;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin.CustomerUser;
using Presentation.Core.ViewModels.PostLogin.SpUser;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Views.PostLogin.Helpers.Base;

namespace Presentation.Mac.Views.PostLogin.SPUser
{
    /// <summary>
    /// Register exposes the class to Objective-C under this name, which the storyboard's custom
    /// class must match for the view to be created from "PostLogin".
    /// </summary>
    [MvxFromStoryboard("PostLogin")]
    [Region("MAIN_REGION")]
    [Register("SPAppsView")]
    public class SPAppsView : BaseDataViewController<SpAppsViewModel, CustomerPublishedApp>
    {
        /// <summary>
        /// The runtime calls this handle constructor when it creates the view from the storyboard,
        /// so the body stays empty and setup happens in InitializeUi and InitializeBindings.
        /// </summary>
        public SPAppsView(IntPtr handle) : base(handle)
        {
        }

        protected override AppKit.NSView ViewContainer => AppsViewContainer;

        protected override NSTextField TotalLabel => MyAppsLabel;

        /// <summary>
        /// SPDomainAppsView uses the same Apps value.
        /// </summary>
        protected override DataViewType DataViewType => DataViewType.Apps;

        protected override FenleLioTextField SearchField => SearchTextField;

        protected override void InitializeUi()
        {
            // The base setup runs first, and the back-button styling is applied after it.
            base.InitializeUi();
            DesignHelper.SetLinkButtonStyle(BackButton);
        }

        protected override void InitializeBindings(MvxFluentBindingDescriptionSet<IMvxMacView<SpAppsViewModel>, SpAppsViewModel> set)
        {
            base.InitializeBindings(set);
            
            // The back button calls the view model's BackCommand.
            set.Bind(BackButton)
                .For(v => v.Command)
                .To(vm => vm.BackCommand);
        }

        /// <summary>
        /// The storyboard connects these outlets when it loads the view; before that they are null.
        /// </summary>
        [Outlet]
        private NSView AppsViewContainer { get; set; }

        [Outlet]
        private FenleLioButton BackButton { get; set; }

        [Outlet]
        private NSTextField MyAppsLabel { get; set; }

        [Outlet]
        private FenleLioTextField SearchTextField { get; set; }

        /// <summary>
        /// Each outlet is disposed and then set to null; the null checks make a second call
        /// harmless.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (BackButton != null)
            {
                BackButton.Dispose();
                BackButton = null;
            }

            if (MyAppsLabel != null)
            {
                MyAppsLabel.Dispose();
                MyAppsLabel = null;
            }

            if (AppsViewContainer != null)
            {
                AppsViewContainer.Dispose();
                AppsViewContainer = null;
            }

            if (SearchTextField != null)
            {
                SearchTextField.Dispose();
                SearchTextField = null;
            }
        }
    }
}
