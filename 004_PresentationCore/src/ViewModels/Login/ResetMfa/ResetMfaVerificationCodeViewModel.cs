/*
 * Drives the final step of resetting MFA, where the user enters the code they received.
 * CheckCodeAction sends the email from the navigation model, the current PinHash and the code to
 * the reset API. On success the screen is replaced by modal login showing a success message. On
 * failure OnException either returns to modal login with an error toast or marks the code as
 * incorrect. ResendCodeAction requests a fresh code by email or by phone and overwrites PinHash,
 * so the next check pairs the code with the newest hash.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Context;
using Application.Dto;
using Application.Services.LoginApi;
using Microsoft.Extensions.Logging;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.Login.ResetMfa
{
    public class ResetMfaVerificationCodeViewModel : BaseVerificationCodeViewModel
    {
        private readonly IResetMfaApiService _resetMfaApiService;
        private readonly ISetupMfaApiService _setupMfaApiService;

        private static readonly string SuccessResetMfaMessage = "MFA has been successfully reset";
        private static readonly string IncorrectCodeMessage = "The code is incorrect";

        public ResetMfaVerificationCodeViewModel(IViewModelContext viewModelContext,
            IResetMfaApiService resetMfaApiService,
            ISetupMfaApiService setupMfaApiService)
            : base(viewModelContext)
        {
            _resetMfaApiService = resetMfaApiService;
            _setupMfaApiService = setupMfaApiService;
        }

        /// <summary>
        /// Closes only this screen with CancellationToken.None, while the other actions pass this
        /// view model's CancellationTokenSource token.
        /// </summary>
        protected override Task BackAction() => NavigationService.Close(this, CancellationToken.None);

        protected override Task CheckCodeAction()
            => TryInvokeAsync(async () =>
                {
                    await _resetMfaApiService.ResetMfaAsync(ResetMfaDto.Create(
                            NavModel.LoginParameter.Email,
                            PinHash,
                            VerificationCode
                        ),
                        CancellationTokenSource.Token);

                    await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(
                        this,
                        new ModalLoginParameterModel
                        {
                            Message = SuccessResetMfaMessage,
                            Email = NavModel.LoginParameter.Email
                        }
                    );
                },
                new Helpers.InvokeAsyncParameter {OnException = OnException});

        /// <summary>
        /// Shared by the check and resend actions. Both attempt-limit exceptions send the user back
        /// to modal login with the exception message as an error toast and no email. Every other
        /// exception is logged and shown as an incorrect-code error on the field, including
        /// failures during resend.
        /// </summary>
        private void OnException(Exception exception)
        {
            if (exception is Common.Exceptions.AttemptsLimitExceededException ||
                exception is Common.Exceptions.VerificationCodeAttemptsExceededException)
            {
                NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(this,
                    new ModalLoginParameterModel
                    {
                        Message = exception.Message,
                        MessageType = ToastTypeEnum.Error
                    });
                return;
            }

            Log.LogError(exception, IncorrectCodeMessage);
            VerificationCode.WithError(IncorrectCodeMessage);
        }

        protected override Task ResendCodeAction()
            => TryInvokeAsync(async () =>
                {
                    // The navigation model picks the channel: email requests go out for the user
                    // in ApplicationContext, while phone requests reuse LastDigitCode from
                    // NavModel.
                    if (NavModel.IsEmailType)
                    {
                        var emailCredentials = await _setupMfaApiService.RequestVerificationCodeByEmailAsync(
                            ApplicationContext.Instance.UserName,
                            ApplicationContext.Instance.UserId,
                            CancellationTokenSource.Token);

                        PinHash = emailCredentials.PinHash;
                    }
                    else
                    {
                        PinHash = await _resetMfaApiService.VerifyPhoneNumberAsync(NavModel.LastDigitCode,
                            CancellationTokenSource.Token);
                    }
                },
                new Helpers.InvokeAsyncParameter {OnException = OnException});


        /// <summary>
        /// Sending and the enter action do nothing on this step; only checking and resending are
        /// active.
        /// </summary>
        protected override Task SendCodeAction() => Task.CompletedTask;

        protected override Task EnterAction() => Task.CompletedTask;
    }
}
