/*
 * Asks for the password of a shortcut's stored login, checks it against the shortcut's trusted
 * device ID, and closes with a ShortcutViewModelResult that reports the outcome. Prepare stores
 * the shared shortcut context and takes the login from its credentials. The lifecycle overrides
 * then apply branding and wire the password field to the command. UpdatePasswordAction builds new
 * Credentials and authenticates; on success it writes them back into the context and the
 * credentials store before closing with that context. Exceptions from authentication go to
 * OnLoginException, which maps known types to closing statuses and otherwise keeps the screen open
 * with an error on the password field.
 */
using System;
using System.Threading.Tasks;
using Application.Shortcut;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Common.Exceptions;
using Domain;
using Domain.Shortcut;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.Shortcut
{
    public class EnterPasswordShortcutViewModel : BaseViewModel<ExtendedShortcutProcessorContext, ShortcutViewModelResult>
    {
        private readonly ITrustedDeviceAuthenticationService _trustedDeviceAuthenticationService;
        private readonly IShortcutCredentialsService _shortcutCredentialsService;
        private readonly IShortcutService _shortcutService;
        /// <summary>
        /// Holds the credentials of the latest attempt. SaveCredentials reads it, so
        /// UpdatePasswordAction must set it before either the success path or the password-expired
        /// handler saves.
        /// </summary>
        private Credentials _credentialsModel;
        /// <summary>
        /// Set only in Prepare and read by ViewAppearing, UpdatePasswordAction and SaveCredentials,
        /// so all of these rely on Prepare having run first.
        /// </summary>
        private ExtendedShortcutProcessorContext _context;
        private readonly static String TrustedDeviceErrorMessage = "There is an attempt to run the shortcut file on the incorrect trusted device";

        public string Login { get; private set; }
        public ValidatableObject<string> Password { get; }
        public MvxInteraction<Application.Models.BrandingModel> ShouldUpdateUiInteraction { get; }
        public IMvxCommand UpdatePasswordCommand { get; }


        public EnterPasswordShortcutViewModel(IViewModelContext viewModelContext,
            ITrustedDeviceAuthenticationService trustedDeviceAuthenticationService,
            IShortcutCredentialsService shortcutCredentialsService,
            IShortcutService shortcutService) : base(viewModelContext)
        {
            _trustedDeviceAuthenticationService = trustedDeviceAuthenticationService;
            _shortcutCredentialsService = shortcutCredentialsService;
            _shortcutService = shortcutService;
            // Password starts empty and carries a single required-value rule, which Validate
            // checks before any network call is made.
            Password = new ValidatableObject<string>(string.Empty, new IValidationRule<string>[] { new ValueRequiredValidation() });
            ShouldUpdateUiInteraction = new MvxInteraction<Application.Models.BrandingModel>();

            // With allowConcurrentExecutions false, a second tap cannot start another
            // authentication while one is in flight. The predicate is re-evaluated only when
            // PasswordOnPropertyChanged raises CanExecuteChanged.
            UpdatePasswordCommand = new MvxAsyncCommand(UpdatePasswordAction, () => !string.IsNullOrEmpty(Password), allowConcurrentExecutions: false);
        }

        private async Task UpdatePasswordAction()
        {
            if (!Password.Validate())
            {
                return;
            }

            await TryInvokeAsync(async () =>
            {
                // CreatedAt is stamped in UTC at the moment of the attempt. This object becomes
                // the stored credentials on success or on an expired password.
                _credentialsModel = new Credentials
                {
                    Username = Login,
                    Password = Password.Value,
                    CreatedAt = DateTime.UtcNow
                };

                // The device ID comes from the shortcut data. The request takes the view model's
                // cancellation token, and an OperationCanceledException is mapped to
                // RequestCanceled in OnLoginException.
                var authResult =
                    await _trustedDeviceAuthenticationService.AuthenticateDeviceAsync(
                        _credentialsModel,
                        _context.ShortcutData.DeviceId,
                        CancellationTokenSource.Token);

                switch (authResult)
                {
                    // An API error response is read as the shortcut being run on the wrong device.
                    // The stored credentials and the shortcut file are removed before closing as
                    // TrustedDeviceFailure, as the MFA screen does, so the shortcut cannot be retried.
                    case AuthenticationResult.APIErrorResponse:
                        Log.LogError(TrustedDeviceErrorMessage);
                        _shortcutCredentialsService.TryDeleteCredentials(_context.Credentials.Username);
                        _shortcutService.DeleteShortcut(_context.FilePath);
                        await NavigationService.Close(this, new ShortcutViewModelResult(ShortcutProcessingStatus.TrustedDeviceFailure));
                        return;
                    case AuthenticationResult.SuccessAuthentication:
                        break;
                    default:
                        // Any result other than the two named ones closes with Undefined status,
                        // and the screen is closed before the result is logged.
                        await NavigationService.Close(this, new ShortcutViewModelResult(ShortcutProcessingStatus.Undefined));
                        Log.LogError("Shortcut auth error {AuthResult}", authResult);
                        return;
                }

                // Saving before setting IsLoginPassed and closing means the caller receives a
                // context whose Credentials already hold the password just entered.
                SaveCredentials();
                _context.IsLoginPassed = true;

                await NavigationService.Close(this, new ShortcutViewModelResult(true, _context));
            }, new InvokeAsyncParameter { OnException = OnLoginException});
        }

        private void OnLoginException(Exception ex)
        {
            switch (ex)
            {
                case PasswordExpiredException _:
                    // Unlike the other statuses, PasswordExpired saves this attempt's credentials
                    // into the context and the store before closing.
                    SaveCredentials();
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.PasswordExpired));
                    Log.LogWarning(ex, "");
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
                    Log.LogError(ex, "");
                    break;
                default:
                    // Unrecognised exceptions keep the screen open and show the message with a
                    // suffix as the password error; for example, "Invalid password" becomes
                    // "Invalid password on the next login".
                    Password.WithError($"{ex.Message} on the next login");
                    Log.LogError(ex, "");
                    break;
            }
        }
        
        private void SaveCredentials()
        {
            _context.Credentials = _credentialsModel;
            _shortcutCredentialsService.TrySaveCredentials(_context.Credentials);
        }

        private void PasswordOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Lets the command re-check its predicate whenever the password object reports a
            // change.
            UpdatePasswordCommand.RaiseCanExecuteChanged();
        }

        public override void Prepare(ExtendedShortcutProcessorContext context)
        {
            _context = context;
            // The displayed login is taken from the stored credentials, and the wrong-device path
            // deletes credentials under this same username.
            Login = context.Credentials.Username;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Subscribed here and removed in ViewDisappeared, so a view that reappears does not
            // attach the handler twice.
            Password.PropertyChanged += PasswordOnPropertyChanged;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Branding is pushed to the view only when the context marks it active; otherwise the
            // default look stays.
            if (_context.BrandingInfo.IsActive)
            {
                ShouldUpdateUiInteraction.Raise(_context.BrandingInfo);
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Password.PropertyChanged -= PasswordOnPropertyChanged;
        }
    }
}
