/*
 * Checks a reset-password code that the user types without any code being sent first, and opens
 * SetNewPasswordViewModel when the server accepts it. The base verification screen handles the
 * input and calls CheckCodeAction. Failures are sorted by OnValidateMfaException into closing this
 * screen, showing an attempts-limit page, or showing an inline field error.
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
    public class ResetPasswordWithMfaViewModel : BaseVerificationCodeViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IPasswordManagementApiService _passwordManagementApiService;
        private static readonly string PasswordResetAttempts = "Password reset attempts exceeded";
        private static readonly string PasswordResetAttemptsDescription =
            "To reset your password, please contact your company administrator for assistance";

        public ResetPasswordWithMfaViewModel(IViewModelContext viewModelContext,
            IPasswordManagementApiService passwordManagementApiService) : base(viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            _passwordManagementApiService = passwordManagementApiService;
        }

        protected override Task BackAction()
        {
            return NavigationService.Close(this);
        }

        /// <summary>
        /// Only the validation call runs in the guarded body. The move to SetNewPasswordViewModel
        /// is supplied as OnSuccess, while the SMS screen navigates inside its body instead.
        /// </summary>
        protected override Task CheckCodeAction()
        {
            return TryInvokeAsync(async () =>
                {
                    await _passwordManagementApiService.ValidateResetPasswordMfaCodeAsync(
                        ApplicationContext.Instance.UserId, VerificationCode, CancellationTokenSource.Token);
                },
                new InvokeAsyncParameter()
                {
                    OnException = OnValidateMfaException,
                    OnSuccess = async () =>
                    {
                        await NavigationService.Navigate<SetNewPasswordViewModel>();
                    }
                });
        }

        private void OnValidateMfaException(System.Exception ex)
        {
            // Too many wrong codes shows a toast and closes this screen.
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
                // Any other error goes on the code field, and the user stays here.
                VerificationCode.WithError(ex.Message);
            }
        }

        /// <summary>
        /// These overrides return a completed task, so Enter, send and resend have no effect on
        /// this screen.
        /// </summary>
        protected override Task EnterAction()
        {
            return Task.CompletedTask;
        }

        protected override Task SendCodeAction()
        {
            return Task.CompletedTask;
        }

        protected override Task ResendCodeAction()
        {
            return Task.CompletedTask;
        }
    }
}
