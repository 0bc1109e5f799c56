/*
 * Settings sheet from the Settings storyboard for choosing target domains, reusing the styling and
 * bindings of BaseApplySettingsView. When the view model says the domain field should not be
 * enabled, the combo box becomes a plain field showing the first domain option.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Settings.ApplySettings;
using Presentation.Mac.Controls;
using TextFieldType = Presentation.Mac.CustomControls.FenleLioTextFieldType;

namespace Presentation.Mac.Views.Settings.ApplySettings
{
    [MvxFromStoryboard("Settings")]
    [MvxSheetPresentation]
    [Register(nameof(ApplySettingsForTechAdminView))]
    public partial class ApplySettingsForTechAdminView : BaseApplySettingsView<ApplySettingsForTechAdminViewModel>
    {
        protected override FenleLioButton MyConfirmButton => ConfirmButton;

        protected override FenleLioButton MyCancelButton => CancelButton;

        protected override FenleLioTextField MySelectDomainTextField => SelectDomainTextField;

        public ApplySettingsForTechAdminView (IntPtr handle)
            : base(handle)
        {
        }

        protected override void InitializeUi()
        {
            base.InitializeUi();

            // The InitializeBindings override below replaces the base bindings without calling
            // them, so they are applied here; without this call the buttons, domain options and
            // selection would stay unbound.
            base.InitializeBindings();

            if (!ViewModel.ShouldEnableField)
            {
                MySelectDomainTextField.Type = TextFieldType.Simple;
                // FirstOrDefault yields null when DomainsOptions is empty, leaving the field with
                // no text.
                MySelectDomainTextField.Text = ViewModel.DomainsOptions.FirstOrDefault();
            }
        }

        protected override void InitializeBindings()
        {
            var set = CreateBindingSet();
            set.Bind(MySelectDomainTextField).For(view=>view.Enabled).To(vm => vm.ShouldEnableField);
            set.Apply();
        }

        [Action("CancelAction:")]
        partial void CancelAction(NSButton sender)
        {
            CancelCommand?.Execute();
        }
    }
}
