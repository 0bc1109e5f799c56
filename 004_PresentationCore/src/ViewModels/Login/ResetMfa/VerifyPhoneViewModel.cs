/*
 * Handles the phone check before an MFA reset, where the user types the last four digits of their
 * phone number into VerificationCode. SendCodeAction sends those digits to the reset service,
 * which returns a pin hash. On success a toast confirms the SMS, and the MFA-reset code-entry
 * screen opens with the login parameter, that hash and the typed digits. The enter and send
 * commands both stay disabled until exactly four characters are present, re-checked on each Value
 * change while the view is shown.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using Application.Services.LoginApi;
using Common.Validation.DataErrorValidation;
using Microsoft.Extensions.Logging;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.Login.ResetMfa
{
    public class VerifyPhoneViewModel : BaseVerificationCodeViewModel
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IResetMfaApiService _resetMfaApiService;

        private const int LENGTH_OF_LAST_PHONE_DIGITS = 4;

        public VerifyPhoneViewModel(IViewModelContext viewModelContext,
            IResetMfaApiService resetMfaApiService)
            : base(viewModelContext)
        {
            _viewModelContext = viewModelContext;
            _resetMfaApiService = resetMfaApiService;

            // Replaces the base field with a rule-less one, so the length test in CanSendPhoneCode
            // is the only input check made here before sending.
            VerificationCode = new ValidatableObject<string>(string.Empty,
                Enumerable.Empty<Common.Validation.DataErrorValidation.Rules.IValidationRule<string>>());
        }

        protected override Task BackAction() => NavigationService.Close(this);

        /// <summary>
        /// Pressing enter does the same as the send command.
        /// </summary>
        protected override Task EnterAction() => SendCodeAction();

        protected override Task SendCodeAction()
            => TryInvokeAsync(async () =>
                {
                    var pinHash = await _resetMfaApiService.VerifyPhoneNumberAsync(VerificationCode,
                        CancellationTokenSource.Token);

                    _viewModelContext.DialogService.ShowToast("SMS has been sent", ToastTypeEnum.Success);


                    // The next screen is configured as the second step, with the phone mask from
                    // the login parameter, the four-digit length and a visible timer.
                    await NavigationService.Navigate<ResetMfaVerificationCodeViewModel, EnterVerificationCodeNavModel>(
                        new EnterVerificationCodeNavModel(
                            NavModel.LoginParameter,
                            pinHash,
                            VerificationCode,
                            new EnterVerificationCodeViewConfig(EnterVerificationCodeStepViewState.SecondStep,
                                    "Reset Your MFA",
                                    NavModel.LoginParameter.PhoneMask,
                                    LENGTH_OF_LAST_PHONE_DIGITS,
                                    true
                                )
                                .ShowTimer()
                        )
                    );
                }, new Helpers.InvokeAsyncParameter
                {
                    OnException = OnSendPhoneCodeException
                });

        /// <summary>
        /// Declared async void so it can await navigation from a void callback. Attempt-limit
        /// exceptions replace this screen with modal login showing the error; every other exception
        /// is shown on the field and logged.
        /// </summary>
        private async void OnSendPhoneCodeException(Exception exception)
        {
            if (exception is Common.Exceptions.AttemptsLimitExceededException ||
                exception is Common.Exceptions.VerificationCodeAttemptsExceededException)
            {
                await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(
                    this,
                    new ModalLoginParameterModel
                    {
                        Message = exception.Message,
                        MessageType = ToastTypeEnum.Error
                    });
                return;
            }

            VerificationCode.WithError(exception.Message);
            Log.LogError(exception, exception.Message);
        }

        /// <summary>
        /// Length is counted in characters and digits are not enforced: "1234" and "ab12" pass,
        /// "123" and "12345" fail, and four spaces fail the whitespace test.
        /// </summary>
        private bool CanSendPhoneCode()
            => !string.IsNullOrWhiteSpace(VerificationCode.Value) && VerificationCode.Value.Length == LENGTH_OF_LAST_PHONE_DIGITS;

        /// <summary>
        /// Both commands share one predicate, so both must re-query it when the typed digits
        /// change.
        /// </summary>
        private void PhoneCodeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(VerificationCode.Value))
                return;

            EnterCommand.RaiseCanExecuteChanged();
            SendCodeCommand.RaiseCanExecuteChanged();
        }

        protected override bool CanEnterAction() => CanSendPhoneCode();

        protected override bool CanSendCodeAction() => CanSendPhoneCode();

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Attached in ViewAppeared and removed in ViewDisappeared so repeated visits do not
            // stack handlers.
            VerificationCode.PropertyChanged += PhoneCodeOnPropertyChanged;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            VerificationCode.PropertyChanged -= PhoneCodeOnPropertyChanged;
        }

        /// <summary>
        /// Checking and resending belong to the next screen and are no-ops here.
        /// </summary>
        protected override Task CheckCodeAction() => Task.CompletedTask;

        protected override Task ResendCodeAction() => Task.CompletedTask;
    }
}
