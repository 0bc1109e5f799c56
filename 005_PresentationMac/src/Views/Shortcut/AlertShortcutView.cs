/*
 * Shows a modal alert from the Modal storyboard whose title and description text fields follow the
 * view model's Title and Description properties. The bindings are made once, when the view loads.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Shortcut;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Views.Shortcut
{
    [MvxFromStoryboard("Modal")]
    [MvxWindowPresentation("ModalWindow", "Modal")]
    [Register("AlertShortcutView")]
    public partial class AlertShortcutView : MvxViewController<AlertShortcutViewModel>, IShortcutViewController
    {
        public AlertShortcutView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Runs after base.ViewDidLoad, when the storyboard outlets are connected, so both text
            // fields exist before they are bound.
            InitializeBindings();
        }

        private void InitializeBindings()
        {
            var set = CreateBindingSet();

            set.Bind(TitleTextField).For(v => v.StringValue).To(vm => vm.Title);
            set.Bind(DescriptionTextField).For(v => v.StringValue).To(vm => vm.Description);

            set.Apply();
        }
        
        /// <summary>
        /// Answers true to IShortcutViewController, as the max-attempts view does, while the
        /// loading and Azure login views answer false.
        /// </summary>
        public bool ShouldCloseAfterReopenAnyShortcutWindow => true;
    }
}
