/*
 * Drives the password step of sign-in for a user whose login name is already known. Prepare fills
 * Login, and possibly a remembered password, from the LoginParameter; the view binds Password and
 * RememberMe; LoginCommand sends them to the user service. After a successful sign-in, control
 * goes to phone setup for password reset first if required, else to MFA option selection, else to
 * the post-login shell. Failures are routed by exception type to an update-password screen, back
 * to the modal email login, a toast, or an inline error on Password. ResetPasswordCommand fetches
 * reset options and opens either the options screen or an information page.
 */
using System;
using System.Threading.Tasks;
using Application;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Application.Services.LoginApi;
using Application.User;
using Common.Enums;
using Common.Exceptions;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Login.NewPassword;
using Presentation.Core.ViewModels.Login.ResetPassword;
using Presentation.Core.ViewModels.Login.SetupMfa;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.ViewModels.PostLogin;

namespace Presentation.Core.ViewModels.Login
{
    public class LoginWithoutMfaViewModel : BaseViewModel<LoginParameter>, IRegion
    {
        /// <summary>
        /// These strings are the titles and descriptions for the information pages and toasts shown
        /// by the login and reset-password exception handlers below.
        /// </summary>
        private static readonly string ResetPasswordInfo = "Reset Password";

        private static readonly string ResetPasswordInfoDescription =
            "To reset password, please contact your company administrator for assistance";

        private static readonly string ActiveDirectoryNotAccessible =
            "Active Directory not accessible";

        private static readonly string ActiveDirectoryNotAccessibleDescription =
            "Please contact your administrator for assistance";

        private static readonly string PasswordResetAttempts = "Password reset attempts exceeded";

        private static readonly string PasswordResetAttemptsDescription =
            "To reset your password, please contact your company administrator for assistance";

        private static readonly string UnableToConnectToActiveDirectory =
            "Unable to connect to Active Directory";

        private readonly IUserService _userService;
        private readonly IDialogService _dialogService;
        private readonly IPasswordManagementApiService _passwordManagementApiService;

        /// <summary>
        /// Set only when Prepare receives a non-null parameter. The Needs* properties read it
        /// directly, so they depend on Prepare having run with one.
        /// </summary>
        private LoginParameter _loginParameter;
        private bool _rememberMe;

        public bool RememberMe
        {
            get => _rememberMe;
            set => SetProperty(ref _rememberMe, value);
        }

        public IMvxAsyncCommand LoginCommand { get; }
        public IMvxAsyncCommand<string> ChangeUserCommand { get; }
        public IMvxAsyncCommand ResetPasswordCommand { get; }
        public ValidatableObject<string> Password { get; }
        public string Login { get; private set; }

        /// <summary>
        /// Decides whether the view offers the reset-password entry point, taken as-is from the
        /// navigation parameter.
        /// </summary>
        public bool NeedsShowResetPassword => _loginParameter.IsAdPasswordResetAvailable;

        /// <summary>
        /// True only when MFA is enabled and no MFA PIN exists yet. For example, IsMfaEnabled true
        /// with IsMfaPinSetup false gives true and OnLogin opens MFA options; with a PIN already
        /// set up it gives false and OnLogin goes to the shell.
        /// </summary>
        public bool NeedsSetupMfa => _loginParameter.IsMfaEnabled && !_loginParameter.IsMfaPinSetup;

        public bool NeedsRememberMe => _loginParameter.IsRememberMeEnabled;

        public LoginWithoutMfaViewModel(IViewModelContext viewModelContext, IUserService userService, IPasswordManagementApiService passwordManagementApiService) : base(viewModelContext)
        {
            _userService = userService;
            _dialogService = viewModelContext.DialogService;
            _passwordManagementApiService = passwordManagementApiService;

            // CanLogin gates the command on a non-blank password. The command is not re-queried on
            // its own, so RaiseCanExecuteChanged is called here and from OnLoginValueChanged.
            LoginCommand = new MvxAsyncCommand(OnLogin, CanLogin);
            ChangeUserCommand = new MvxAsyncCommand<string>(OnChangeUserAsync);
            ResetPasswordCommand = new MvxAsyncCommand(ResetPasswordAction);

            Login = string.Empty;
            // Password carries only a required-value rule; the login name has no validation on
            // this screen.
            Password = new ValidatableObject<string>(string.Empty, new IValidationRule<string>[]
                {
                    new ValueRequiredValidation()
                }
            );

            // Password starts empty, so this first refresh leaves the command disabled.
            LoginCommand.RaiseCanExecuteChanged();

            Log.LogInformation("Initialized");
        }

        private async Task OnLogin()
        {
            // A failed required-value check returns before any service call.
            if (!Password.Validate())
            {
                return;
            }

            // OnLoginException is set as the OnException handler for everything in this body,
            // including the navigations.
            await TryInvokeAsync(async () =>
            {
                // The request combines the shown login, the current password text and the
                // RememberMe flag. The view model's cancellation token lets the call be cancelled.
                await _userService.LoginUserAsync(new LoginModel
                {
                    UserName = Login,
                    Password = Password.Value,
                    RememberMe = RememberMe
                }, CancellationTokenSource.Token);

                // This check comes first and reads the user info that the sign-in has just stored
                // in ApplicationContext. A user who must add a phone for password reset goes there
                // with every option shown, even when MFA also needs setup.
                if (ApplicationContext.Instance.UserInfo.ShouldSetupPhoneForPasswordReset)
                {
                    await NavigationService.Navigate<AddResetPasswordOptionViewModel, SetupPhoneNavModel>(
                        new SetupPhoneNavModel(true, true, SetupPhoneViewState.ShowAll, EnterVerificationCodeStepViewState.FirstStep,
                            _loginParameter));

                    return;
                }

                if (NeedsSetupMfa)
                {
                    // The email MFA option is offered only when the parameter carries a non-blank
                    // email mask.
                    await NavigationService.Navigate<MfaOptionsViewModel, MfaOptionsNavModel>(
                        new MfaOptionsNavModel
                        {
                            IsAdEmailSetup = !string.IsNullOrWhiteSpace(_loginParameter.EmailMask),
                            LoginParameter = _loginParameter
                        });
                }
                else
                {
                    await NavigationService.Navigate<PostLoginShellViewModel>();
                }
            }, new InvokeAsyncParameter {OnException = OnLoginException});
        }

        private bool CanLogin()
        {
            // A whitespace-only password keeps the command disabled, just like an empty one.
            return !string.IsNullOrWhiteSpace(Password.Value);
        }

        /// <summary>
        /// It is async void so it can serve as the exception callback and still await navigation.
        /// Its awaits finish after the caller has moved on.
        /// </summary>
        private async void OnLoginException(Exception exception)
        {
            switch (exception)
            {
                case PasswordExpiredException _:
                    // An expired password opens the update screen. That screen receives the whole
                    // Password object as the old password, along with the original login
                    // parameter.
                    await NavigationService.Navigate<UpdatePasswordViewModel, UpdatePasswordNavParam>(
                        new UpdatePasswordNavParam
                        {
                            OldPassword = Password,
                            LoginNavigationParameter = _loginParameter
                        });
                    break;
                case AttemptsLimitExceededException _:
                    // Login is cleared before switching users, so the modal login opens with an
                    // empty email and the exception message as a warning toast.
                    Login = string.Empty;
                    await OnChangeUserAsync(exception.Message);
                    break;
                case UnableToConnectToActiveDirectoryException _:
                    _dialogService.ShowToast(UnableToConnectToActiveDirectory, ToastTypeEnum.Warning);
                    Log.LogWarning(exception, "");
                    break;
                case LimitedAccessException _:
                    _dialogService.ShowToast(exception.Message, ToastTypeEnum.Error);
                    Log.LogWarning(exception, "");
                    break;
                default:
                    // Any other failure is shown as a validation error under the password field.
                    Password.WithError(exception.Message);
                    Log.LogError(exception, "");
                    break;
            }
        }

        /// <summary>
        /// Replaces this screen with the modal email-entry login, carrying the current Login as the
        /// email and the given message as a warning. Both ChangeUserCommand and the attempts-limit
        /// case use it.
        /// </summary>
        private async Task OnChangeUserAsync(string message)
        {
            await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(
                viewModelToClose: this, new ModalLoginParameterModel()
                {
                    Message = message,
                    Email = Login,
                    MessageType = ToastTypeEnum.Warning
                }
            );
        }

        private Task ResetPasswordAction()
        {
            return TryInvokeAsync(async () =>
            {
                // Reset options are fetched for the application's current user id and turned into
                // the navigation model. The model is then marked with whether the current role is
                // a registered admin.
                ResetPasswordOptionsDto resetPasswordOptions =
                    await _passwordManagementApiService.GetResetPasswordOptionsAsync(
                        ApplicationContext.Instance.UserId);
                ResetPasswordNavModel navigateModel = new ResetPasswordNavModel().InitResetPasswordNavParams(resetPasswordOptions);
                navigateModel.IsRegisteredAdmin = RolesHelper.IsRegisteredAdmin(ApplicationContext.Instance.UserRole);

                // No reset permissions means the user cannot reset by themselves; an information
                // page is shown, and leaving it also closes this screen for sign-in.
                if (navigateModel.Permissions.Count < 1)
                {
                    await NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(ResetPasswordInfo, ResetPasswordInfoDescription)
                        {
                            DoWhenGoBack = () => NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel>(this)
                        });
                    return;
                }

                // With at least one reset permission, the options screen handles the reset.
                await NavigationService
                    .Navigate<PasswordOptionsViewModel, ResetPasswordNavModel>(navigateModel);
            }, new InvokeAsyncParameter { OnException = OnResetPassException });
        }

        /// <summary>
        /// Both special cases show an information page whose back action reopens this screen with
        /// the same _loginParameter; any other failure only shows an error toast. The method is not
        /// async, so those navigations are started without being awaited.
        /// </summary>
        private void OnResetPassException(Exception ex)
        {
            switch (ex)
            {
                case SentryCommunicationException _:
                    NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(ActiveDirectoryNotAccessible, ActiveDirectoryNotAccessibleDescription)
                        {
                            DoWhenGoBack = async () => { await NavigationService.Navigate<LoginWithoutMfaViewModel, LoginParameter>(_loginParameter); }
                        });
                    break;
                case AttemptsLimitExceededException _:
                    NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(PasswordResetAttempts, PasswordResetAttemptsDescription)
                        {
                            DoWhenGoBack = async () => { await NavigationService.Navigate<LoginWithoutMfaViewModel, LoginParameter>(_loginParameter); }
                        });
                    break;
                default:
                    _dialogService.ShowToast(ex.Message, ToastTypeEnum.Error);
                    break;
            }
        }

        public override void Prepare(LoginParameter loginParameter)
        {
            // A null parameter leaves _loginParameter unset and Login empty.
            if (loginParameter == null)
            {
                return;
            }

            _loginParameter = loginParameter;

            // Remembered credentials are used only when the remember-me feature is enabled;
            // otherwise the email from the parameter is shown and RememberMe keeps its current
            // value.
            if (_loginParameter.Credentials != null && NeedsRememberMe)
            {
                Login = _loginParameter.Credentials.Username;
                // Filling the remembered password here happens before ViewAppeared attaches the
                // change handler.
                Password.Value = _loginParameter.Credentials.Password;
                RememberMe = true;
            }
            else
            {
                // Without usable remembered credentials, only the email from the parameter is
                // shown and the password stays as it is.
                Login = _loginParameter.Email;
            }
        }


        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Attached on every appearance and detached in ViewDisappeared, so the handler is
            // registered once while the view is visible.
            Password.PropertyChanged += OnLoginValueChanged;

            Log.LogInformation("Appeared");
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Password.PropertyChanged -= OnLoginValueChanged;
            // The password is wiped when the view leaves, so it does not survive a return to this
            // screen. This runs after unsubscribing, so the wipe does not refresh the command.
            Password.Value = string.Empty;

            Log.LogInformation("Disappeared");
        }

        private void OnLoginValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only changes to Value refresh the command; other property notifications, such as
            // errors, are ignored.
            if (args.PropertyName == nameof(ValidatableObject<string>.Value))
            {
                LoginCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
