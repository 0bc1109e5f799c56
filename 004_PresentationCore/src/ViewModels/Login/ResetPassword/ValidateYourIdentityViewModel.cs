/*
 * Asks the user to confirm their identity during password reset by entering the last four digits
 * of their phone number. SendCodeAction sends the digits with the current user id to the password
 * service, which returns an SMS hash. The view then shows a success toast and opens the SMS code
 * screen with that hash, the digits and a config that adds a timer and a contact option. Failures
 * are sorted by exception type into an information screen, closing this screen, a field error or a
 * warning toast. The view also registers itself on the navigation service's close stack each time
 * it appears.
 */
using System;
using System.Threading.Tasks;
using Application.Context;
using Application.Dto;
using Application.Services.LoginApi;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.Login.ResetPassword
{
    public class ValidateYourIdentityViewModel : BaseVerificationCodeViewModel,
        ICloseStackViewModel
    {
        private readonly IDialogService _dialogService;
        
        private readonly IPasswordManagementApiService _passwordManagementApiService;
        /// <summary>
        /// Passed to the next screen's view config, and also used as the required code length
        /// in CanSendPhoneCode.
        /// </summary>
        private const int LENGTH_OF_LAST_PHONE_DIGITS = 4;

        /// <summary>
        /// Toast text, plus the title and description of the information screen shown when reset
        /// attempts are exhausted.
        /// </summary>
        private static readonly string SuccessSendSmsMessage = "SMS has been sent";
        private static readonly string PasswordResetAttempts = "Password reset attempts exceeded";
        private static readonly string PasswordResetAttemptsDescription = "To reset your password, please contact your company administrator for assistance";

        public ValidateYourIdentityViewModel(IViewModelContext viewModelContext,
            IPasswordManagementApiService passwordManagementApiService)
            : base(viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            _passwordManagementApiService = passwordManagementApiService;
        }

        protected override Task BackAction()
            => NavigationService.Close(this);

        protected override Task EnterAction() => SendCodeAction();

        protected override Task SendCodeAction()
            => TryInvokeAsync(async () =>
                {
                    var smsHash = await _passwordManagementApiService
                        .GetResetPasswordSmsHashByLastFourPhoneDigitsAsync(ApplicationContext.Instance.UserId,
                            VerificationCode,
                            CancellationTokenSource.Token);

                    // No login parameter is passed on this path, unlike the MFA reset flow; the
                    // phone or email text shown comes from this screen's own ViewConfig.
                    var navParameter = new EnterVerificationCodeNavModel(
                        null,
                        smsHash,
                        VerificationCode,
                        new EnterVerificationCodeViewConfig(EnterVerificationCodeStepViewState.SecondStep,
                                "Reset Your Password",
                                ViewConfig.PhoneOrEmail,
                                LENGTH_OF_LAST_PHONE_DIGITS,
                                true)
                            .ShowTimer()
                            .ShowContact()
                    );

                    // The toast appears only after the hash request succeeded, just before
                    // navigation.
                    _dialogService.ShowToast(SuccessSendSmsMessage, ToastTypeEnum.Success);

                    await NavigationService.Navigate<ResetPasswordWithSmsViewModel, EnterVerificationCodeNavModel>(navParameter);
                }, new InvokeAsyncParameter {OnException = OnGetSmsHashException});

        /// <summary>
        /// Attempt limits on the reset open an information screen whose back action replaces this
        /// screen with modal login. Exhausted verification-code attempts show an error toast and
        /// close this screen. Invalid input is shown on the field, and anything else becomes a
        /// warning toast.
        /// </summary>
        private void OnGetSmsHashException(Exception ex)
        {
            switch (ex)
            {
                case Common.Exceptions.AttemptsLimitExceededException _:
                    NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(PasswordResetAttempts,
                            PasswordResetAttemptsDescription, false)
                        {
                            DoWhenGoBack = () => NavigationService
                                .NavigateAndCloseCurrent<ModalLoginViewModel>(this)
                        });
                    break;
                case Common.Exceptions.VerificationCodeAttemptsExceededException _:
                    _dialogService.ShowToast(ex.Message, ToastTypeEnum.Error);
                    NavigationService.Close(this);
                    break;
                case Common.Exceptions.NotValidUserInputException _:
                    VerificationCode.WithError(ex.Message);
                    break;
                default:
                    _dialogService.ShowToast(ex.Message, ToastTypeEnum.Warning);
                    break;
            }
        }

        protected override bool CanEnterAction() => CanSendPhoneCode();

        protected override bool CanSendCodeAction() => CanSendPhoneCode();

        /// <summary>
        /// For example "0421" passes, "042" fails, and four spaces fail the whitespace test; digits
        /// are not enforced.
        /// </summary>
        private bool CanSendPhoneCode()
            => !string.IsNullOrWhiteSpace(VerificationCode.Value) && VerificationCode.Value.Length == LENGTH_OF_LAST_PHONE_DIGITS;

        /// <summary>
        /// Raises can-execute on both commands because CanEnterAction and CanSendCodeAction share
        /// CanSendPhoneCode.
        /// </summary>
        private void PhoneCodeOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(VerificationCode.Value))
                return;

            EnterCommand.RaiseCanExecuteChanged();
            SendCodeCommand.RaiseCanExecuteChanged();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            VerificationCode.PropertyChanged += PhoneCodeOnPropertyChanged;
            // Registers this screen with the close stack on every appearance, as an
            // ICloseStackViewModel; ViewDisappeared removes the handler but does not undo this
            // registration.
            NavigationService.SaveToCloseStack(this);
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            VerificationCode.PropertyChanged -= PhoneCodeOnPropertyChanged;
        }

        /// <summary>
        /// The SMS code check and resend happen on the next screen, so these are no-ops.
        /// </summary>
        protected override Task CheckCodeAction() => Task.CompletedTask;

        protected override Task ResendCodeAction() => Task.CompletedTask;

    }
}
