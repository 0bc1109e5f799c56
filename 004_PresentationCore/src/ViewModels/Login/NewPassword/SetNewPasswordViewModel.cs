/*
 * Handles the set-new-password screen, where the user types the password twice. The submit command
 * stays disabled until both fields hold non-blank text. On submission it first checks that the two
 * entries match, then calls the password-reset API for the current user. On success it updates
 * stored shortcut credentials and moves to an information screen whose button leads back to modal
 * login with the user's email filled in; a non-blank text returned by the API is shown there as a
 * warning description. Failures go to OnError, which either opens an information screen or shows a
 * short toast.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using Application.Services.LoginApi;
using Application.Shortcut;
using Common.Exceptions;
using Common.Validation.DataErrorValidation;
using MvvmCross.Commands;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.Login.NewPassword
{
    public class SetNewPasswordViewModel : BaseNewPasswordViewModel, IRegion
    {
        /// <summary>
        /// User-facing texts: the mismatch message goes on the confirmation field, and the pairs
        /// below become the title and description of information screens in OnError.
        /// </summary>
        private static readonly string PasswordsDontMatch = "Password and Confirm Password do not match";

        private static readonly string PasswordResetAttempts = "Password reset attempts exceeded";
        private static readonly string PasswordResetAttemptsDescription = "To reset your password, please contact your company administrator for assistance";
        private static readonly string ActiveDirectoryNotAccessible = "Active Directory not accessible";
        private static readonly string ActiveDirectoryNotAccessibleDescription = "Please contact your administrator for assistance";

        public override ValidatableObject<string> NewPassword { get; }
        public override ValidatableObject<string> ConfirmNewPassword { get; }

        public override IMvxAsyncCommand SetNewPasswordCommand { get; }

        public override IMvxAsyncCommand BackCommand { get; }

        public override bool IsUpdatePassword => false;


        public SetNewPasswordViewModel(IViewModelContext viewModelContext,
            IPasswordManagementApiService passwordManagementApiService,
            IShortcutCredentialsService shortcutCredentialsService)
            : base(viewModelContext, passwordManagementApiService, shortcutCredentialsService)
        {
            // Both fields are created with no validation rules, so their errors come only from the
            // explicit WithError calls in SetNewPasswordAction and OnError.
            NewPassword = new ValidatableObject<string>(string.Empty, Enumerable.Empty<Common.Validation.DataErrorValidation.Rules.IValidationRule<string>>());
            ConfirmNewPassword =
                new ValidatableObject<string>(string.Empty, Enumerable.Empty<Common.Validation.DataErrorValidation.Rules.IValidationRule<string>>());
            // CanSubmit gates the command; the base class re-queries it whenever either field's
            // Value changes while the view is shown.
            SetNewPasswordCommand =
                new MvxAsyncCommand(SetNewPasswordAction, CanSubmit);
            BackCommand = new MvxAsyncCommand(BackAction);
        }

        private async Task SetNewPasswordAction()
        {
            // String.Equals here is ordinal and case-sensitive, so "Secret1" and "secret1" count
            // as different and the API is not called for them.
            if (!NewPassword.Value.Equals(ConfirmNewPassword.Value))
            {
                // Clears any earlier error on the first field and puts the mismatch message only
                // on the confirmation field.
                NewPassword.WithError(null);
                ConfirmNewPassword.WithError(PasswordsDontMatch);
                return;
            }

            // Hands OnError to TryInvokeAsync as its OnException handler for failures inside the
            // lambda.
            await TryInvokeAsync(async () =>
                {
                    // ResetPasswordAsync returns a string; when it is blank the plain success
                    // model below is used, otherwise that text becomes a warning description.
                    var updatePasswordResult = await PasswordManagementApiService.ResetPasswordAsync(
                        ApplicationContext.Instance.UserId,
                        ConfirmNewPassword,
                        CancellationTokenSource.Token);

                    // Runs only after the reset call returned without throwing, so stored
                    // credentials are updated only for a password the server accepted.
                    UpdateShortcutCredentials(ApplicationContext.Instance.UserName, ConfirmNewPassword);

                    // Default success model, replaced below when the API returned text; both
                    // variants navigate to modal login with the user's email and close this screen
                    // when the user goes back.
                    var navigationParams = new InformationNavModel("Your password was successfully updated", false)
                    {
                        ButtonName = "Proceed to FenleLio",
                        DoWhenGoBack = async () =>
                        {
                            await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(
                                this,
                                new ModalLoginParameterModel
                                {
                                    Email = ApplicationContext.Instance.UserName
                                }
                            );
                        }
                    };

                    if (!string.IsNullOrWhiteSpace(updatePasswordResult))
                    {
                        navigationParams = new InformationNavModel("Your password was successfully updated",
                            updatePasswordResult, false)
                        {
                            ButtonName = "Proceed to FenleLio",
                            IsWarningDescription = true,
                            DoWhenGoBack = async () =>
                            {
                                await NavigationService
                                    .NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(
                                        this,
                                        new ModalLoginParameterModel
                                        {
                                            Email = ApplicationContext.Instance.UserName
                                        }
                                    );
                            }
                        };
                    }

                    await NavigationService
                        .Navigate<InformationViewModel, InformationNavModel>(
                            navigationParams
                        );
                },
                new InvokeAsyncParameter
                {
                    OnException = OnError
                });
        }

        private async Task BackAction()
        {
            await GoToModalLogin();
        }

        /// <summary>
        /// Only checks that both fields contain non-whitespace text. Whether they match is checked
        /// on execution, so the button is enabled for "abc" and "abd" and the mismatch appears only
        /// after tapping.
        /// </summary>
        private bool CanSubmit()
        {
            return !string.IsNullOrWhiteSpace(NewPassword.Value) && !string.IsNullOrWhiteSpace(ConfirmNewPassword.Value);
        }

        /// <summary>
        /// Two exception types lead to an information screen whose back action returns to modal
        /// login. Any other exception clears both field errors and shows its message as a warning
        /// toast for 4 seconds, passed as 4000 milliseconds.
        /// </summary>
        private void OnError(Exception ex)
        {
            switch (ex)
            {
                case SentryCommunicationException _:
                    NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(ActiveDirectoryNotAccessible,
                            ActiveDirectoryNotAccessibleDescription, false)
                        {
                           DoWhenGoBack = GoToModalLogin
                        });
                    break;
                case Common.Exceptions.AttemptsLimitExceededException _:
                    NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(PasswordResetAttempts,
                            PasswordResetAttemptsDescription, false)
                        {
                           DoWhenGoBack = GoToModalLogin
                        });
                    break;
                default:
                    NewPassword.WithError(null);
                    ConfirmNewPassword.WithError(null);
                    DialogService.ShowToast(ex.Message, ToastTypeEnum.Warning, (int)TimeSpan.FromSeconds(4).TotalMilliseconds);
                    break;
            }
        }

        /// <summary>
        /// Used by BackAction and by the information screens opened in OnError; closes this screen
        /// while opening modal login, without passing an email.
        /// </summary>
        private async Task GoToModalLogin()
        {
            await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel>(this);
        }

        /// <summary>
        /// The navigation parameter is ignored; the user id and name come from
        /// ApplicationContext.Instance.
        /// </summary>
        public override void Prepare(UpdatePasswordNavParam parameter)
        {
        }
    }
}
