/*
 * Generic base for the apply-settings sheets. ViewDidLoad first styles the view and then sets up
 * MvvmCross bindings, both through virtual methods that subclasses extend. Subclasses supply the
 * real buttons and domain field by overriding the My* properties, which are unset here. The view
 * model can push a default domain index through an interaction. The view answers by writing that
 * single index into SelectedDomainsIndexes, which the two-way binding carries to the text field.
 */
using System;
using AppKit;
using Presentation.Core.ViewModels.Settings.ApplySettings;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Mac.Views;


namespace Presentation.Mac.Views.Settings.ApplySettings
{
    public class BaseApplySettingsView<T> : MvxViewController<T> where T : BaseApplySettingsViewModel
    {
        private IMvxInteraction<int> _initDefaultDomainInteraction;
        public IMvxInteraction<int> InitDefaultDomainInteraction
        {
            get => _initDefaultDomainInteraction;
            set
            {
                // Unsubscribe from the previous interaction so that rebinding does not leave the
                // handler attached to the old source as well.
                if (_initDefaultDomainInteraction != null)
                    _initDefaultDomainInteraction.Requested -= OnInitDefaultDomainInteractionRequested;

                _initDefaultDomainInteraction = value;
                _initDefaultDomainInteraction.Requested += OnInitDefaultDomainInteractionRequested;
            }
        }

        /// <summary>
        /// Bound from the view model's CancelCommand so that subclass action handlers can run it.
        /// </summary>
        public IMvxCommand CancelCommand { get; set; }
            
        protected virtual FenleLioButton MyConfirmButton { get; set; }

        protected virtual FenleLioButton MyCancelButton { get; set; }

        protected virtual FenleLioTextField MySelectDomainTextField { get; set; }
        
        public BaseApplySettingsView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            InitializeUi();
            InitializeBindings();
        }

        protected virtual void InitializeUi()
        {
            // The view must be layer-backed before Layer is used; this gives a white sheet with
            // 8-point rounded corners.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            View.Layer.CornerRadius = 8;
            DesignHelper.SetSecondaryButtonStyle(MyCancelButton);
            MySelectDomainTextField.Type = FenleLioTextFieldType.ComboBox2;
            MySelectDomainTextField.BorderColor = NSColor.Clear;
            MySelectDomainTextField.LineBreakMode = NSLineBreakMode.TruncatingTail;
        }

        protected virtual void InitializeBindings()
        {
            var set = CreateBindingSet();
            set.Bind(MyCancelButton).For(view => view.Command).To(vm => vm.CancelCommand);
            set.Bind(MyConfirmButton).For(view => view.Command).To(vm => vm.SaveCommand);
            // The converter turns the domain options into the field's multi-select popup, and
            // OneWay means the popup never writes back to DomainsOptions.
            set.Bind(MySelectDomainTextField).For(view => view.ComboBoxPopupView).To(vm => vm.DomainsOptions)
               .OneWay().WithConversion<FenleLioComboBoxMultiSelectPopupViewConversion>(null);
            set.Bind(MySelectDomainTextField).For(view => view.SelectedIndexes)
               .To(vm => vm.SelectedDomainsIndexes).TwoWay();
            set.Bind(this).For(view => view.InitDefaultDomainInteraction).To(vm => vm.InitDefaultDomainInteraction)
               .OneWay();
            set.Bind(this).For(view => view.CancelCommand).To(vm => vm.CancelCommand);
            set.Apply();
        }
        
        private void OnInitDefaultDomainInteractionRequested(object sender, MvxValueEventArgs<int> e)
        {
            // Replaces any current selection with just the requested index, so a value of 2 leaves
            // only index 2 selected.
            ViewModel.SelectedDomainsIndexes = new NSIntEnumerable(e.Value);
        }
    }
}
