/*
 * Completes phone-based MFA setup and the adding of a phone reset option. The typed SMS code is
 * checked against the pin hash together with the phone, country code and account email, and a
 * match leads to the post-login shell. The check runs when the check action fires, and also on its
 * own once the code reaches six characters, through a PropertyChanged handler attached in
 * ViewAppeared and removed in ViewDisappeared. Resend gets a fresh pin hash by email or SMS,
 * depending on the nav model. Both actions share OnCodeException.
 */
using System;
using System.Threading.Tasks;
using Application.Context;
using Application.Dto;
using Application.Services.LoginApi;
using Common.Exceptions;
using Microsoft.Extensions.Logging;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.PostLogin;

namespace Presentation.Core.ViewModels.Login.SetupMfa
{
    public class SetupMfaVerificationCodeViewModel : BaseVerificationCodeViewModel, ICloseStackViewModel
    {
        private readonly ISetupMfaApiService _setupMfaApiService;
        private readonly IDialogService _dialogService;

        public SetupMfaVerificationCodeViewModel(IViewModelContext viewModelContext,
            ISetupMfaApiService setupMfaApiService)
            : base(viewModelContext)
        {
            _setupMfaApiService = setupMfaApiService;
            _dialogService = viewModelContext.DialogService;
        }

        protected override async Task BackAction()
        {
            await NavigationService.Close(this);
        }

        protected override Task CheckCodeAction()
        {
            return TryInvokeAsync(async () =>
                {
                    // If local validation fails, the method ends with no request and no exception.
                    if (VerificationCode.Validate())
                    {
                        var verifySmsPin = await _setupMfaApiService.VerifySmsPinAsync(new SmsVerificationDto
                        {
                            MfaHash = PinHash,
                            MfaPin = VerificationCode,
                            Phone = NavModel.PhoneNumber,
                            PhoneCountryCode = NavModel.CountryCode,
                            Username = ApplicationContext.Instance.UserInfo.Email
                        }, CancellationTokenSource.Token);
                        // A false reply becomes an exception so that it reaches OnCodeException
                        // and shows on the code field like any other failure.
                        if (!verifySmsPin)
                        {
                            throw new Exception("The code is incorrect.");
                        }

                        // Only the toast text depends on the pending reset-phone flag; navigation
                        // to the shell is the same either way.
                        if (ApplicationContext.Instance.UserInfo.ShouldSetupPhoneForPasswordReset)
                        {
                            _dialogService.ShowToast("Password Reset Option Successful Added",
                                ToastTypeEnum.Success, 2000);
                        }
                        else
                        {
                            _dialogService.ShowToast("Verification Successful. MFA Setup Completed",
                                ToastTypeEnum.Success, 2000);
                        }

                        await NavigationService.Navigate<PostLoginShellViewModel>();
                    }
                },
                new InvokeAsyncParameter
                {
                    OnException = OnCodeException
                });
        }

        protected override Task ResendCodeAction()
        {
            return TryInvokeAsync(async () =>
                {
                    MfaVerificationCodeDto mfaVerificationCode;
                    // IsEmailType chooses the email channel. The SMS call's third argument is
                    // !IsAddOptionFlow; for example, it is false when
                    // AddResetPasswordOptionViewModel opened this screen with IsAddOptionFlow =
                    // true.
                    if (NavModel.IsEmailType)
                    {
                        mfaVerificationCode = await _setupMfaApiService.RequestVerificationCodeByEmailAsync(
                            ApplicationContext.Instance.UserInfo.Email,
                            ApplicationContext.Instance.UserInfo.Id,
                            CancellationTokenSource.Token);
                    }
                    else
                    {
                        mfaVerificationCode = await _setupMfaApiService.RequestVerificationCodeByTextMessageAsync(
                            NavModel.PhoneNumber,
                            NavModel.CountryCode,
                            !NavModel.IsAddOptionFlow,
                            ApplicationContext.Instance.UserInfo.Id,
                            CancellationTokenSource.Token);
                    }

                    // Replacing PinHash means the next check is made against the hash of the
                    // newest code.
                    PinHash = mfaVerificationCode.PinHash;
                    _dialogService.ShowToast("SMS has been sent", ToastTypeEnum.Success, 2000);
                },
                new InvokeAsyncParameter{
                    OnException = OnCodeException
                });
        }

        private async void OnCodeException(Exception exception)
        {
            // If attempts are exceeded and IsMfaPinSetup or the reset-phone flag is set, the close
            // stack is emptied and the login modal replaces this screen with the message.
            // Otherwise the saved stack is closed and a toast shows the message.
            if(exception is VerificationCodeAttemptsExceededException)
            {
                if (NavModel.LoginParameter.IsMfaPinSetup ||
                    ApplicationContext.Instance.UserInfo.ShouldSetupPhoneForPasswordReset)
                {
                    NavigationService.ClearCloseStack();

                    await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, Parameters.ModalLoginParameterModel>(
                        this, new Parameters.ModalLoginParameterModel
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
                // Other errors, including the incorrect-code exception thrown above, go on the
                // code field and are logged.
                VerificationCode.WithError(exception.Message);
                Log.LogError(exception.Message, exception);
            }
        }

        private async void VerificationCodeOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs only for changes to Value once it is exactly 6 characters long. Typing the
            // sixth character starts a check; a seventh does not.
            if (VerificationCode.Value.Length == 6 && e.PropertyName == nameof(VerificationCode.Value))
            {
                await CheckCodeAction();
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Subscribing here and unsubscribing in ViewDisappeared keeps one handler per
            // appearance, so a single change does not trigger two checks after the view returns.
            VerificationCode.PropertyChanged += VerificationCodeOnPropertyChanged;
            // Adding itself to the close stack means CloseSavedStack in OnCodeException also
            // closes this screen.
            NavigationService.SaveToCloseStack(this);
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            VerificationCode.PropertyChanged -= VerificationCodeOnPropertyChanged;
        }

        /// <summary>
        /// Send and Enter have no effect on this screen.
        /// </summary>
        protected override Task SendCodeAction()
        {
            return Task.CompletedTask;
        }

        protected override Task EnterAction()
        {
            return Task.CompletedTask;
        }
    }
}
