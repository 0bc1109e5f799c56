/*
 * Shows the list of customer domains, built on BaseDataViewController with CustomerDomain as the
 * row type. The overridden members give the base class this screen's container view, total label
 * and search field from the storyboard. Row selection is passed to the view model through a
 * binding. The total label is hidden when no license package is found.
 */
using System;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Core.ViewModels.PostLogin.SpUser;
using Presentation.Mac.Controls;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Helpers.MvvmCross;
using Domain.CustomerDomain;
using AppKit;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;

namespace Presentation.Mac.Views.PostLogin.SPUser
{
    [MvxFromStoryboard("PostLogin")]
    [Region("MAIN_REGION")]
    [Register("SPDomainsView")]
    public class SPDomainsView : BaseDataViewController<SpDomainsViewModel, CustomerDomain>
    {
        #region-Constructor  --> For initializing Designer properties on view

        public SPDomainsView(IntPtr handle) : base(handle)
        { }

        #endregion

        #region-Properties - Public

        /// <summary>
        /// These overrides give the base class this screen's storyboard controls, so the base
        /// class's list, count and search logic runs against them.
        /// </summary>
        protected override NSView ViewContainer => DomainsViewContainer;

        protected override NSTextField TotalLabel => AllDomainsLabel;

        protected override FenleLioTextField SearchField => DomainSearchTextField;

        protected override DataViewType DataViewType => DataViewType.Domains;

        #endregion

        #region-Binding

        protected override void InitializeBindings(MvxFluentBindingDescriptionSet<IMvxMacView<SpDomainsViewModel>, SpDomainsViewModel> set)
        {
            base.InitializeBindings(set);

            // The binding target is the controller itself, so its SelectionChangedCommand property
            // receives the view model's command, which then runs on selection.
            set.Bind(this).For(v => v.SelectionChangedCommand).To(vm => vm.SelectionChangedCommand);
        }

        #endregion

        /// <summary>
        /// The base handler runs first, then the total label's visibility is set again for every
        /// empty-page type.
        /// </summary>
        protected override void OnEmptyPageTypeChanged()
        {
            base.OnEmptyPageTypeChanged();
            // The label is hidden only for NoLicensPackageFound and shown for any other value,
            // including when the list is not empty.
            TotalLabel.Hidden = EmptyPageType == EmptyPageType.NoLicensPackageFound;
        }

        #region-Outlets

        [Outlet]
        private NSTextField AllDomainsLabel { get; set; }

        [Outlet]
        private FenleLioTextField DomainSearchTextField { get; set; }

        [Outlet]
        private NSView DomainsViewContainer { get; set; }

        /// <summary>
        /// Disposes and nulls each of the three outlets, skipping any that are already null.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (DomainSearchTextField != null)
            {
                DomainSearchTextField.Dispose();
                DomainSearchTextField = null;
            }

            if (AllDomainsLabel != null)
            {
                AllDomainsLabel.Dispose();
                AllDomainsLabel = null;
            }

            if (DomainsViewContainer != null)
            {
                DomainsViewContainer.Dispose();
                DomainsViewContainer = null;
            }
        }

        #endregion
    }
}
