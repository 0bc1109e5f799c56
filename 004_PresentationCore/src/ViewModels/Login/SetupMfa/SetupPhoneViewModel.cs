/*
 * Handles the first step of phone MFA setup. The user enters a number, an SMS code is requested
 * for it with the base class's country code, and the verification screen opens with the returned
 * pin hash and phone mask. The phone mask is also written onto the shared LoginParameter before
 * navigating, so later readers of that parameter see it. Back and error handling both depend on
 * LoginParameter, which decides whether to return to the login modal or just close.
 */
using System;
using System.Threading.Tasks;
using Application.Context;
using Application.Services.LoginApi;
using Common.Enums;
using Common.Exceptions;
using Microsoft.Extensions.Logging;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.Login.SetupMfa
{
    public class SetupPhoneViewModel : BaseSetupPhoneViewModel
    {
        private readonly IDialogService _dialogService;
        private static readonly int SmsCodeSellCount = 4;

        public SetupPhoneViewModel(IViewModelContext viewModelContext, ISetupMfaApiService setupMfaApiService, IDialogService dialogService) :
            base(viewModelContext, setupMfaApiService)
        {
            _dialogService = dialogService;
        }

        protected override Task OnBackAction()
        {
            // Back depends on two settings. With MfaType Text and IsMfaPinSetup false, the login
            // modal replaces this screen and receives the login email. With IsMfaPinSetup true, or
            // any other MfaType, this screen simply closes.
            if (NavParameter.LoginParameter.MfaType == MfaType.Text && !NavParameter.LoginParameter.IsMfaPinSetup)
            {
                return NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(
                    this, new ModalLoginParameterModel
                    {
                        Email = NavParameter.LoginParameter.Email
                    });
            }
            return NavigationService.Close(this);
        }

        protected override Task GetCodeAction()
        {
            return TryInvokeAsync(async () =>
                {
                    // This overload takes no boolean flag, unlike the call in
                    // AddResetPasswordOptionViewModel.
                    var verificationCode =
                        await SetupMfaApiService.RequestVerificationCodeByTextMessageAsync(PhoneNumber.Value,
                            GetCountryCode(), ApplicationContext.Instance.UserInfo.Id, CancellationTokenSource.Token);
                    _dialogService.ShowToast("SMS has been sent",
                        ToastTypeEnum.Success, 2000);
                    NavParameter.LoginParameter.PhoneMask = verificationCode.PhoneMask;
                    // The step shown is taken from the nav parameter's VerificationCodeViewState
                    // instead of being fixed, and IsAddOptionFlow is not set here.
                    await NavigationService.Navigate<SetupMfaVerificationCodeViewModel, EnterVerificationCodeNavModel>(
                        new EnterVerificationCodeNavModel(NavParameter.LoginParameter, verificationCode.PinHash, GetCountryCode(), PhoneNumber.Value,
                            new EnterVerificationCodeViewConfig(NavParameter.VerificationCodeViewState, "Verify Your Phone",
                                NavParameter.LoginParameter.PhoneMask, SmsCodeSellCount, true).ShowTimer()));
                },
                new InvokeAsyncParameter
                {
                    OnException = OnSubmitPhoneNumberException
                });
        }

        private async void OnSubmitPhoneNumberException(Exception exception)
        {
            if(exception is VerificationCodeAttemptsExceededException)
            {
                // Only IsMfaPinSetup is checked here, while the add-option and verification
                // screens also check ShouldSetupPhoneForPasswordReset.
                if (NavParameter.LoginParameter.IsMfaPinSetup)
                {
                    NavigationService.ClearCloseStack();

                    await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>
                    (this,
                        new ModalLoginParameterModel
                        {
                            Message = exception.Message,
                            MessageType = ToastTypeEnum.Error
                        });
                }
                else
                {
                    await NavigationService.CloseSavedStack();
                    _dialogService.ShowToast(exception.Message, ToastTypeEnum.Error, 2000);
                }
            }
            else
            {
                // Other failures stay on the phone field and are logged.
                PhoneNumber.WithError(exception.Message);
                Log.LogError(exception.Message, exception);
            }
        }

        protected override Task SkipAction()
        {
            // Skip has no effect on this screen.
            return Task.CompletedTask;
        }
    }
}
