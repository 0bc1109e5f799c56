/*
 * Drives a login screen that takes a password and an MFA code, signs in through IUserService, and
 * then navigates either to the post-login shell or to phone setup. The MFA code is either
 * requested from the server, which sends it by SMS or email, or received in the background by
 * MfaReceiver, which fills Mfa and runs LoginCommand by itself. Prepare must run first: it stores
 * the LoginParameter that most properties read and may prefill remembered credentials.
 * ViewAppeared and ViewDisappeared attach and detach handlers that keep the login button and code
 * field in step with the inputs. Each flow runs through TryInvokeAsync with its own exception
 * handler, which shows field errors or toasts or moves to the modal login or information screens.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Microsoft.Extensions.Logging;
using Application.Context;
using Application.Dto;
using Presentation.Core.Mvvm;
using Application.Helpers;
using Application.Services.LoginApi;
using Application.User;
using Common.Enums;
using Common.Exceptions;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Core.Helpers;
using Application;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Infrustucture.Mfa;
using Presentation.Core.ViewModels.Login.NewPassword;
using Presentation.Core.ViewModels.Login.ResetPassword;
using Presentation.Core.ViewModels.Login.ResetMfa;
using Presentation.Core.ViewModels.Login.SetupMfa;
using Presentation.Core.Services;

namespace Presentation.Core.ViewModels.Login
{
    public class LoginViewModel : BaseViewModel<LoginParameter>, IRegion
    {
        private readonly IDialogService _dialogService;

        private readonly ILoginApiService _loginApiService;
        private readonly ISetupMfaApiService _setupMfaApiService;
        private readonly IPasswordManagementApiService _passwordManagementApiService;

        /// <summary>
        /// Built in the constructor from the user service; started by StartReceiving and cancelled
        /// on login, when the MFA field loses focus, and when the view disappears.
        /// </summary>
        private readonly MfaReceiver _mfaReceiver;
        private readonly IUserService _userService;

        /// <summary>
        /// Read once, at construction, from the role in ApplicationContext, and passed on to the
        /// reset-MFA and reset-password screens.
        /// </summary>
        private readonly bool _isRegisteredAdmin;

        /// <summary>
        /// Set only by Prepare with a non-null parameter; MfaType, IsResetMfaAvailable,
        /// NeedsShowForgotPasswordButton and NeedsRememberMe read it, so they need Prepare to have
        /// run first.
        /// </summary>
        private LoginParameter _loginParameter;

        /// <summary>
        /// Filled asynchronously in Prepare; until that check finishes it stays false, and
        /// OnRequestMfaCode then does nothing for the authenticator MFA type.
        /// </summary>
        private bool _isTgAuthenticator;
        private bool _isPhoneSetup;
        private bool _rememberMe;
        private bool _isLoginButtonEnabled;
        private bool _isCodeFieldEnabled;

        static readonly string ResetPasswordInfo = "Reset Password";
        static readonly string ResetPasswordInfoDescription = "To reset password, please contact your company administrator for assistance";

        static readonly string ActiveDirectoryNotAccessible = "Active Directory not accessible";
        static readonly string ActiveDirectoryNotAccessibleDescription = "Please contact your administrator for assistance";

        static readonly string PasswordResetAttempts = "Password reset attempts exceeded";
        static readonly string PasswordResetAttemptsDescription = "To reset your password, please contact your company administrator for assistance";

        static readonly string UnableToConnectToActiveDirectory = "Unable to connect to Active Directory";

        static readonly string SmsSentMessage = "SMS has been sent";
        static readonly string EmailSentMessage = "Email has been sent";

        /// <summary>
        /// Cell count for the phone-validation step in OnResetMfa; MfaCodeSellCount is the cell
        /// count for the emailed verification code.
        /// </summary>
        static readonly int LastDigitCodeSellCount = 4;
        static readonly int MfaCodeSellCount = 6;

        public bool IsPhoneSetup
        {
            get { return _isPhoneSetup; }
            private set { SetProperty(ref _isPhoneSetup, value); }
        }

        public bool RememberMe
        {
            get { return _rememberMe; }
            set { SetProperty(ref _rememberMe, value); }
        }

        /// <summary>
        /// Written as a side effect of CanLogin, so the view sees the same state the command uses.
        /// </summary>
        public bool IsLoginButtonEnabled
        {
            get { return _isLoginButtonEnabled; }
            set { SetProperty(ref _isLoginButtonEnabled, value); }
        }

        /// <summary>
        /// Turned on when a password is entered and off when it is cleared; see
        /// ValidationPasswordOnPropertyChanged.
        /// </summary>
        public bool IsCodeFieldEnabled
        {
            get { return _isCodeFieldEnabled; }
            set { SetProperty(ref _isCodeFieldEnabled, value); }
        }

        public IMvxAsyncCommand LoginCommand { get; }

        public IMvxAsyncCommand RequestMfaCodeCommand { get; }

        public IMvxAsyncCommand<string> ChangeUserCommand { get; }

        public IMvxAsyncCommand ResetMfaCommand { get; }

        public IMvxAsyncCommand ResetPasswordCommand { get; }

        public IMvxCommand MfaLostFocusCommand { get; }

        public int MaxMfaCharacters => AppConstants.MfaLength;

        public MfaType MfaType => _loginParameter.MfaType;
        
        public bool IsResetMfaAvailable => _loginParameter.IsResetMfaAvailable;
    
        public bool NeedsShowForgotPasswordButton => _loginParameter.IsAdPasswordResetAvailable;

        public bool NeedsRememberMe => _loginParameter.IsRememberMeEnabled;

        public ValidatableObject<string> Password { get; }

        public ValidatableObject<string> Mfa { get; }

        public string Login { get; private set; }

        public LoginViewModel(IViewModelContext viewModelContext, IUserService userService, ILoginApiService loginApiService,
            ISetupMfaApiService setupMfaApiService, IPasswordManagementApiService passwordManagementApiService) :
                base(viewModelContext)
        {
            // The role is read from ApplicationContext, so it must already be set when the view
            // model is created.
            _isRegisteredAdmin = RolesHelper.IsRegisteredAdmin(ApplicationContext.Instance.UserRole);

            _loginApiService = loginApiService;
            _setupMfaApiService = setupMfaApiService;
            _passwordManagementApiService = passwordManagementApiService;
            _userService = userService;

            _dialogService = viewModelContext.DialogService;

            _mfaReceiver = new MfaReceiver(_userService);

            Login = string.Empty;

            Password = new ValidatableObject<string>(string.Empty, new ValueRequiredValidation());

            // All three rules apply to the code: it must be present, it is checked against a
            // digits pattern, and it must have at least AppConstants.MfaLength characters.
            Mfa = new ValidatableObject<string>(string.Empty, new ValueRequiredValidation(),
                new RegexValidation("([0-9][0-9]*)") { ValidationMessage = "Numbers only" },
                new MinLengthValidation(AppConstants.MfaLength) { ValidationMessage = "Please enter 6 digits" });

            // CanLogin is the can-execute check, and it is re-evaluated whenever the Password or
            // Mfa handlers raise CanExecuteChanged.
            LoginCommand = new MvxAsyncCommand(OnLogin, CanLogin);
            RequestMfaCodeCommand = new MvxAsyncCommand(OnRequestMfaCode);
            ChangeUserCommand = new MvxAsyncCommand<string>(OnChangeUser);
            ResetMfaCommand = new MvxAsyncCommand(OnResetMfa);
            ResetPasswordCommand = new MvxAsyncCommand(OnResetPassword);
            MfaLostFocusCommand = new MvxCommand(OnMfaLostFocus);

            Log.LogInformation("Initialized");
        }

        Task OnLogin()
        {
            // The || stops early, so when the password fails validation the Mfa field is not
            // validated and shows no error on this attempt.
            if (!Password.Validate() || !Mfa.Validate())
            {
                return Task.CompletedTask;
            }

            return TryInvokeAsync(async () =>
            {
                // Stops any background receiving started by StartReceiving before the credentials
                // are sent.
                _mfaReceiver.Cancel();

                await _userService.LoginUserAsync(new LoginModel
                    {
                        UserName = Login,
                        Password = Password.Value,
                        UserMfa = Mfa.Value,
                        RememberMe = RememberMe
                    },
                    CancellationTokenSource.Token);

                // A user who has set up a phone, or whose MFA type is Email, goes straight to the
                // shell; anyone else is sent into the first step of the phone setup flow, which
                // carries the login parameter along.
                if (IsPhoneSetup || MfaType == MfaType.Email)
                {
                    await NavigationService.Navigate<PostLoginShellViewModel>();
                }
                else
                {
                    await NavigationService.Navigate<SetupPhoneViewModel, SetupPhoneNavModel>(
                        new SetupPhoneNavModel(
                            isAddOptionFlow: false,
                            isFirstStep: true,
                            viewState: SetupPhoneViewState.ShowStep,
                            verificationCodeViewState: EnterVerificationCodeStepViewState.SecondStep,
                            loginParameter: _loginParameter));
                }
            },
                new InvokeAsyncParameter
                {
                    OnException = OnLoginException
                }
            );
        }

        bool CanLogin()
        {
            // All three conditions must hold. For example, with a password entered and an Mfa
            // value one character shorter than AppConstants.MfaLength, the result is false and the
            // button is disabled.
            IsLoginButtonEnabled = !string.IsNullOrWhiteSpace(Password.Value) && !string.IsNullOrWhiteSpace(Mfa.Value) && Mfa.Value.Length == AppConstants.MfaLength;

            return IsLoginButtonEnabled;
        }

        Task OnRequestMfaCode()
        {
            return TryInvokeAsync(async () =>
                {
                    // For this MFA type no code is requested from the server. The code is received
                    // in the background, and only when Prepare's check set _isTgAuthenticator.
                    if (MfaType == MfaType.GalsaNexAuthenticator)
                    {
                        if (!_isTgAuthenticator)
                        {
                            return;
                        }

                        await StartReceiving();
                    }
                    else
                    {
                        // Any type other than Sms that reaches this branch gets the email toast
                        // text.
                        await _userService.RequestMfaCodeAsync(ApplicationContext.Instance.UserId);

                        _dialogService.ShowToast(
                            MfaType == MfaType.Sms ? SmsSentMessage : EmailSentMessage,
                            ToastTypeEnum.Success, 2000);
                    }
                },
                new InvokeAsyncParameter
                {
                    UseBusyState = false,
                    OnException = OnReceiveMfaFailed
                });
        }

        /// <summary>
        /// Handles failures from OnRequestMfaCode. The two attempt-limit cases close this screen
        /// and show the modal login, and only the verification-attempts case passes Login as Email.
        /// An API response error is shown on the Mfa field. Any exception matching none of these
        /// cases gets no handling in this method.
        /// </summary>
        void OnReceiveMfaFailed(Exception ex)
        {
            switch (ex)
            {
                case RapidRequestException _:
                    NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(this,
                        new ModalLoginParameterModel()
                        {
                            Message = ex.Message,
                            MessageType = ToastTypeEnum.Error
                        });

                    break;

                case VerificationCodeAttemptsExceededException _:
                    NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(this,
                        new ModalLoginParameterModel()
                        {
                            Message = ex.Message,
                            MessageType = ToastTypeEnum.Error,
                            Email = Login
                        });

                    break;

                case ApiResponseException _:
                    Mfa.WithError(ex.Message);

                    break;
            }
        }

        async Task StartReceiving()
        {
            // Each received code is written to Mfa on the main thread. The continuation runs on
            // the current synchronization context, so the dialog and LoginCommand calls inside it
            // run there too. Awaiting the ContinueWith result waits for that continuation as well.
            await _mfaReceiver.StartAsync(ApplicationContext.Instance.UserId, code => InvokeOnMainThread(() => Mfa.Value = code), AppConstants.MfaRequestTimeout)
                .ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            // A failed receive shows the inner exception's message on the Mfa
                            // field and skips the status switch.
                            Mfa.WithError(task.Exception?.InnerException?.Message);

                            return;
                        }

                        switch (task.Result)
                        {
                            case MfaReceiver.Status.Completed:
                                // CanExecute runs CanLogin, so a completed receive logs in only if
                                // the password is present and the received code has exactly
                                // AppConstants.MfaLength characters.
                                if (LoginCommand.CanExecute())
                                {
                                    LoginCommand.Execute();
                                }
                                break;

                            case MfaReceiver.Status.Timeout:
                                _dialogService.ShowAlert("Error", "Cannot receive authentication code.", "Ok");
                                break;

                                // in other cases just ignore a result
                        }
                    },
                    TaskScheduler.FromCurrentSynchronizationContext()
                );
        }

        async Task OnChangeUser(string message)
        {
            // Closes this screen and opens the modal login with the given message as a warning,
            // prefilling Email from the current Login.
            await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(this,
                new ModalLoginParameterModel()
                {
                    Message = message,
                    Email = Login,
                    MessageType = ToastTypeEnum.Warning
                });
        }

        async Task OnResetMfa()
        {
            // HasFlag means a MfaType value that includes the Email flag takes the email path,
            // even when it also includes other flags.
            if (MfaType.HasFlag(MfaType.Email))
            {
                await TryInvokeAsync(async () =>
                {
                    // The server sends a code by email and returns a pin hash and a masked
                    // address. Both go to the verification screen, which shows MfaCodeSellCount
                    // cells, a timer and contact info.
                    var dto = await _setupMfaApiService.RequestVerificationCodeByEmailAsync(
                        ApplicationContext.Instance.UserName,
                        ApplicationContext.Instance.UserId);

                    _dialogService.ShowToast(EmailSentMessage, ToastTypeEnum.Success, 2000);

                    await NavigationService.Navigate<ResetMfaVerificationCodeViewModel, EnterVerificationCodeNavModel>(
                        new EnterVerificationCodeNavModel(
                            _loginParameter,
                            dto.PinHash,
                            new EnterVerificationCodeViewConfig(
                                EnterVerificationCodeStepViewState.NoneStep,
                                "Reset Your MFA",
                                dto.EmailMask,
                                MfaCodeSellCount,
                                isVerificationCode: true)
                            {
                                IsRegisteredAdmin = _isRegisteredAdmin,
                                IsEmail = true
                            }
                                .ShowTimer()
                                .ShowContact()));
                },
                new InvokeAsyncParameter
                {
                    OnException = OnResetMfaByEmailException
                });
            }
            else
            {
                // Without email, reset starts by validating the phone. No pin hash is passed, and
                // the first step shows LastDigitCodeSellCount cells with the masked phone number,
                // marked as not a verification code.
                await NavigationService.Navigate<VerifyPhoneViewModel, EnterVerificationCodeNavModel>(
                    new EnterVerificationCodeNavModel(
                        _loginParameter,
                        string.Empty,
                        new EnterVerificationCodeViewConfig(
                            EnterVerificationCodeStepViewState.FirstStep,
                            "Validate Your Phone",
                            _loginParameter.PhoneMask,
                            LastDigitCodeSellCount,
                            isVerificationCode: false)
                        {
                            IsRegisteredAdmin = _isRegisteredAdmin
                        }
                            .ShowButton()
                            .ShowContact()
                            .EnableExtendedDescription()));
            }
        }

        /// <summary>
        /// Handles failures from the email reset path. Both attempt-limit exceptions close this
        /// screen and open the modal login with the error and the parameter's Email. Other
        /// exceptions get no handling in this method.
        /// </summary>
        void OnResetMfaByEmailException(Exception exception)
        {
            switch (exception)
            {
                case VerificationCodeAttemptsExceededException _:
                case AttemptsLimitExceededException _:
                    NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(
                        this,
                        new ModalLoginParameterModel()
                        {
                            Message = exception.Message,
                            Email = _loginParameter.Email,
                            MessageType = ToastTypeEnum.Error
                        });

                    break;
            }
        }

        Task OnResetPassword()
        {
            return TryInvokeAsync(async () =>
            {
                var resetPasswordOptions = await _passwordManagementApiService.GetResetPasswordOptionsAsync(ApplicationContext.Instance.UserId);

                // The options returned by the server become the navigation model; its Permissions
                // list decides which screen follows.
                var parameter = new ResetPasswordNavModel().InitResetPasswordNavParams(resetPasswordOptions);

                parameter.IsRegisteredAdmin = _isRegisteredAdmin;

                // If there no options for reset password, then show message to apply on Admin
                if (parameter.Permissions.Count < 1)
                {
                    // The information screen's back action goes through
                    // BackNavigationAfterInformationView, which returns to the modal login instead
                    // of to this screen.
                    await NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(ResetPasswordInfo, ResetPasswordInfoDescription){ DoWhenGoBack = BackNavigationAfterInformationView });
                    return;
                }

                await NavigationService.Navigate<PasswordOptionsViewModel, ResetPasswordNavModel>(parameter);
            },
                new InvokeAsyncParameter
                {
                    OnException = OnResetPassException
                });
        }

        void OnMfaLostFocus()
        {
            _mfaReceiver.Cancel();
        }

        /// <summary>
        /// Handles login failures. An expired password moves to the update-password screen with the
        /// current Password object and login parameter. A bad password or a bad MFA code marks only
        /// the matching field. Any exception not listed shows its message on Mfa and calls
        /// Password.WithError with null.
        /// </summary>
        async void OnLoginException(Exception exception)
        {
            switch (exception)
            {
                case PasswordExpiredException _:
                    await NavigationService.Navigate<UpdatePasswordViewModel, UpdatePasswordNavParam>(
                        new UpdatePasswordNavParam()
                        {
                            OldPassword = Password,
                            LoginNavigationParameter = _loginParameter
                        });
                    break;

                case AttemptsLimitExceededException _:
                    // Login is cleared before OnChangeUser runs, so the modal login opened there
                    // receives an empty Email.
                    Login = string.Empty;

                    await OnChangeUser(exception.Message);

                    break;

                case UnableToConnectToActiveDirectoryException _:
                {
                    _dialogService.ShowToast(UnableToConnectToActiveDirectory, ToastTypeEnum.Warning, 2000);

                    Log.LogError(exception, "");
                }
                    break;

                case LimitedAccessException _:
                {
                    _dialogService.ShowToast(exception.Message, ToastTypeEnum.Error, 2000);

                    Log.LogError(exception, "");
                }
                    break;

                // The when filter lets only the BadPassword and BadMfa types in here; other
                // NotValidUserInputException values fall through to default.
                case NotValidUserInputException e when e.LoginErrorType == LoginErrorType.BadPassword || e.LoginErrorType == LoginErrorType.BadMfa:
                {
                    switch (e.LoginErrorType)
                    {
                        case LoginErrorType.BadPassword:
                            Password.WithError(e.Message);
                            Log.LogWarning(e, "");
                            break;
                        case LoginErrorType.BadMfa:
                            Mfa.WithError(e.Message);
                            Log.LogWarning(e, "");
                            break;
                    }
                }
                    break;

                default:
                    Mfa.WithError(exception.Message);
                    Password.WithError(null);
                    Log.LogError(exception, "");
                    break;
            }
        }

        /// <summary>
        /// Handles failures from OnResetPassword. The first two cases open an information screen
        /// whose back action returns to the modal login. Anything else is shown as an error toast.
        /// </summary>
        void OnResetPassException(Exception ex)
        {
            switch (ex)
            {
                case SentryCommunicationException _:
                    NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(ActiveDirectoryNotAccessible, ActiveDirectoryNotAccessibleDescription){ DoWhenGoBack = BackNavigationAfterInformationView });
                    break;

                case AttemptsLimitExceededException _:
                    NavigationService.Navigate<InformationViewModel, InformationNavModel>(
                        new InformationNavModel(PasswordResetAttempts, PasswordResetAttemptsDescription){ DoWhenGoBack = BackNavigationAfterInformationView });
                    break;

                default:
                    _dialogService.ShowToast(ex.Message, ToastTypeEnum.Error, 2000);
                    break;
            }
        }

        private Task BackNavigationAfterInformationView()
        {
            // Used as DoWhenGoBack by every information screen opened here, so leaving one of them
            // closes this login view and opens the modal login.
            return NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel>(this);
        }

        public override async void Prepare(LoginParameter parameter)
        {
            // A null parameter leaves _loginParameter unset, along with Login, IsPhoneSetup and
            // the authenticator check.
            if (parameter == null)
            {
                return;
            }

            IsPhoneSetup = parameter.IsPhoneSetup;

            _loginParameter = parameter;

            // Remembered credentials are used only when remember-me is enabled in the parameter.
            // Otherwise Login comes from the parameter's Email and the password is left as it is.
            if (_loginParameter.Credentials != null && NeedsRememberMe)
            {
                Login = _loginParameter.Credentials.Username;
                // Setting Password.Value before ViewAppeared subscribes the handlers means
                // ValidationPasswordOnPropertyChanged does not run for this prefill.
                Password.Value = _loginParameter.Credentials.Password;
                RememberMe = true;
            }
            else
            {
                Login = _loginParameter.Email;
            }

            // The check uses the Login chosen above and runs without the busy state. Until it
            // completes, _isTgAuthenticator stays false.
            await TryInvokeAsync(async () => { _isTgAuthenticator = await _loginApiService.CheckIfMfaSetupWithTGAuthenticatorAsync(Login); },
                new InvokeAsyncParameter {UseBusyState = false});
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Subscribed here and removed in ViewDisappeared, so the handlers react only while the
            // view is shown and are not attached twice after a reappear.
            Password.PropertyChanged += ValidationPasswordOnPropertyChanged;
            Mfa.PropertyChanged += ValidationMfaOnPropertyChanged;

            Log.LogInformation("Appeared");
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            Password.PropertyChanged -= ValidationPasswordOnPropertyChanged;
            Mfa.PropertyChanged -= ValidationMfaOnPropertyChanged;

            // Clearing both inputs on disappear keeps the password and code from persisting into
            // the next appearance; the receiver is cancelled for the same lifetime.
            Password.Clear();
            Mfa.Clear();

            _mfaReceiver.Cancel();

            Log.LogInformation("Disappeared");
        }

        void ValidationPasswordOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Raised for every Password property change, not only Value, so the login button state
            // is refreshed even when only validation state changes.
            LoginCommand.RaiseCanExecuteChanged();

            if (e.PropertyName != nameof(Password.Value)) return;

            // An empty or whitespace password clears the code, disables the code field and marks
            // the password as required. Any other value turns the code field back on if it was
            // off.
            if (string.IsNullOrWhiteSpace(Password))
            {
                Mfa.Clear();

                IsCodeFieldEnabled = false;

                Password.WithError("Password field is required");
            }
            else
            {
                if (!IsCodeFieldEnabled)
                {
                    IsCodeFieldEnabled = true;
                }
            }
        }

        void ValidationMfaOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the value itself re-evaluates LoginCommand; changes to the field's
            // other properties are ignored.
            if (e.PropertyName == nameof(Mfa.Value))
            {
                LoginCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
