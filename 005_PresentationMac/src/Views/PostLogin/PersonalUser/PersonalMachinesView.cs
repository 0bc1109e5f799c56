/*
 * Storyboard-loaded machines page for personal users. Its overrides hand the page's outlets and
 * its Machines data type to BaseDataViewController, which does the work with them. The page itself
 * only hides the total count label when the empty page type is Generic.
 */
using System;
using AppKit;
using Foundation;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Core.ViewModels.PostLogin.PersonalUser;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.TableViews;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.Binding.BindingContext;
using System.Linq.Expressions;
using Domain.Machine;

namespace Presentation.Mac.Views.PostLogin.PersonalUser
{
    /// <summary>
    /// The attributes load the controller from the PostLogin storyboard, place it in the
    /// MAIN_REGION region and register it under its own name.
    /// </summary>
    [MvxFromStoryboard("PostLogin")]
    [Region("MAIN_REGION")]
    [Register("PersonalMachinesView")]
    public class PersonalMachinesView : BaseDataViewController<PersonalMachinesViewModel, Machine>
    {
        #region Constructors

        public PersonalMachinesView(IntPtr handle) : base(handle) { }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// These overrides give the base controller the container, total label and search field
        /// outlets it works with.
        /// </summary>
        protected override NSView ViewContainer => ComputersViewContainer;

        protected override NSTextField TotalLabel => AllComputersLabel;
        protected override FenleLioTextField SearchField => ComputerSearchTextField;
        protected override DataViewType DataViewType => DataViewType.Machines;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs the base handling first; afterwards the total label is hidden only for the Generic
        /// empty page and shown for every other type.
        /// </summary>
        protected override void OnEmptyPageTypeChanged()
        {
            base.OnEmptyPageTypeChanged();
            TotalLabel.Hidden = EmptyPageType == EmptyPageType.Generic;
        }

        #endregion Methods

        #region Outlets

        [Outlet]
        private NSTextField AllComputersLabel { get; set; }

        [Outlet]
        private FenleLioTextField ComputerSearchTextField { get; set; }

        [Outlet]
        private NSView ComputersViewContainer { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks make repeated calls do
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ComputerSearchTextField != null)
            {
                ComputerSearchTextField.Dispose();
                ComputerSearchTextField = null;
            }

            if (ComputersViewContainer != null)
            {
                ComputersViewContainer.Dispose();
                ComputersViewContainer = null;
            }

            if (AllComputersLabel != null)
            {
                AllComputersLabel.Dispose();
                AllComputersLabel = null;
            }
        }

        #endregion Outlets
    }

}
