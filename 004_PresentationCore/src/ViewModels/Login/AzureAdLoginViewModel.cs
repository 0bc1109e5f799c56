/*
 * Drives an Azure AD sign-in screen for an email taken from the navigation parameter. Prepare
 * copies that email into Login, LoginCommand passes it to the authentication service and, once
 * that call completes, navigates to the post-login shell, and ChangeUserCommand replaces this
 * screen with the modal login, handing the same email back. Sign-in failures are routed to
 * OnLoginException, which logs them and shows an alert unless MSAL reports that the user denied or
 * cancelled the sign-in.
 */
using System;
using System.Threading.Tasks;
using Application.Services.AzureAd;
using Common;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using MvvmCross.Commands;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Core.Helpers;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;

namespace Presentation.Core.ViewModels.Login
{
    public class AzureAdLoginViewModel : BaseViewModel<LoginParameter>, IRegion
    {
        private readonly IAzureAdAuthenticationService _azureAdAuthenticationService;
        private readonly IDialogService _dialogService;

        public IMvxAsyncCommand LoginCommand { get; }
        public IMvxAsyncCommand ChangeUserCommand { get; }

        /// <summary>
        /// Email passed to AuthenticateAsync and back to the modal login; it starts empty and is
        /// set only by Prepare.
        /// </summary>
        public string Login { get; private set; }

        public AzureAdLoginViewModel(IViewModelContext viewModelContext,
                                     IAzureAdAuthenticationService azureAdAuthenticationService)
            : base(viewModelContext)
        {
            _azureAdAuthenticationService = azureAdAuthenticationService;
            _dialogService = viewModelContext.DialogService;
            Login = string.Empty;
            ChangeUserCommand = new MvxAsyncCommand(OnChangeUser);
            LoginCommand = new MvxAsyncCommand(OnLoginCommand);
            Log.LogInformation("Initialized");
        }

        private Task OnLoginCommand()
        {
            return TryInvokeAsync(async () =>
                            {
                                // Navigation follows this await, so the post-login shell opens
                                // only if authentication finished without throwing; the token
                                // comes from the base class's CancellationTokenSource.
                                await _azureAdAuthenticationService.AuthenticateAsync(Login, CancellationTokenSource.Token);
                                await NavigationService.Navigate<PostLoginShellViewModel>();
                            },
                                  new InvokeAsyncParameter
                                  {
                                      OnException = OnLoginException
                                  });
        }

        /// <summary>
        /// Passed as the OnException handler of the sign-in call; it logs every exception before
        /// deciding whether to show anything.
        /// </summary>
        private async void OnLoginException(Exception exception)
        {
            Log.LogError(exception, string.Empty);
            // The access_denied service error and the authentication_canceled client error are
            // treated as the user declining or cancelling, so they are logged but produce no
            // alert; any other exception shows its message.
            if (exception is MsalServiceException serviceException && serviceException.ErrorCode == "access_denied"
                || exception is MsalClientException clientException && clientException.ErrorCode == "authentication_canceled")
            {
                return;
            }

            await _dialogService.ShowAlert("Log In Error", exception.Message, "Ok");
        }

        private Task OnChangeUser()
        {
            // NavigateAndCloseCurrent takes this screen off the stack, and Email = Login gives the
            // modal login the address already in use.
            return NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(this, new ModalLoginParameterModel { Email = Login });
        }

        public override void Prepare(LoginParameter parameter)
        {
            Login = parameter.Email;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            Log.LogInformation("Appeared");
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Log.LogInformation("Disappeared");
        }
    }
}
