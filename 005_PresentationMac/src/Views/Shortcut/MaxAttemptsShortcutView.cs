/*
 * Shows a modal message after too many attempts. When the view loads it picks one of two fixed
 * descriptions according to the view model's UsePostLoginDescription flag.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Shortcut;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Views.Shortcut
{
    [MvxFromStoryboard("Modal")]
    [MvxWindowPresentation("ModalWindow", "Modal")]
    [Register("MaxAttemptsShortcutView")]
    public partial class MaxAttemptsShortcutView : MvxViewController<MaxAttemptsShortcutViewModel>, IShortcutViewController
    {
        private static readonly string PreLoginDescription = "To update your credentials, please try again later";
        private static readonly string PostLoginDescription = "Please try again later";

        public MaxAttemptsShortcutView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The text is set once rather than bound, so a later change to UsePostLoginDescription
            // does not update it. ViewModel must already be assigned at this point.
            DescriptionTextField.StringValue = ViewModel.UsePostLoginDescription ? PostLoginDescription : PreLoginDescription;
        }

        /// <summary>
        /// Answers true to IShortcutViewController, as the alert view does.
        /// </summary>
        public bool ShouldCloseAfterReopenAnyShortcutWindow => true;
    }
}
