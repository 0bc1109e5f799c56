/*
 * Picks the first screen when the app starts. A shortcut file path from the shortcut handler leads
 * to the shortcut loading screen. Otherwise, stored credentials, a sign-in attempt and that
 * attempt's result decide between the modal login and the login shell. The sign-in runs on a
 * background task while the start thread waits for its outcome.
 */
using System;
using System.Threading.Tasks;
using Application.User;
using Common.Enums;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NLog;
using Presentation.Core.ViewModels.Login;
using Application.Services.Credentials;
using Microsoft.AppCenter.Analytics;
using Presentation.Core.Services;
using Microsoft.AppCenter.Crashes;
using Presentation.Core.ViewModels.Shortcut;

namespace Presentation.Core
{
    public class AppStart: MvxAppStart
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(AppStart).FullName);
        private readonly ICredentialsManager _credentialsManager;
        private readonly ILoginManagerService _loginManagerService;
        private readonly IShortcutHandler _shortcutHandler;

        public AppStart(
            IMvxApplication application,
            IMvxNavigationService navigationService,
            ICredentialsManager credentialsManager,
            ILoginManagerService loginManagerService,
            IShortcutHandler shortcutHandler)
            : base(application, navigationService)
        {
            _credentialsManager = credentialsManager;
            _loginManagerService = loginManagerService;
            _shortcutHandler = shortcutHandler;
        }

        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            // A non-blank path means the app was opened with a shortcut file, and that takes
            // priority over the stored-credential flow.
            if (!string.IsNullOrWhiteSpace(_shortcutHandler.PathToRunningFile))
                await NavigationService.Navigate<LoadingShortcutViewModel, string>(_shortcutHandler.PathToRunningFile);

            else
                await NavigateToMainFlow();
        }
        
        /// <summary>
        /// Only one path reaches the login shell: stored credentials exist, the sign-in returns
        /// true, and the sign-in result is neither from Azure AD nor has remember-me turned off.
        /// For example, a user with remember-me on and a non-Azure origin goes to the shell, and
        /// every other case lands on the modal login.
        /// </summary>
        public async Task NavigateToMainFlow()
        {
            if (_credentialsManager.UserCredentialsExists())
            {
                if (PerformSignIn())
                {
                    var signInResult = await _loginManagerService.GetSignInResult();
                    if (signInResult.DomainOrigin == DomainOrigin.AzureAd || signInResult.IsRememberMeEnabled == false)
                    {
                        _logger.Info("Navigate to modal");
                        await NavigationService.Navigate<ModalLoginViewModel>();
                        _logger.Info("Modal initialized");
                    }
                    else 
                    {
                        _logger.Info("Navigate to shell");
                        await NavigationService.Navigate<LoginShellViewModel>();
                        _logger.Info("Shell initialized");
                    }
                }
                else
                {
                    _logger.Info("Navigate to modal");
                    await NavigationService.Navigate<ModalLoginViewModel>();
                    _logger.Info("Modal initialized");
                }
            }
            else 
            {
                _logger.Info("Navigate to modal");
                await NavigationService.Navigate<ModalLoginViewModel>();
                _logger.Info("Modal initialized");
            }
        }

        /// <summary>
        /// Runs the sign-in on a thread-pool task and blocks the caller on tcs.Task.Result until
        /// that task finishes. Any exception, including one from reading the stored credentials, is
        /// turned into false, logged and sent to App Center crash tracking, so the caller sees a
        /// plain failed sign-in.
        /// </summary>
        private bool PerformSignIn()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            
            Task.Run(async () =>
            {
                try
                {
                    // sign in here
                    var result = await _loginManagerService.PerformSignin(_credentialsManager.GetUserCredentials().Username); 
                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    // The result is set before logging, so the waiting caller is released even
                    // before the error is recorded.
                    tcs.SetResult(false);
                    _logger.Error(ex);
                    Crashes.TrackError(ex);
                }
            });
            
            return tcs.Task.Result;
        }
    }
}
