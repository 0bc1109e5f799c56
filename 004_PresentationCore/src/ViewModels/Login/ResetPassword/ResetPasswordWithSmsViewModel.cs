/*
 * Handles the SMS step of password reset. It checks the typed code against the pin hash and opens
 * SetNewPasswordViewModel on success, and it can request a new SMS using the phone digits carried
 * in the nav model. PinHash is the state both actions share: ResendCodeAction replaces it, so a
 * check after a resend uses the newest hash. The screen adds itself to the close stack when shown,
 * which lets the resend error path unwind the flow. Each action has its own exception handler.
 */
using System.Threading.Tasks;
using Application.Context;
using Application.Services.LoginApi;
using Common.Enums;
using Common.Exceptions;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Login.NewPassword;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.Login.ResetPassword
{
    public class ResetPasswordWithSmsViewModel : BaseVerificationCodeViewModel, ICloseStackViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IPasswordManagementApiService _passwordManagementApiService;
        private static readonly string SuccessSendSmsMessage = "SMS has been sent";
        private static readonly string PasswordResetAttempts = "Password reset attempts exceeded";
        private static readonly string PasswordResetAttemptsDescription =
            "To reset your password, please contact your company administrator for assistance";

        public ResetPasswordWithSmsViewModel(IViewModelContext viewModelContext,
            IPasswordManagementApiService passwordManagementApiService) : base(viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            _passwordManagementApiService = passwordManagementApiService;
        }

        protected override Task BackAction()
        {
            return NavigationService.Close(this);
        }

        protected override Task CheckCodeAction()
        {
            return TryInvokeAsync(async () =>
            {
                // Validation and navigation share one guarded body. If validation throws, the
                // await stops there and SetNewPasswordViewModel is not opened.
                await _passwordManagementApiService.ValidateResetPasswordSmsCodeAsync(
                    ApplicationContext.Instance.UserId, PinHash, VerificationCode, CancellationTokenSource.Token);
                await NavigationService.Navigate<SetNewPasswordViewModel>();
            },
                new InvokeAsyncParameter()
                {
                    OnException = OnValidateCodeException
                });
        }

        private void OnValidateCodeException(System.Exception ex)
        {
            // When a code check runs out of attempts, only this screen closes; the resend handler
            // closes the whole saved stack instead.
            if (ex is VerificationCodeAttemptsExceededException)
            {
                _dialogService.ShowToast(ex.Message, ToastTypeEnum.Error, 2000);
                NavigationService.Close(this);
            }
            else if (ex is AttemptsLimitExceededException)
            {
                NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                    new InformationNavModel(PasswordResetAttempts, PasswordResetAttemptsDescription, false)
                    {
                        DoWhenGoBack =
                        () => NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel>(this)
                    });
            }
            else
            {
                // Other check failures go on the code field so the user can type again.
                VerificationCode.WithError(ex.Message);
            }
        }

        protected override Task ResendCodeAction()
        {
            return TryInvokeAsync(async () =>
                {
                    // The request uses NavModel.LastDigitCode, and the returned hash replaces
                    // PinHash, so the next check is made against the newest SMS.
                    PinHash = await _passwordManagementApiService.GetResetPasswordSmsHashByLastFourPhoneDigitsAsync(
                        ApplicationContext.Instance.UserId, NavModel.LastDigitCode, CancellationTokenSource.Token);
                    _dialogService.ShowToast(SuccessSendSmsMessage, ToastTypeEnum.Success, 2000);
                },
                new InvokeAsyncParameter()
                {
                    OnException = OnGetSmsHashException
                });
        }

        private void OnGetSmsHashException(System.Exception ex)
        {
            // When a resend runs out of attempts, every screen saved to the close stack is closed,
            // including this one, which was saved in ViewAppeared. A toast follows.
            if (ex is VerificationCodeAttemptsExceededException)
            {
                _dialogService.ShowToast(ex.Message, ToastTypeEnum.Error, 2000);
                NavigationService.CloseSavedStack();
            }
            else if (ex is AttemptsLimitExceededException)
            {
                NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                    new InformationNavModel(PasswordResetAttempts, PasswordResetAttemptsDescription, false)
                    {
                        DoWhenGoBack =
                       () => NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel>(this)
                    });
            }
            else if (ex is NotValidUserInputException)
            {
                VerificationCode.WithError(ex.Message);
            }
            else
            {
                _dialogService.ShowToast(ex.Message, ToastTypeEnum.Warning, 2000);
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Adding itself after base.ViewAppeared puts this screen on the close stack, which the
            // CloseSavedStack call in OnGetSmsHashException depends on.
            NavigationService.SaveToCloseStack(this);
        }

        protected override Task SendCodeAction()
        {
            // Send and Enter have no effect on this screen.
            return Task.CompletedTask;
        }

        protected override Task EnterAction()
        {
            return Task.CompletedTask;
        }
    }
}
