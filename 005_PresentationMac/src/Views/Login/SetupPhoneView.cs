/*
 * Builds the phone step of the login flow from the view model's state and binds the phone field
 * and buttons to the view model's commands and validation. On load, the view state flags decide
 * whether the step label and the skip button stay, and IsAddOptionFlow picks the texts. The bound
 * country list is turned into popup rows in the same order, so a picked row index maps straight
 * back to a CountryDto. The index is watched only between appear and disappear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Application;
using Application.Dto;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.Login;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.Login
{
    /// <summary>
    /// Phone entry for MFA set-up and for the password-reset phone: a country, a number and the
    /// button that texts a code. Serves every BaseSetupPhoneViewModel.
    /// </summary>
    [MvxFromStoryboard("Login")]
    [Region("LOGIN_REGION")]
    [Register(nameof(SetupPhoneView))]
    public partial class SetupPhoneView : MvxViewController<BaseSetupPhoneViewModel>
    {
        /// <summary>
        /// Kept in the same order as the popup rows, because the handler below looks a country up
        /// by the popup's row index.
        /// </summary>
        private List<CountryDto> _countries;

        public SetupPhoneView(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// The countries offered in the picker, by name and dial code in the view model's order.
        /// </summary>
        public List<CountryDto> Countries
        {
            get => _countries;
            set
            {
                // A null list becomes empty, so the popup is rebuilt with no rows and every index
                // lookup fails the Count check.
                _countries = value ?? new List<CountryDto>();
                // Row i shows "Name (DialCode)" for _countries[i]. Changing the order here would
                // make the handler pick the wrong country.
                CountryTextField.ComboBoxPopupView = new FenleLioComboBoxWithSearchPopupView(
                    _countries.Select(country => $"{country.Name} ({country.DialCode})").ToList());
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            InitializeUi();
            InitializeBindings();

            View.LayoutSubtreeIfNeeded();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Paired with the unsubscribe in ViewDidDisappear. Without it, each reappearance would
            // add another handler, and the view model would be set more than once per pick.
            CountryTextField.PropertyChanged += CountryTextFieldChanged;
            PhoneTextField.BecomeFirstResponder();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            CountryTextField.PropertyChanged -= CountryTextFieldChanged;
        }

        private void InitializeUi()
        {
            // Both flags are tested on their own, so a state may show the step, the skip button,
            // both or neither.
            var (viewState, isFirstStep) = ViewModel.SetViewState;

            if (viewState.HasFlag(SetupPhoneViewState.ShowStep))
            {
                // Only two texts are possible: isFirstStep true gives "Step 1 of 2", and false
                // gives "Step 2 of 3".
                StepLabel.StringValue = isFirstStep ? "Step 1 of 2" : "Step 2 of 3";
            }
            else
            {
                StepLabel.RemoveFromSuperview();
            }

            if (!viewState.HasFlag(SetupPhoneViewState.ShowSkip))
            {
                SkipButton.RemoveFromSuperview();
            }

            TitleLabel.StringValue = ViewModel.IsAddOptionFlow ? "Add Password Reset Option" : "Set Up Your Phone";
            DescriptionLabel.StringValue = ViewModel.IsAddOptionFlow
                ? "Would you like to reset your password in the future? If YES, please provide and validate your phone number"
                : "Enter the phone number where we will text you a verification code";

            CountryTextField.Type = FenleLioTextFieldType.ComboBox2;
            CountryTextField.Placeholder = "Country";

            PhoneTextField.Placeholder = "Phone number";
            // Digits only, with the length capped by AppConstants.PhoneNumberMaxLength, so the
            // view model only ever gets digit strings of bounded length.
            PhoneTextField.EnableOnlyDigit = true;
            PhoneTextField.MaxLength = AppConstants.PhoneNumberMaxLength;
        }

        private void InitializeBindings()
        {
            var set = this.CreateBindingSet<SetupPhoneView, BaseSetupPhoneViewModel>();

            set.Bind(BackImageButton).For(view => view.ClickCommand).To(vm => vm.BackCommand);

            // Goes through the Countries setter, so every new list from the view model rebuilds
            // the popup.
            set.Bind(this).For(view => view.Countries).To(vm => vm.Countries);

            // Two-way, so typed digits reach PhoneNumber.Value and values set by the view model
            // show in the field.
            set.Bind(PhoneTextField).For(view => view.Text).To(vm => vm.PhoneNumber.Value).Mode(MvvmCross.Binding.MvxBindingMode.TwoWay);
            set.Bind(PhoneTextField).For(view => view.IsErrorState).To(vm => vm.PhoneNumber.HasErrors);
            set.Bind(PhoneTextField).For(view => view.ErrorMessage).To(vm => vm.PhoneNumber.Error);
            // The inverse converter disables the field while IsBusy is true, for example during
            // the code request.
            set.Bind(PhoneTextField).For(view => view.Enabled).To(vm => vm.IsBusy).WithConversion<InverseBooleanConverter>();
            // Pressing Return in the field runs the same GetCodeCommand as the button.
            set.Bind(PhoneTextField).For(view => view.EnterCommand).To(vm => vm.GetCodeCommand);

            set.Bind(GetCodeButton).For(view => view.Command).To(vm => vm.GetCodeCommand);
            set.Bind(GetCodeButton).For(view => view.IsBusy).To(vm => vm.IsBusy);
            set.Bind(SkipButton).To(vm => vm.SkipCommand);

            set.Apply();
        }

        private void CountryTextFieldChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The picker reports a row index; the view model keeps the country itself.
            if (e.PropertyName != nameof(CountryTextField.SelectedIndex)) return;

            var index = CountryTextField.SelectedIndex;
            // A null list or an index outside the list clears the selection. For example, with 3
            // countries, index 3 or -1 sets null, and only 0 to 2 pick a country.
            ViewModel.SelectedCountry = index >= 0 && index < _countries?.Count ? _countries[index] : null;
        }
    }
}
