/*
 * Shared base for the screens where a user enters a phone number for multi-factor setup: derived
 * classes supply the back, get-code and skip actions, while this class wires them to commands,
 * holds the validated phone number and loads the country list. Prepare stores the navigation model
 * and view state before Initialize fetches countries from ISetupMfaApiService, where a lost
 * connection only shows a toast. While the view is visible, edits to PhoneNumber make
 * GetCodeCommand re-check whether it can run, and each appearance records the view model in the
 * navigation close stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application;
using Application.Dto;
using Application.Services.LoginApi;
using Common.Exceptions;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;

namespace Presentation.Core.ViewModels.Login
{
    public abstract class BaseSetupPhoneViewModel : BaseViewModel<SetupPhoneNavModel>, IRegion, ICloseStackViewModel
    {
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Exposed to derived classes so their actions can call the MFA setup API.
        /// </summary>
        protected readonly ISetupMfaApiService SetupMfaApiService;
        /// <summary>
        /// Set by Prepare; IsAddOptionFlow reads it, so reading that property before Prepare throws
        /// NullReferenceException.
        /// </summary>
        protected SetupPhoneNavModel NavParameter;

        protected abstract Task OnBackAction();
        protected abstract Task GetCodeAction();
        protected abstract Task SkipAction();

        /// <summary>
        /// Tuple copied from the navigation model in Prepare; until then both parts hold their
        /// default values.
        /// </summary>
        public (SetupPhoneViewState viewState, bool isFirstStep) SetViewState { get; private set; }
        public List<CountryDto> Countries { get; private set; }
        public CountryDto SelectedCountry { get; set; }
        public ValidatableObject<string> PhoneNumber { get; }

        public IMvxAsyncCommand BackCommand { get; }
        public IMvxAsyncCommand GetCodeCommand { get; }
        public IMvxAsyncCommand SkipCommand { get; }

        public bool IsAddOptionFlow => NavParameter.IsAddOptionFlow;

        protected BaseSetupPhoneViewModel(IViewModelContext viewModelContext,
                                          ISetupMfaApiService setupMfaApiService)
            : base(viewModelContext)

        {
            _dialogService = viewModelContext.DialogService;

            SetupMfaApiService = setupMfaApiService;

            // These rules drive the field's validation state, while GetCodeCommand's can-execute
            // checks the same length bounds directly instead of reading the validation result.
            PhoneNumber = new ValidatableObject<string>(string.Empty,
                                                        new IValidationRule<string>[]
                                                        {
                                                            new ValueRequiredValidation(),
                                                            new MinLengthValidation(AppConstants.PhoneNumberMinLength),
                                                            new MaxLengthValidation(AppConstants.PhoneNumberMaxLength),
                                                        });

            BackCommand = new MvxAsyncCommand(OnBackAction);
            GetCodeCommand = new MvxAsyncCommand(GetCodeAction, OnSubmitPhoneNumberCanExecute);
            SkipCommand = new MvxAsyncCommand(SkipAction);
        }

        /// <summary>
        /// Parses the selected country's DialCode as an integer, e.g. "44" gives 44; a non-numeric
        /// code throws, and a null SelectedCountry throws NullReferenceException before parsing.
        /// </summary>
        protected int GetCountryCode()
        {
            if (!int.TryParse(SelectedCountry.DialCode, out var countryCode))
            {
                throw new Exception("The country phone code is incorrect.");
            }

            return countryCode;
        }

        /// <summary>
        /// True only for a non-blank number whose length, counting every character including
        /// spaces, lies between PhoneNumberMinLength and PhoneNumberMaxLength inclusive.
        /// </summary>
        private bool OnSubmitPhoneNumberCanExecute()
        {
            if (string.IsNullOrWhiteSpace(PhoneNumber.Value))
            {
                return false;
            }

            var length = PhoneNumber.Value.Length;
            return length >= AppConstants.PhoneNumberMinLength && length <= AppConstants.PhoneNumberMaxLength;
        }

        public override void Prepare(SetupPhoneNavModel parameter)
        {
            NavParameter = parameter;
            SetViewState = (parameter.ViewState, parameter.IsFirstStep);
        }

        public override async Task Initialize()
        {
            // UseBusyState is off for this call, so loading countries runs without the busy state.
            await TryInvokeAsync(async () =>
            {
                try
                {
                    // Only the dictionary's values are kept, in its enumeration order, and the
                    // property change is raised so bound country lists refresh.
                    var countriesDic = await SetupMfaApiService.GetCountriesListAsync();
                    Countries = countriesDic.Values.ToList();
                    await RaisePropertyChanged(() => Countries);
                }
                catch (InternetConnectionException connectionException)
                {
                    Log.LogWarning(connectionException, "Internet connection exception");
                    _dialogService.ShowToast("Internet connection error, please try login again", ToastTypeEnum.Error, 2000);
                }
            },
                                 new InvokeAsyncParameter { UseBusyState = false });
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Records this view model in the navigation service's close stack each time the view
            // appears.
            NavigationService.SaveToCloseStack(this);
            // Subscribed here and removed in ViewDisappeared, so the handler is attached only
            // while the view is visible and never twice.
            PhoneNumber.PropertyChanged += PhoneNumberOnPropertyChanged;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            PhoneNumber.PropertyChanged -= PhoneNumberOnPropertyChanged;
        }

        private void PhoneNumberOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Makes the command re-query OnSubmitPhoneNumberCanExecute after every property change
            // of PhoneNumber.
            GetCodeCommand.RaiseCanExecuteChanged();
        }
    }
}
