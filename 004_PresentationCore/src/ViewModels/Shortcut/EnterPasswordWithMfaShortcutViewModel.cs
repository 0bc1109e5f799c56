/*
 * Asks for a password and a one-time MFA code for a shortcut login, checks both against the
 * shortcut's trusted device ID, and closes with a ShortcutViewModelResult describing the outcome.
 * Prepare captures the context, login and MFA type, and starts an asynchronous check of whether
 * the login uses the TG authenticator. The code is either requested by SMS or email through the
 * user service, or, for TOTP with that authenticator, received by MfaReceiver, which fills the
 * code field and can submit automatically. Property-changed handlers, attached while the view is
 * visible, keep the code field's enabled state and the login command's availability in step with
 * the two inputs. Login exceptions and code-request exceptions go to separate handlers, which map
 * known types to closing statuses or field errors.
 */
using Application;
using Application.Context;
using Application.Services.LoginApi;
using Application.Shortcut;
using Application.User;
using Common.Exceptions;
using Common.Enums;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Domain;
using Domain.Shortcut;
using Infrustucture.Mfa;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using System;
using System.Threading.Tasks;

namespace Presentation.Core.ViewModels.Shortcut
{
    public class EnterPasswordWithMfaShortcutViewModel : BaseViewModel<ExtendedShortcutProcessorContext, ShortcutViewModelResult>
    {
        private readonly IDialogService _dialogService;
        private readonly IUserService _userService;
        private readonly ITrustedDeviceAuthenticationService _trustedDeviceAuthenticationService;
        private readonly ILoginApiService _loginApiService;
        private readonly IShortcutCredentialsService _shortcutCredentialsService;
        private readonly IShortcutService _shortcutService;
        /// <summary>
        /// Created once per view model and cancelled on submit, when the code field loses focus and
        /// when the view disappears.
        /// </summary>
        private readonly MfaReceiver _mfaReceiver;

        private Credentials _credentialsModel;
        private ExtendedShortcutProcessorContext _context;
        /// <summary>
        /// Stays false until the check started in Prepare returns true.
        /// </summary>
        private bool _isTgAuthenticator;
        /// <summary>
        /// Written as a side effect of CanLogin rather than set directly.
        /// </summary>
        private bool _isLoginButtonEnabled;
        /// <summary>
        /// Starts false and is switched by the password handler, so the code field stays disabled
        /// until a non-blank password is typed.
        /// </summary>
        private bool _isCodeFieldEnabled;

        private static readonly String CannotReceiveCode = "Cannot receive authentication code";
        private static readonly String PasswordRequired = "Password field is required";
        private static readonly String SmsSentMessage = "SMS has been sent";
        private static readonly String EmailSentMessage = "Email has been sent";
        private static readonly String TrustedDeviceErrorMessage = "There is an attempt to run the shortcut file on the incorrect trusted device";

        public bool IsLoginButtonEnabled
        {
            get => _isLoginButtonEnabled;
            set => SetProperty(ref _isLoginButtonEnabled, value);
        }
        public bool IsCodeFieldEnabled
        {
            get => _isCodeFieldEnabled;
            set => SetProperty(ref _isCodeFieldEnabled, value);
        }
        /// <summary>
        /// Exposes the MFA length for the view's input limit; CanLogin and the Mfa min-length rule
        /// use the same constant.
        /// </summary>
        public int MaxMfaCharacters => AppConstants.MfaLength;
        public MvxInteraction<Application.Models.BrandingModel> ShouldUpdateUiInteraction { get; }
        public IMvxAsyncCommand RequestMfaCodeCommand { get; }
        public IMvxCommand MfaLostFocusCommand { get; }
        public IMvxAsyncCommand UpdateCommand { get; }
       
        public ValidatableObject<string> Password { get; }
        public ValidatableObject<string> Mfa { get; }
        
        public MfaType MfaType { get; private set; }
        public string Login { get; private set; }

        public EnterPasswordWithMfaShortcutViewModel(IViewModelContext viewModelContext,
            IUserService userService,
            ITrustedDeviceAuthenticationService trustedDeviceAuthenticationService,
            ILoginApiService loginApiService,
            IShortcutCredentialsService shortcutCredentialsService,
            IShortcutService shortcutService) : base(viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            _userService = userService;
            _trustedDeviceAuthenticationService = trustedDeviceAuthenticationService;
            _loginApiService = loginApiService;
            _shortcutCredentialsService = shortcutCredentialsService;
            _shortcutService = shortcutService;
            _mfaReceiver = new MfaReceiver(_userService);
            Password = new ValidatableObject<string>(string.Empty, new IValidationRule<string>[] { new ValueRequiredValidation() });
            // Mfa must be present, match the digit pattern and reach MfaLength characters, and
            // each rule carries its own message for the field.
            Mfa = new ValidatableObject<string>(string.Empty, new IValidationRule<string>[] { new ValueRequiredValidation(), new RegexValidation("([0-9][0-9]*)") { ValidationMessage = "Numbers only" }, new MinLengthValidation(AppConstants.MfaLength) { ValidationMessage = "Please enter 6 digits" } });
            ShouldUpdateUiInteraction = new MvxInteraction<Application.Models.BrandingModel>();

            // Code requests allow concurrent executions, while UpdateCommand does not and is gated
            // by CanLogin.
            RequestMfaCodeCommand = new MvxAsyncCommand(OnRequestMfaCode);
            MfaLostFocusCommand = new MvxCommand(OnMfaLostFocus);
            UpdateCommand = new MvxAsyncCommand(UpdateAction, CanLogin, allowConcurrentExecutions: false);
        }

        private Task OnRequestMfaCode()
        {
            return TryInvokeAsync(async () =>
            {
                // For TOTP no code is sent: without the TG authenticator the request does nothing,
                // and with it the receiver waits for the code.
                if (MfaType == MfaType.Totp)
                {
                    if (!_isTgAuthenticator)
                    {
                        return;
                    }

                    await StartReceiving();
                }
                else
                {
                    // Other MFA types ask the server to send a code for the current user. The
                    // toast names SMS only for Sms and names email for every other type.
                    await _userService.RequestMfaCodeAsync(ApplicationContext.Instance.UserId);
                    _dialogService.ShowToast(MfaType == MfaType.Sms ? SmsSentMessage : EmailSentMessage,
                        ToastTypeEnum.Success);
                }
            }, new InvokeAsyncParameter { OnException = OnReceiveMfaFailed, UseBusyState = false});
        }

        private void OnMfaLostFocus()
        {
            _mfaReceiver.Cancel();
        }

        private Task UpdateAction()
        {
            // The || short-circuits, so when Password fails validation Mfa.Validate is not called
            // and only the password error appears.
            if (!Password.Validate() || !Mfa.Validate())
            {
                return Task.CompletedTask;
            }
            return TryInvokeAsync(async () =>
            {
                // The receiver is cancelled before authenticating, since the code being submitted
                // is already in hand.
                _mfaReceiver.Cancel();
                _credentialsModel = new Credentials
                {
                    Username = Login,
                    Password = Password.Value,
                    Mfa = Mfa,
                    CreatedAt = DateTime.UtcNow
                };

                // Uses the same trusted-device call and result handling as the password-only
                // screen, with the code included in the credentials.
                var authResult = await _trustedDeviceAuthenticationService
                        .AuthenticateDeviceAsync(_credentialsModel, _context.ShortcutData.DeviceId, CancellationTokenSource.Token);

                switch (authResult)
                {
                    // Same wrong-device handling as the password-only screen: delete the stored
                    // credentials and the shortcut, then close as TrustedDeviceFailure.
                    case AuthenticationResult.APIErrorResponse:
                        Log.LogError(TrustedDeviceErrorMessage);
                        _shortcutCredentialsService.TryDeleteCredentials(_context.Credentials.Username);
                        _shortcutService.DeleteShortcut(_context.FilePath);
                        await NavigationService.Close(this, new ShortcutViewModelResult(ShortcutProcessingStatus.TrustedDeviceFailure));
                        return;
                    case AuthenticationResult.SuccessAuthentication:
                        break;
                    default:
                        await NavigationService.Close(this, new ShortcutViewModelResult(ShortcutProcessingStatus.Undefined));
                        Log.LogError("Shortcut auth error {AuthResult}", authResult);
                        return;
                }

                SaveCredentials();
                _context.IsLoginPassed = true;

                await NavigationService.Close(this, new ShortcutViewModelResult(true, _context));
            }, new InvokeAsyncParameter { OnException = OnLoginException });
        }

        private async Task StartReceiving()
        {
            // The callback puts each received code into Mfa.Value on the main thread, which fires
            // ValidationMfaOnPropertyChanged. The continuation runs on the synchronization context
            // that was current when StartReceiving was called.
            await _mfaReceiver.StartAsync(
                    ApplicationContext.Instance.UserId,
                    code => InvokeOnMainThread(() => Mfa.Value = code), AppConstants.MfaRequestTimeout)
                .ContinueWith(task =>
                {
                    // A faulted receive is handled here and shown as an error on the code field.
                    // The continuation itself completes normally, so awaiting it does not rethrow
                    // the fault to OnReceiveMfaFailed.
                    if (task.IsFaulted)
                    {
                        Mfa.WithError(task.Exception?.InnerException?.Message);
                        return;
                    }
                    switch (task.Result)
                    {
                        case MfaReceiver.Status.Completed:
                            // A completed receive submits automatically only when CanLogin passes,
                            // for example when a password is already entered and the code has
                            // MfaLength characters; otherwise nothing is submitted.
                            if (UpdateCommand.CanExecute())
                            {
                                UpdateCommand.Execute();
                            }
                            break;
                        case MfaReceiver.Status.Timeout:
                            // A timeout shows an error toast and leaves the field as it was; any
                            // other status matches no case and does nothing.
                            _dialogService.ShowToast(CannotReceiveCode, ToastTypeEnum.Error, 2000);
                            break;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnReceiveMfaFailed(Exception ex)
        {
            // Only three exception types are handled; any other exception reaching this handler is
            // neither shown nor logged here.
            switch (ex)
            {
                case RapidRequestException _:
                    NavigationService.Close(this, new ShortcutViewModelResult(ShortcutProcessingStatus.MfaRequestLimitExceeded));
                    Log.LogWarning(ex, "");
                    break;
                case VerificationCodeAttemptsExceededException _:
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.AttemptsExceeded));
                    Log.LogWarning(ex, "");
                    break;
                case ApiResponseException _:
                    // An API error keeps the screen open and shows the message on the code field.
                    Mfa.WithError(ex.Message);
                    Log.LogError(ex, string.Empty);
                    break;
            }
        }

        private void OnLoginException(Exception ex)
        {
            switch (ex)
            {
                case PasswordExpiredException _:
                    // Only PasswordExpired saves this attempt's credentials before closing.
                    SaveCredentials();
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.PasswordExpired));
                    Log.LogWarning(ex,"");
                    break;
                case AttemptsLimitExceededException _:
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.AttemptsExceeded));
                    Log.LogWarning(ex, "");
                    break;
                case LimitedAccessException _:
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.LimitedAccess));
                    Log.LogWarning(ex, "");
                    break;
                case OperationCanceledException _:
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.RequestCanceled));
                    Log.LogError(ex, string.Empty);
                    break;
                // NotValidUserInputException is routed by its LoginErrorType to the password field
                // or the code field; any other LoginErrorType falls through to the default case.
                case NotValidUserInputException invalidInputException when invalidInputException.LoginErrorType == LoginErrorType.InvalidPassword:
                    Password.WithError(invalidInputException.Message);
                    Log.LogWarning(invalidInputException, "");
                    break;
                case NotValidUserInputException invalidInputException when invalidInputException.LoginErrorType == LoginErrorType.InvalidMfa:
                    Mfa.WithError(invalidInputException.Message);
                    Log.LogWarning(invalidInputException, "");
                    break;
                default:
                    // Unmatched exceptions put the message under the code field and call
                    // Password.WithError with a null message, and the screen stays open.
                    Mfa.WithError(ex.Message);
                    Password.WithError(default);
                    Log.LogError(ex, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Because of the assignment, every CanExecute check also updates IsLoginButtonEnabled. For
        /// example, a password of "pw" with a code one character short of MfaLength gives false,
        /// and whitespace-only values count as empty.
        /// </summary>
        private Boolean CanLogin() => IsLoginButtonEnabled = !string.IsNullOrWhiteSpace(Password.Value) && !string.IsNullOrWhiteSpace(Mfa.Value) && Mfa.Value.Length == AppConstants.MfaLength;

        private void SaveCredentials()
        {
            _context.Credentials = _credentialsModel;
            _shortcutCredentialsService.TrySaveCredentials(_context.Credentials);
        }

        private void ValidationPasswordOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Raised for every Password property change, including error changes, before the Value
            // filter below.
            UpdateCommand.RaiseCanExecuteChanged();
            if (e.PropertyName != nameof(ValidatableObject<string>.Value))
            {
                return;
            }

            // Blanking the password clears the code, disables its field and sets the required
            // error. The else-if enables the field only when it was disabled.
            if (string.IsNullOrWhiteSpace(Password.Value))
            {
                Mfa.Clear();
                IsCodeFieldEnabled = false;
                Password.WithError(PasswordRequired);
            }
            else if (!IsCodeFieldEnabled)
            {
                IsCodeFieldEnabled = true;
            }
        }

        private void ValidationMfaOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Value changes of Mfa re-check the command; error or other property changes are
            // ignored.
            if (e.PropertyName == nameof(ValidatableObject<string>.Value))
            {
                UpdateCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// This is async void: Prepare returns before the authenticator check completes. Until then
        /// _isTgAuthenticator is false and a TOTP request does nothing. A failure here is logged
        /// and leaves it false.
        /// </summary>
        public override async void Prepare(ExtendedShortcutProcessorContext context)
        {
            _context = context;
            // The login comes from the shortcut data, whereas the password-only screen reads it
            // from the stored credentials. It is also the user name sent with the credentials.
            Login = context.ShortcutData.Username;
            // OnRequestMfaCode uses MfaType to decide whether the code is received or requested
            // from the server.
            MfaType = context.SignInResult.MfaType;
            try
            {
                _isTgAuthenticator = await _loginApiService.CheckIfMfaSetupWithTGAuthenticatorAsync(Login);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, string.Empty);
            }
        }
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Both handlers are removed in ViewDisappeared, so a view that reappears does not
            // attach them twice.
            Password.PropertyChanged += ValidationPasswordOnPropertyChanged;
            Mfa.PropertyChanged += ValidationMfaOnPropertyChanged;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Branding is pushed to the view only when the context marks it active.
            if (_context.BrandingInfo.IsActive)
            {
                ShouldUpdateUiInteraction.Raise(_context.BrandingInfo);
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Password.PropertyChanged -= ValidationPasswordOnPropertyChanged;
            Mfa.PropertyChanged -= ValidationMfaOnPropertyChanged;
            // Cancelling here stops the receiver once the screen is gone, so no pending receive is
            // left running for it.
            _mfaReceiver.Cancel();
        }
    }
}
