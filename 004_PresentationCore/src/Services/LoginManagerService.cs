/*
 * Keeps the current login name and its sign-in result in memory and drives the screens around
 * signing in and out. PerformSignin validates a login through the user service and copies the user
 * id, name and phone-setup flag into the shared ApplicationContext. GetSignInResult and
 * SigninAndProcessNavigation rerun it from the stored login after Clear has dropped the result.
 * The log-out methods first end the session with the Azure AD or user service, then replace the
 * given view model with a login screen.
 */
using System;
using System.Threading.Tasks;
using Application.Context;
using Application.Models;
using Application.Services.AzureAd;
using Application.Services.Credentials;
using Application.User;
using MvvmCross.ViewModels;
using Presentation.Core.Mvvm;
using Presentation.Core.ViewModels.Login;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.Services
{
    public class LoginManagerService : ILoginManagerService
    {
        private readonly ICredentialsManager _credentialsManager;
        private readonly IUserService _userService;
        private readonly IAzureAdAuthenticationService _azureAdAuthenticationService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Updated only on a successful sign-in and kept across Clear, which lets the result be
        /// rebuilt later.
        /// </summary>
        private string _login;
        private SignInResult _signInResult;

        public LoginManagerService(ICredentialsManager credentialsManager,
                               IUserService userService,
                               IAzureAdAuthenticationService azureAdAuthenticationService,
                               INavigationService navigationService)
        {
            _credentialsManager = credentialsManager;
            _userService = userService;
            _azureAdAuthenticationService = azureAdAuthenticationService;
            _navigationService = navigationService;
        }

        public async Task<bool> PerformSignin(string login)
        {
            if (string.IsNullOrWhiteSpace(login))
            {
                return false;
            }

            // A failed validation also overwrites any previous result with null, while the stored
            // login keeps its old value.
            _signInResult = await _userService.PerformSigninValidationWithCheckAsync(login);
            if (_signInResult == null)
            {
                return false;
            }
            _login = login;

            ApplicationContext.Instance.UserId = _signInResult.UserId;
            ApplicationContext.Instance.UserName = login;
            ApplicationContext.Instance.IsPhoneSetup = _signInResult.IsPhoneSetup;

            return true;
        }

        /// <summary>
        /// Reruns sign-in when the result was cleared, and navigates only when that rerun produced
        /// a result.
        /// </summary>
        public async Task SigninAndProcessNavigation()
        {
            // A cached result is used as is; with no result and a blank stored login,
            // PerformSignin returns false and nothing navigates.
            if (_signInResult == null && !await PerformSignin(_login))
            {
                return;
            }

            var loginParameter = new LoginParameter
            {
                Email = _login,
                Credentials = _credentialsManager.GetCredentialsForUser(_login),
                PhoneMask = _signInResult.PhoneMask,
                IsMfaPinSetup = _signInResult.IsMfaPinSetup,
                IsMfaEnabled = _signInResult.IsMfaEnabled,
                IsAdPasswordResetAvailable = _signInResult.IsAdPasswordResetAvailable,
                IsPhoneSetup = _signInResult.IsPhoneSetup,
                EmailMask = _signInResult.EmailMask,
                MfaType = _signInResult.MfaType,
                IsResetMfaAvailable = _signInResult.IsResetMfaAvailable,
                IsRememberMeEnabled = _signInResult.IsRememberMeEnabled
            };

            // Azure-origin users who are not MSP admins go to the Azure AD screen. Others get the
            // MFA login only when MFA is enabled and the PIN is set up, otherwise the login
            // without MFA.
            if (Application.Helpers.RolesHelper.IsAzureUser(_signInResult.DomainOrigin)
                && !Application.Helpers.RolesHelper.IsMspAdmin(ApplicationContext.Instance.UserRole))
            {
                await _navigationService.Navigate<AzureAdLoginViewModel, LoginParameter>(loginParameter);
            }
            else if (_signInResult.IsMfaEnabled && _signInResult.IsMfaPinSetup)
            {
                await _navigationService.Navigate<LoginViewModel, LoginParameter>(loginParameter);
            }
            else
            {
                await _navigationService.Navigate<LoginWithoutMfaViewModel, LoginParameter>(loginParameter);
            }
        }

        public async Task<SignInResult> GetSignInResult()
        {
            // Lazily rebuilds a cleared result; a blank login, or a failed rerun, returns null.
            if (_signInResult == null && !string.IsNullOrWhiteSpace(_login))
            {
                await PerformSignin(_login);
            }
            return _signInResult;
        }

        public async Task LogOut(IMvxViewModel viewModelToClose)
        {
            await LogOutRequest();

            // With stored credentials, the result is cleared and the login shell opens; without
            // them, the result stays cached and a modal login opens instead.
            if (_credentialsManager.UserCredentialsExists())
            {
                Clear();
                await _navigationService.NavigateAndCloseCurrent<LoginShellViewModel>(viewModelToClose);
            }
            else
            {
                await _navigationService.NavigateAndCloseCurrent<ModalLoginViewModel>(viewModelToClose);
            }
        }

        public async Task LogOutBeforeSleep(IMvxViewModel viewModelToClose)
        {
            // The modal login gets the current login prefilled only when stored credentials exist;
            // otherwise the email is empty.
            var email = string.Empty;

            await LogOutRequest();

            if (_credentialsManager.UserCredentialsExists())
            {
                Clear();
                email = _login;
            }

            await _navigationService.NavigateAndCloseCurrent<ModalLoginViewModel,ModalLoginParameterModel>(
                viewModelToClose,
                new ModalLoginParameterModel()
                {
                    Email = email
                });
        }

        /// <inheritdoc />
        public void Clear()
        {
            _signInResult = null;
        }

        private Task LogOutRequest()
        {
            // Azure users are signed out asynchronously by user name; others are logged out
            // synchronously and a completed task is returned.
            if (ApplicationContext.Instance.IsAzureUser)
            {
                return _azureAdAuthenticationService.SignOutAsync(ApplicationContext.Instance.UserName);
            }
            _userService.LogoutUser();
            return Task.CompletedTask;
        }
    }
}
