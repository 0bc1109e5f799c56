/*
 * Settings sheet with a title and two switches, one for applying settings to selected domains and
 * one for applying them to the current user. It also has the shared domain field and the confirm
 * and cancel buttons from BaseApplySettingsView. The domain field is enabled only while the view
 * model's selected-domains flag is true.
 */
using System;
using AppKit;
using Foundation;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Settings.ApplySettings;
using Presentation.Mac.Controls;

namespace Presentation.Mac.Views.Settings.ApplySettings
{
    [MvxFromStoryboard("Settings")]
    [MvxSheetPresentation]
    [Register(nameof(ApplySettingsView))]
    public partial class ApplySettingsView : BaseApplySettingsView<ApplySettingsViewModel>
    {
        private bool _isApplyToSelectedDomains;

        public bool IsApplyToSelectedDomains
        {
            get => _isApplyToSelectedDomains;
            set
            {
                // Set through the one-way binding below, so flipping
                // ApplyToSelectedDomainsSwitchView reaches this setter by way of the view model
                // and toggles the domain field.
                _isApplyToSelectedDomains = value;
                MySelectDomainTextField.Enabled = _isApplyToSelectedDomains;
            }
        }

        protected override FenleLioButton MyConfirmButton => ConfirmButton;

        protected override FenleLioButton MyCancelButton => CancelButton;
        protected override FenleLioTextField MySelectDomainTextField => SelectDomainTextField;

        public ApplySettingsView (IntPtr handle)
            : base(handle)
        {
        }

        protected override void InitializeBindings()
        {
            // Base bindings come first: the buttons, domain options, selected indexes,
            // default-domain interaction and cancel command.
            base.InitializeBindings();

            var set = CreateBindingSet();
            set.Bind(TitleLabel).For(view => view.StringValue).To(vm => vm.Title);
            // TwoWay, so switch taps update the view model and view model changes move the
            // switches.
            set.Bind(ApplyToSelectedDomainsSwitchView).For(view => view.IsChecked)
               .To(vm => vm.IsApplyToSelectedDomains).TwoWay();
            set.Bind(ApplyToMyselfSwitchView).For(view => view.IsChecked)
               .To(vm => vm.IsApplyToMyself).TwoWay();
            set.Bind(this).For(view => view.IsApplyToSelectedDomains).To(vm => vm.IsApplyToSelectedDomains);
            set.Apply();
        }

        [Action("CancelAction:")]
        partial void CancelAction(NSButton sender)
        {
            CancelCommand?.Execute();
        }
    }
}
