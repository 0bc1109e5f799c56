/*
 * Screen for setting a new password when the user must replace the current one. Prepare stores the
 * navigation parameter holding the old password and login details, which the submit command needs.
 * Submitting checks that both fields match, changes the password through the API and updates
 * shortcut credentials. On success it signs the user into ApplicationContext with the new
 * password, reloads user info and clears stored credentials. It then sends the user on to phone
 * setup, MFA setup or the post-login shell.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using Application.Services.Credentials;
using Application.Services.LoginApi;
using Application.Shortcut;
using Domain.User;
using MvvmCross.Commands;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Login.ResetPassword;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.ViewModels.PostLogin;
using DataErrorValidation = Common.Validation.DataErrorValidation;

namespace Presentation.Core.ViewModels.Login.NewPassword
{
    public class UpdatePasswordViewModel
        : BaseNewPasswordViewModel<UpdatePasswordNavParam>, IRegion, ICloseStackViewModel
    {
        /// <summary>
        /// Error placed on the confirmation field when the two entries differ; the next constant is
        /// the success toast text.
        /// </summary>
        private static readonly string PasswordsDontMatch = "Password and Confirm Password do not match";
        private static readonly string SuccessfullyUpdate = "Your password was successfully updated";
        private readonly ILoginApiService _loginApiService;
        private readonly ICredentialsManager _credentialsManager;
        private readonly ILoginManagerService _loginManagerService;
        /// <summary>
        /// Set in Prepare; the command handlers read it, so Prepare must run before them.
        /// </summary>
        private UpdatePasswordNavParam _updatePasswordNavigationParams;

        public override DataErrorValidation.ValidatableObject<string> NewPassword { get; }

        public override DataErrorValidation.ValidatableObject<string> ConfirmNewPassword { get; }

        public override IMvxAsyncCommand SetNewPasswordCommand { get; }

        public override IMvxAsyncCommand BackCommand { get; }

        public override bool IsUpdatePassword => true;

        public UpdatePasswordViewModel(IViewModelContext viewModelContext,
                                       ILoginApiService loginApiService,
                                       IPasswordManagementApiService passwordManagementApiService,
                                       ICredentialsManager credentialsManager,
                                       ILoginManagerService loginManagerService,
                                       IShortcutCredentialsService shortcutCredentialsService)
            : base(viewModelContext, passwordManagementApiService, shortcutCredentialsService)
        {
            _loginApiService = loginApiService;
            _credentialsManager = credentialsManager;
            _loginManagerService = loginManagerService;
            // No validation rules are attached; CanSubmit and the match check in
            // SetNewPasswordAction are the only checks.
            NewPassword = new DataErrorValidation.ValidatableObject<string>(string.Empty, Enumerable.Empty<DataErrorValidation.Rules.IValidationRule<string>>());
            ConfirmNewPassword = new DataErrorValidation.ValidatableObject<string>(string.Empty, Enumerable.Empty<DataErrorValidation.Rules.IValidationRule<string>>());
            SetNewPasswordCommand = new MvxAsyncCommand(SetNewPasswordAction, CanSubmit);
            BackCommand = new MvxAsyncCommand(BackAction);
        }

        private async Task SetNewPasswordAction()
        {
            // Ordinal, case-sensitive comparison. A mismatch clears the new-password error, flags
            // the confirmation field and skips the API call.
            if (!NewPassword.Value.Equals(ConfirmNewPassword.Value))
            {
                NewPassword.WithError(null);
                ConfirmNewPassword.WithError(PasswordsDontMatch);
                return;
            }

            // The password change and shortcut update run inside TryInvokeAsync, which receives
            // the error and success handlers through InvokeAsyncParameter.
            await TryInvokeAsync(async () =>
            {
                await PasswordManagementApiService.ChangePasswordAsync(ApplicationContext.Instance.UserId, _updatePasswordNavigationParams.OldPassword, ConfirmNewPassword, CancellationTokenSource.Token);
                UpdateShortcutCredentials(ApplicationContext.Instance.UserName, ConfirmNewPassword);
            },
                new InvokeAsyncParameter
                {
                    OnException = OnErrorUpdate,
                    OnSuccess = async () =>
                    {
                        await OnSuccessUpdate();
                    }
                });
        }

        private async Task BackAction()
        {
            await NavigationService.Close(this);
        }

        private void OnErrorUpdate(Exception ex)
        {
            NewPassword.WithError(null);
            ConfirmNewPassword.WithError(null);

            // The exception message is shown for 4000 ms.
            DialogService.ShowToast(ex.Message, ToastTypeEnum.Warning, (int)TimeSpan.FromSeconds(4).TotalMilliseconds);
        }

        private async Task OnSuccessUpdate()
        {
            // LoginUser runs first, so ApplicationContext holds the new password and fresh user
            // info before the phone-setup flag is read below.
            await LoginUser();

            // May rerun sign-in from the stored login if its result was cleared.
            var signInResult = await _loginManagerService.GetSignInResult();
            var loginParameter = new LoginParameter
            {
                Email = _updatePasswordNavigationParams.LoginNavigationParameter.Email,
                Credentials = _credentialsManager.GetCredentialsForUser(_updatePasswordNavigationParams.LoginNavigationParameter.Email),
                PhoneMask = signInResult.PhoneMask,
                IsMfaPinSetup = signInResult.IsMfaPinSetup,
                IsMfaEnabled = signInResult.IsMfaEnabled,
                IsAdPasswordResetAvailable = signInResult.IsAdPasswordResetAvailable,
                IsPhoneSetup = signInResult.IsPhoneSetup,
                EmailMask = signInResult.EmailMask,
                MfaType = signInResult.MfaType,
                IsResetMfaAvailable = signInResult.IsResetMfaAvailable,
                IsRememberMeEnabled = signInResult.IsRememberMeEnabled
            };

            DialogService.ShowToast(SuccessfullyUpdate, ToastTypeEnum.Success, 2000);

            // Stored credentials are removed only after loginParameter has read them.
            _credentialsManager.RemoveUserCredentials();

            // Phone setup takes priority. MFA options follow only when the navigation parameter
            // reports MFA enabled without a PIN, and everyone else reaches the post-login shell.
            if (ApplicationContext.Instance.UserInfo.ShouldSetupPhoneForPasswordReset)
            {
                await NavigationService.Navigate<AddResetPasswordOptionViewModel, SetupPhoneNavModel>(
                    new SetupPhoneNavModel(isAddOptionFlow: true,
                                           isFirstStep: true,
                                           viewState: Helpers.SetupPhoneViewState.ShowAll,
                                           verificationCodeViewState: Helpers.EnterVerificationCodeStepViewState.FirstStep,
                                           loginParameter: loginParameter));
            }
            else if (!_updatePasswordNavigationParams.LoginNavigationParameter.IsMfaPinSetup && _updatePasswordNavigationParams.LoginNavigationParameter.IsMfaEnabled)
            {
                // IsAdEmailSetup is true when the sign-in result carries a non-blank email mask.
                await NavigationService.Navigate<SetupMfa.MfaOptionsViewModel, MfaOptionsNavModel>(new MfaOptionsNavModel
                {
                    IsAdEmailSetup = !string.IsNullOrWhiteSpace(loginParameter.EmailMask),
                    LoginParameter = loginParameter
                });
            }
            else
            {
                await NavigationService.Navigate<PostLoginShellViewModel>();
            }
        }

        private async Task LoginUser()
        {
            // The user id and role come from ApplicationContext, while the name is the email from
            // the navigation parameter.
            var userModel = new UserModel
            {
                UserId = ApplicationContext.Instance.UserId,
                UserName = _updatePasswordNavigationParams.LoginNavigationParameter.Email,
            };
            userModel.SetRole(ApplicationContext.Instance.UserRole);
            userModel.LoginUser();

            ApplicationContext.Instance.UserName = userModel.UserName;
            ApplicationContext.Instance.Password = ConfirmNewPassword;

            // User info is fetched inside TryInvokeAsync; if that call fails, UserInfo keeps its
            // previous value.
            await TryInvokeAsync(async () =>
            {
                ApplicationContext.Instance.UserInfo = await _loginApiService.GetUserInfoAsync(CancellationTokenSource.Token);
            });
        }

        private bool CanSubmit()
        {
            // Both fields must hold non-whitespace text, so "  " disables the command.
            return !string.IsNullOrWhiteSpace(NewPassword.Value)
                   && !string.IsNullOrWhiteSpace(ConfirmNewPassword.Value);
        }

        public override void Prepare(UpdatePasswordNavParam parameter)
        {
            _updatePasswordNavigationParams = parameter;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Registers this screen in the navigation service's close stack each time it appears.
            NavigationService.SaveToCloseStack(this);
        }
    }
}
