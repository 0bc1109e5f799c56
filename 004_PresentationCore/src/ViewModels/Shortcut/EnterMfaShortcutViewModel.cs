/*
 * Handles the MFA code step for a shortcut login on a trusted device. Prepare takes the shared
 * shortcut context. Once the view appears, edits to the code are watched, and a full-length value
 * triggers device authentication using the context's password, the entered code and the shortcut's
 * device id. Each outcome closes the view with a ShortcutViewModelResult: success with the updated
 * context, or a status such as TrustedDeviceFailure, in which case the stored credentials and the
 * shortcut file are deleted first. The user can also request a new code, and errors either close
 * the view with a status or show on the code field.
 */
using System;
using System.Threading.Tasks;
using Application;
using Application.Context;
using Application.Models;
using Application.Shortcut;
using Application.User;
using Common.Enums;
using Common.Exceptions;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Domain;
using Domain.Shortcut;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;

namespace Presentation.Core.ViewModels.Shortcut
{
    public class EnterMfaShortcutViewModel : BaseViewModel<ExtendedShortcutProcessorContext, ShortcutViewModelResult>
    {
        private readonly IDialogService _dialogService;
        private readonly IUserService _userService;
        private readonly ITrustedDeviceAuthenticationService _trustedDeviceAuthenticationService;
        private readonly IShortcutCredentialsService _shortcutCredentialsService;
        private readonly IShortcutService _shortcutService;

        private ExtendedShortcutProcessorContext _context;

        private static readonly string TrustedDeviceErrorMessage = "There is an attempt to run the shortcut file on the incorrect trusted device";

        public MvxInteraction<BrandingModel> ShouldUpdateUiInteraction { get; }
        public IMvxAsyncCommand RequestMfaCodeCommand { get; }
        
        public ValidatableObject<string> Mfa { get; }
        public MfaType MfaType { get; private set; }
        public string Login { get; private set; }

        
        private static readonly string SmsSentMessage = "SMS has been sent";
        private static readonly string EmailSentMessage = "Email has been sent";
        
        public EnterMfaShortcutViewModel(
            IViewModelContext viewModelContext,
            IUserService userService,
            ITrustedDeviceAuthenticationService trustedDeviceAuthenticationService,
            IShortcutCredentialsService shortcutCredentialsService, 
            IShortcutService shortcutService)
            : base(viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            _userService = userService;
            _trustedDeviceAuthenticationService = trustedDeviceAuthenticationService;
            _shortcutCredentialsService = shortcutCredentialsService;
            _shortcutService = shortcutService;
            
            // The code starts empty and must be present, match the digit regex and reach
            // AppConstants.MfaLength characters before it is sent.
            Mfa = new ValidatableObject<string>(string.Empty,
                                                new IValidationRule<string>[]
                                                {
                                                    new ValueRequiredValidation(),
                                                    new RegexValidation("([0-9][0-9]*)") {ValidationMessage = "Numbers only"},
                                                    new MinLengthValidation(AppConstants.MfaLength) {ValidationMessage = "Please enter 6 digits"}
                                                });
            
            ShouldUpdateUiInteraction = new MvxInteraction<BrandingModel>();
            RequestMfaCodeCommand = new MvxAsyncCommand(RequestMfaCodeAction);
        }
        
        /// <summary>
        /// Requests a new code for the user id in the global application context without the busy
        /// flag, so it can run alongside a code check. On success a toast names SMS or email
        /// according to the MfaType set in Prepare. Errors go to OnReceiveMfaFailed instead of the
        /// generic alert.
        /// </summary>
        private Task RequestMfaCodeAction() =>
            TryInvokeAsync(() => _userService.RequestMfaCodeAsync(ApplicationContext.Instance.UserId),
                           new InvokeAsyncParameter
                           {
                               UseBusyState = false,
                               OnException = OnReceiveMfaFailed,
                               OnSuccess = () => _dialogService.ShowToast(MfaType == MfaType.Sms ? SmsSentMessage : EmailSentMessage, ToastTypeEnum.Success)
                           });
        
        /// <summary>
        /// Rate limiting and exceeded verification attempts close the flow with a status, and an
        /// API error shows under the code field. Any other exception type matches no case and gets
        /// no handling here.
        /// </summary>
        private void OnReceiveMfaFailed(Exception ex)
        {
            switch (ex)
            {
                case RapidRequestException _:
                    NavigationService.Close(this, new ShortcutViewModelResult(ShortcutProcessingStatus.SecurityLimitReached));
                    Log.LogWarning(ex, "");
                    break;
                
                case VerificationCodeAttemptsExceededException _:
                    NavigationService.Close(this, new ShortcutViewModelResult(ShortcutProcessingStatus.AttemptLimitExceeded));
                    Log.LogWarning(ex, "");
                    break;
                
                case ApiResponseException _:
                    Mfa.WithError(ex.Message);
                    Log.LogError(ex, "");
                    break;
            }
        }
        
        private Task CodeExecute()
        {
            // Invalid input returns a completed task, so nothing is sent to the server.
            if (!Mfa.Validate())
                return Task.CompletedTask;

            return TryInvokeAsync(async () =>
                                  {
                                      var credentials = new Domain.Credentials
                                      {
                                          Username = Login,
                                          Password = _context.Credentials.Password,
                                          Mfa = Mfa,
                                          CreatedAt = DateTime.UtcNow
                                      };

                                      // The token comes from the base source, so leaving the view
                                      // cancels the request.
                                      var authResult = await _trustedDeviceAuthenticationService.AuthenticateDeviceAsync(credentials,
                                                           _context.ShortcutData.DeviceId,
                                                           CancellationTokenSource.Token);
                                      switch (authResult)
                                      {
                                          case AuthenticationResult.Success:
                                          {
                                              // The context is flagged before closing so that
                                              // whoever receives the result sees the login as
                                              // passed.
                                              _context.IsLoginPassed = true;
                                              await NavigationService.Close(this,
                                                  new ShortcutViewModelResult(true,
                                                      _context));
                                              break;
                                          }
                                          // For an outdated device token, the saved credentials
                                          // for the context's username and the shortcut file at
                                          // FilePath are removed before the view closes with
                                          // TrustedDeviceFailure.
                                          case AuthenticationResult.DeviceTokenIsOutdated:
                                          {
                                              Log.LogError(TrustedDeviceErrorMessage);

                                              _shortcutCredentialsService.TryDeleteCredentials(_context.Credentials.Username);
                                              _shortcutService.DeleteShortcut(_context.FilePath);

                                              await NavigationService.Close(this,
                                                      new ShortcutViewModelResult(ShortcutProcessingStatus.TrustedDeviceFailure));
                                              break;
                                          }
                                          // Any other authentication result closes the view with
                                          // Unknown and logs that value.
                                          default:
                                          {
                                              await NavigationService.Close(this,
                                                  new ShortcutViewModelResult(ShortcutProcessingStatus.Unknown));
                                              Log.LogError("Shortcut auth error {AuthResult}", authResult);
                                              break;
                                          }
                                      }
                                  },
                                  new InvokeAsyncParameter
                                  {
                                      OnException = OnLoginException
                                  });

        }

        /// <summary>
        /// Maps login errors either to result statuses that close the view or to a message on the
        /// code field, where the user can enter the code again.
        /// </summary>
        private void OnLoginException(Exception ex)
        {
            switch (ex)
            {
                case PasswordExpiredException _:
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.PasswordExpired));
                    Log.LogWarning(ex, "");
                    break;

                case AttemptsLimitExceededException _:
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.AttemptLimitExceeded));
                    Log.LogWarning(ex, "");
                    break;

                case LimitedAccessException _:
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.ErroneousLogin));
                    Log.LogWarning(ex, "");
                    break;

                // A user-input error closes the view with UserCredentialsInvalid and is not
                // logged. Any other error type of this exception shows its message on the code
                // field and logs a warning, then jumps to default, which sets the same message
                // again and also logs it as an error.
                case NotValidUserInputException exc:
                    if (exc.LoginErrorType == LoginErrorType.UserInput)
                    {
                        NavigationService.Close(this,
                            new ShortcutViewModelResult(ShortcutProcessingStatus.UserCredentialsInvalid));
                        break;
                    }

                    Mfa.WithError(exc.Message);
                    Log.LogWarning(exc, "");
                    goto default;

                case OperationCanceledException _:
                    NavigationService.Close(this,
                        new ShortcutViewModelResult(ShortcutProcessingStatus.ServerOverload));
                    Log.LogError(ex, "");
                    break;

                // Unmatched exceptions keep the view open with the message shown under the code
                // field.
                default:
                    Mfa.WithError(ex.Message);
                    Log.LogError(ex, "");
                    break;
            }
        }
        
        /// <summary>
        /// Fires only for Value changes that leave exactly MfaLength characters. For example, with
        /// a length of 6, typing the sixth digit submits, while a seventh character does not fire
        /// again. CodeExecute runs on the thread pool, so validation and navigation start off the
        /// property-change thread.
        /// </summary>
        private void MfaOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Mfa.Value.Length == AppConstants.MfaLength && e.PropertyName == "Value")
                Task.Run(CodeExecute);
        }
        
        public override void Prepare(ExtendedShortcutProcessorContext context)
        {
            _context = context;
            Login = context.ShortcutData.Username;
            MfaType = context.SignInResult.MfaType;
        }
        
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Subscribing here and unsubscribing in ViewDisappeared keeps a hidden view from
            // submitting codes. The two must stay paired, or the handler would run more than once
            // per change.
            Mfa.PropertyChanged += MfaOnPropertyChanged;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Mfa.PropertyChanged -= MfaOnPropertyChanged;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // This reads _context, so Prepare must run before the view appears.
            if (_context.BrandingInfo.IsActive)
            {
                ShouldUpdateUiInteraction.Raise(_context.BrandingInfo);
            }
        }
    }
}
