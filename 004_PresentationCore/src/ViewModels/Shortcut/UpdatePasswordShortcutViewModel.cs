/*
 * Screen that sets a new password during shortcut processing. The command, enabled only when both
 * fields are non-blank, checks that they match, changes the password through the
 * password-management API using the old password from the context, replaces the context
 * credentials, saves them and closes with a completed result carrying the context. Blocking errors
 * close the screen with a UserBlocked status instead; other errors show a toast and leave the
 * screen open for another try.
 */
namespace Presentation.Core.ViewModels.Shortcut
{
    using Application.Context;
    using Application.Services.LoginApi;
    using Application.Shortcut;
    using Common.Exceptions;
    using Common.Validation.DataErrorValidation;
    using Common.Validation.DataErrorValidation.Rules;
    using Domain;
    using Microsoft.Extensions.Logging;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using Presentation.Core.Mvvm;
    using Presentation.Core.Services;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public class UpdatePasswordShortcutViewModel : BaseViewModel<ExtendedShortcutProcessorContext, ShortcutViewModelResult>
    {
        private readonly IPasswordManagementApiService _passwordManagementApiService;
        private readonly IShortcutCredentialsService _credentialsService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Set in Prepare; its Credentials are replaced on success, and the same object is returned
        /// to the caller.
        /// </summary>
        private ExtendedShortcutProcessorContext _context;

        private static readonly string PasswordsDontMatch = "Password and Confirm Password do not match";

        public string Login { get; private set; }
        public ValidatableObject<string> NewPassword { get; }
        public ValidatableObject<string> ConfirmNewPassword { get; }
        public MvxInteraction<Application.Models.BrandingModel> ShouldUpdateUiInteraction { get; }

        public IMvxAsyncCommand SetNewPasswordCommand { get; }

        public UpdatePasswordShortcutViewModel(IViewModelContext viewModelContext,
            IPasswordManagementApiService passwordManagementApiService,
            IShortcutCredentialsService credentialsService)
            : base(viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            _passwordManagementApiService = passwordManagementApiService;
            _credentialsService = credentialsService;

            // No validation rules are attached; the only check, the match test, is done in the
            // command.
            NewPassword = new ValidatableObject<string>(string.Empty, Enumerable.Empty<IValidationRule<string>>());
            ConfirmNewPassword = new ValidatableObject<string>(string.Empty, Enumerable.Empty<IValidationRule<string>>());

            ShouldUpdateUiInteraction = new MvxInteraction<Application.Models.BrandingModel>();

            SetNewPasswordCommand = new MvxAsyncCommand(
                SetNewPasswordAction, CanSubmit);
        }

        #region Private methods

        private Task SetNewPasswordAction()
        {
            // A mismatch clears any error on the first field, puts the message on the confirmation
            // field and returns without calling the API.
            if (!NewPassword.Value.Equals(ConfirmNewPassword.Value))
            {
                NewPassword.WithError(null);
                ConfirmNewPassword.WithError(PasswordsDontMatch);
                return Task.CompletedTask;
            }

            return TryInvokeAsync(async () =>
            {
                // The old password comes from the context credentials; after the match check, the
                // confirmation holds the same text as the new password.
                await _passwordManagementApiService.ChangePasswordAsync(
                    ApplicationContext.Instance.UserId,
                    _context.Credentials.Password,
                    ConfirmNewPassword,
                    CancellationTokenSource.Token);

                // Username is Login from the shortcut data, not the previous credentials.
                _context.Credentials = new Credentials()
                {
                    Username = Login,
                    Password = ConfirmNewPassword,
                    CreatedAt = DateTime.UtcNow
                };

                // The save result is not checked; the screen closes either way.
                _credentialsService.TrySaveCredentials(_context.Credentials);

                await NavigationService.Close(this, new ShortcutViewModelResult(true, _context));
            }, new Helpers.InvokeAsyncParameter
            {
                OnException = OnError
            });
        }

        private void OnError(Exception ex)
        {
            // Both blocking exception types close the screen with UserBlocked, which the loading
            // screen shows as the blocked-account alert. The close is not awaited.
            if (ex is AttemptsLimitExceededException || ex is LimitedAccessException)
            {
                NavigationService.Close(this, new ShortcutViewModelResult(ShortcutProcessingStatus.UserBlocked));
                Log.LogWarning(ex, "");
                return;
            }

            // Other errors clear both field errors and show the message as a four-second warning
            // toast.
            NewPassword.WithError(null);
            ConfirmNewPassword.WithError(null);
            _dialogService.ShowToast(ex.Message, ToastTypeEnum.Warning, (int)TimeSpan.FromSeconds(4).TotalMilliseconds);
            Log.LogError(ex, "");
        }

        private bool CanSubmit()
        {
            return !string.IsNullOrWhiteSpace(NewPassword.Value)
                && !string.IsNullOrWhiteSpace(ConfirmNewPassword.Value);
        }

        #endregion

        #region BaseViewModel

        public override void Prepare(ExtendedShortcutProcessorContext context)
        {
            _context = context;
            Login = _context.ShortcutData.Username;
        }

        private void RaiseSetNewPasswordCommand(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // nameof(NewPassword.Value) is just "Value", so a Value change on either field
            // re-evaluates the command.
            if (args.PropertyName == nameof(NewPassword.Value))
            {
                SetNewPasswordCommand.RaiseCanExecuteChanged();
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Handlers are added on appearing and removed on disappearing, so a view that appears
            // again does not subscribe twice.
            NewPassword.PropertyChanged += RaiseSetNewPasswordCommand;
            ConfirmNewPassword.PropertyChanged += RaiseSetNewPasswordCommand;

            // BrandingInfo must be set, which the loading screen does before navigating here; a
            // null value throws.
            if (_context.BrandingInfo.IsActive)
            {
                ShouldUpdateUiInteraction.Raise(_context.BrandingInfo);
            }
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            NewPassword.PropertyChanged -= RaiseSetNewPasswordCommand;
            ConfirmNewPassword.PropertyChanged -= RaiseSetNewPasswordCommand;
        }

        #endregion
    }
}
