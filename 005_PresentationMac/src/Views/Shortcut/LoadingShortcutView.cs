/*
 * Shows a modal loading window from the Modal storyboard. It has no outlets or bindings of its
 * own, so everything it displays comes from the storyboard and the base controller.
 */
using System;
using Foundation;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Shortcut;

namespace Presentation.Mac.Views.Shortcut
{
    [MvxFromStoryboard("Modal")]
    [MvxWindowPresentation("ModalWindow", "Modal")]
    [Register("LoadingShortcutView")]
    public partial class LoadingShortcutView : MvxViewController<LoadingShortcutViewModel>, IShortcutViewController
    {
        public LoadingShortcutView(IntPtr handle) : base(handle)
        {
        }

        public bool ShouldCloseAfterReopenAnyShortcutWindow => false;
    }
}
