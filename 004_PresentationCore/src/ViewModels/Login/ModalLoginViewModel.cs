/*
 * Collects the user's email for sign-in and passes it to the login manager service. When
 * PerformSignin returns true, this screen is replaced by the login shell. Prepare stores a
 * parameter carrying a preset email and an optional message, and the message becomes a toast on
 * the next ViewAppeared. While the view is shown, each edit of Login has its spaces stripped and
 * refreshes the command's enabled state. Failures become an error toast for limited access, or an
 * inline error on Login otherwise.
 */
using System;
using System.Threading.Tasks;
using Application;
using Common.Exceptions;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Login.SetupMfa;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.Login
{
    public class ModalLoginViewModel : BaseViewModel<ModalLoginParameterModel>
    {
        private readonly IDialogService _dialogService;
        private readonly ILoginManagerService _loginManagerService;

        public IMvxAsyncCommand LoginCommand { get; }
        public ValidatableObject<string> Login { get; }

        private ModalLoginParameterModel _parameter;
        private bool _shouldShowToast;

        public ModalLoginViewModel(IViewModelContext viewModelContext, ILoginManagerService loginManagerService) : base(viewModelContext)
        {
            _dialogService = viewModelContext.DialogService;
            _loginManagerService = loginManagerService;

            // The email must be present and pass EmailValidation, whose message is replaced with
            // the text the user sees.
            Login = new ValidatableObject<string>(string.Empty, new IValidationRule<string>[]
                {
                    new ValueRequiredValidation(),
                    new EmailValidation()
                    {
                        ValidationMessage = "Please enter a valid email address",
                    },
                }
            );

            LoginCommand = new MvxAsyncCommand(OnLoginAsync, CanLogin);
            LoginCommand.RaiseCanExecuteChanged();

            Log.LogInformation("Initialized");
        }

        private async Task OnLoginAsync()
        {
            // Invalid input never reaches the login manager.
            if (!Login.Validate())
            {
                return;
            }

            await TryInvokeAsync(async () =>
            {
                // Navigates to the login shell only after PerformSignin has validated this login.
                if (await _loginManagerService.PerformSignin(Login))
                    await NavigationService.NavigateAndCloseCurrent<LoginShellViewModel>(this);
            }, new InvokeAsyncParameter { OnException = OnLoginException });
        }

        private bool CanLogin()
        {
            // Blank or whitespace-only input keeps the command disabled.
            return !string.IsNullOrWhiteSpace(Login.Value);
        }

        private void OnLoginException(Exception exception)
        {
            switch (exception)
            {
                // Limited access is reported as a toast rather than under the field; every other
                // failure is shown as a field error.
                case LimitedAccessException _:
                    Log.LogWarning(exception, "");
                    _dialogService.ShowToast(exception.Message, ToastTypeEnum.Error);
                    break;
                default:
                    Login.WithError(exception.Message);
                    Log.LogError(exception, "");
                    break;
            }
        }

        private void OnLoginValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ValidatableObject<string>.Value))
            {
                if (!(sender is ValidatableObject<string> validatableObject))
                {
                    return;
                }

                validatableObject.Value = validatableObject.Value.Replace(" ", string.Empty);
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        public override void Prepare(ModalLoginParameterModel parameter)
        {
            _parameter = parameter;

            // Only a non-blank message arms the one-time toast; the email is copied into Login
            // either way.
            if (!string.IsNullOrWhiteSpace(parameter.Message))
            {
                _shouldShowToast = true;
            }

            Login.Value = _parameter.Email;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (_shouldShowToast)
            {
                _dialogService.ShowToast(_parameter.Message, _parameter.MessageType);
                // The flag is cleared, so the toast appears only on the first appearance after
                // Prepare.
                _shouldShowToast = false;
            }

            // Attached on appearance and detached on disappearance, so setting Login.Value in
            // Prepare does not pass through the space-stripping handler.
            Login.PropertyChanged += OnLoginValueChanged;

            Log.LogInformation("Appeared");
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Login.PropertyChanged -= OnLoginValueChanged;

            Log.LogInformation("Disappeared");
        }
    }
}
