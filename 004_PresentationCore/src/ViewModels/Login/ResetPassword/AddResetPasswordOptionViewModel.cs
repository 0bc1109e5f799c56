/*
 * Offers a phone number as a password-reset option after login. It requests an SMS code for the
 * entered number and opens the shared verification screen in add-option mode, or lets the user
 * decline the option for good. The base phone-setup class drives GetCodeAction and SkipAction, and
 * both run through TryInvokeAsync. Failures of the code request go to OnGetCodeOnException, which
 * either leaves the flow or marks the phone field. The nav parameter and the phone input both come
 * from the base class.
 */
using System;
using Application.Context;
using Application.Services.LoginApi;
using Common.Exceptions;
using Microsoft.Extensions.Logging;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Login.SetupMfa;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.ViewModels.PostLogin;
using System.Threading.Tasks;

namespace Presentation.Core.ViewModels.Login.ResetPassword
{
    public class AddResetPasswordOptionViewModel : BaseSetupPhoneViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IPasswordManagementApiService _passwordManagementApiService;
        private static readonly int SmsCodeSellCount = 4;

        public AddResetPasswordOptionViewModel(IViewModelContext viewModelContext,
            ISetupMfaApiService setupMfaApiService, IPasswordManagementApiService passwordManagementApiService) :
            base(viewModelContext, setupMfaApiService)
        {
            _dialogService = viewModelContext.DialogService;
            _passwordManagementApiService = passwordManagementApiService;
        }

        protected override Task OnBackAction()
        {
            // Back closes the whole saved stack instead of closing only this view.
            return NavigationService.CloseSavedStack();
        }

        protected override async Task GetCodeAction()
        {
            await TryInvokeAsync(async () =>
                {
                    // The false argument here is the same value that
                    // SetupMfaVerificationCodeViewModel later passes on resend. That screen passes
                    // !IsAddOptionFlow, and this screen sets IsAddOptionFlow = true, so a resend
                    // sends !true = false, matching this first request.
                    var verificationCodeDto = await SetupMfaApiService.RequestVerificationCodeByTextMessageAsync(
                        PhoneNumber, GetCountryCode(), false, ApplicationContext.Instance.UserInfo.Id,
                        CancellationTokenSource.Token);
                    _dialogService.ShowToast("SMS has been sent",
                            ToastTypeEnum.Success, 2000);
                    // The pin hash from the request goes to the verification screen, which sends
                    // it back with the typed code. IsAddOptionFlow = true marks this path for that
                    // screen's resend logic.
                    await NavigationService.Navigate<SetupMfaVerificationCodeViewModel, EnterVerificationCodeNavModel>(
                        new EnterVerificationCodeNavModel(NavParameter.LoginParameter, verificationCodeDto.PinHash, GetCountryCode(), PhoneNumber,
                            new EnterVerificationCodeViewConfig(EnterVerificationCodeStepViewState.SecondStep, "Verify Your Phone",
                                verificationCodeDto.PhoneMask, SmsCodeSellCount, true).ShowTimer())
                        {
                            IsAddOptionFlow = true
                        });
                },
                new InvokeAsyncParameter
                {
                    OnException = OnGetCodeOnException
                });
        }

        /// <summary>
        /// Skip tells the server not to offer the phone again, and goes on to the post-login shell
        /// as adding one does.
        /// </summary>
        protected override Task SkipAction()
        {
            return TryInvokeAsync(async () =>
            {
                await _passwordManagementApiService.SkipForeverPhoneSetupForPasswordReset();
                await NavigationService.Navigate<PostLoginShellViewModel>();
            });
        }

        private async void OnGetCodeOnException(Exception exception)
        {
            // Only the attempts-exceeded error leaves this screen. If IsMfaPinSetup or
            // ShouldSetupPhoneForPasswordReset is set, the close stack is emptied and the login
            // modal replaces this view with the message. Otherwise the saved stack is closed and a
            // toast shows the message.
            if (exception is VerificationCodeAttemptsExceededException)
            {
                if (NavParameter.LoginParameter.IsMfaPinSetup ||
                    ApplicationContext.Instance.UserInfo.ShouldSetupPhoneForPasswordReset)
                {
                    // The saved close stack is emptied here, where the other branch closes it
                    // instead.
                    NavigationService.ClearCloseStack();

                    await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(
                        this, new ModalLoginParameterModel
                        {
                            Message = exception.Message,
                            MessageType = ToastTypeEnum.Error
                        });
                    return;
                }
                else
                {
                    await NavigationService.CloseSavedStack();
                    _dialogService.ShowToast(exception.Message, ToastTypeEnum.Error, 2000);
                    return;
                }
            }
            // Any other failure keeps the user on this screen: the message goes on the phone field
            // and is logged.
            PhoneNumber.WithError(exception.Message);
            Log.LogError(exception.Message, exception);
        }
    }
}
