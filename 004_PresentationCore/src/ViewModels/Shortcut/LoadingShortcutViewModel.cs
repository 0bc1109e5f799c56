/*
 * Processes a shortcut file and walks the user through whatever the processing asks for.
 * ViewAppeared starts ProcessShortcutFile once on the thread pool; Process awaits each step,
 * attaches branding to its context, and stops when the status is Completed. Any other status hides
 * this window while HandleStatus opens a login, MFA, password or alert screen; a false answer
 * closes this window, a true one shows it again and resumes the handler from _context. Child
 * screens that finish successfully write _context, the state the loop and the handlers share.
 */
namespace Presentation.Core.ViewModels.Shortcut
{
    using Application.Shortcut;
    using Domain.Shortcut;
    using Microsoft.Extensions.Logging;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using Presentation.Core.Mvvm;
    using Presentation.Core.Services;
    using Presentation.Core.Services.Branding;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class LoadingShortcutViewModel : BaseViewModel<string>
    {
        private readonly IShortcutHandler _shortcutHandler;
        private readonly IBrandingDataProvider _brandingDataProvider;
        /// <summary>
        /// The cast yields null when the injected start object is not AppStart; it is used only for
        /// the UpdateApplication status.
        /// </summary>
        private readonly AppStart _appStart;
        /// <summary>
        /// Written by HandleStatus and NavigateToShortcutLogin when a child screen completes, and
        /// read when processing resumes.
        /// </summary>
        private ExtendedShortcutProcessorContext _context;
        private string _pathToRunningFile;
        /// <summary>
        /// Set once and never cleared, so one instance runs processing at most once.
        /// </summary>
        private bool _isProcessing;

        /// <summary>
        /// Title and description pairs for the alert screen, one pair for each status that ends
        /// processing with a message.
        /// </summary>
        private static readonly string AccIsBlockedTitle = "Your account is blocked from login";
        private static readonly string AccIsBlockedDescription = "Please contact your administrator for assistance";

        private static readonly string CannotConnectToAdTitle = "Unable to connect to Active Directory";
        private static readonly string CannotConnectToAdDescription = "Please contact your company administrator for assistance";

        private static readonly string RapidClickTitle = "Rapid click";
        private static readonly string RapidClickDescription = "Please wait 20 seconds to try again";

        private static readonly string NoInternetTitle = "No Internet connection";
        private static readonly string NoInternetDescription = "Please check your internet connection and try again";

        private static readonly string NotEnoughLicenseTitle = "All licenses are currently in use";
        private static readonly string NotEnoughLicenseDescription = "Please contact your Company Administrator to add more licenses for your domain";

        public LoadingShortcutViewModel(IViewModelContext viewModelContext,
            IShortcutHandler shortcutHandler,
            IBrandingDataProvider brandingDataProvider,
            IMvxAppStart appStart)
            : base(viewModelContext)
        {
            _shortcutHandler = shortcutHandler;
            _brandingDataProvider = brandingDataProvider;
            _appStart = appStart as AppStart;
        }

        #region Private methods

        private async Task Process(Task<(ShortcutProcessingStatus, ExtendedShortcutProcessorContext)> task)
        {
            while (true)
            {
                (ShortcutProcessingStatus status, ExtendedShortcutProcessorContext context) processingResult = await task;

                if (processingResult.context != null)
                {
                    var context = processingResult.context;
                    // Branding is fetched on every pass and stored on the context before any child
                    // screen receives it; the password update screen reads BrandingInfo when it
                    // appears.
                    context.BrandingInfo = await _brandingDataProvider.GetBranding();
                }

                // Only Completed leaves the loop; any other status goes to HandleStatus, and
                // otherwise the loop ends only when that returns false.
                if (processingResult.status == ShortcutProcessingStatus.Completed)
                {
                    break;
                }

                // The window stays hidden for the whole time the child screen runs.
                NavigationService.HideWindow(this);

                var statusResult = await HandleStatus(processingResult.status, processingResult.context);

                if (!statusResult)
                {
                    await NavigationService.Close(this);
                    return;
                }

                // Hiding the window cancelled the source; the resumed step gets a new one, which
                // the window keeps when it appears again.
                ReloadCancellationTokenSource();
                NavigationService.ShowWindow(this);

                // This resumes from _context, not from the context just received. _context is set
                // only when an MFA, login or password-update screen returns a completed result.
                task = _shortcutHandler.ContinueProcessFile(_context, CancellationTokenSource.Token);
            }

            // On success the window stays visible for four seconds before it closes.
            await Task.Delay(TimeSpan.FromSeconds(4));

            await NavigationService.Close(this);
        }

        /// <summary>
        /// Returns true when processing should resume and false when this window should close.
        /// Screens that return a result are awaited for it; alert screens are awaited and then give
        /// false. A status with no case returns true.
        /// </summary>
        private async Task<bool> HandleStatus(ShortcutProcessingStatus status, ExtendedShortcutProcessorContext context)
        {
            switch (status)
            {
                case ShortcutProcessingStatus.MfaSetupRequired:
                    {
                        var result = await NavigationService.Navigate<EnterMfaShortcutViewModel,
                            ExtendedShortcutProcessorContext, ShortcutViewModelResult>(context);
                        // A null result means the MFA screen closed without one, which ends
                        // processing.
                        if (result == null)
                        {
                            return false;
                        }

                        if (!result.IsCompleted)
                        {
                            // A child that fails reports its own status, which is handled with the
                            // original context; for example, UserBlocked from the MFA screen shows
                            // the blocked alert and returns false.
                            return await HandleStatus(result.Status, context);
                        }

                        _context = result.Context;

                        return result.IsCompleted;
                    }

                case ShortcutProcessingStatus.Failed:
                    await NavigationService.Navigate<AlertShortcutViewModel, AlertShortcutModel>(
                        new AlertShortcutModel(CannotConnectToAdTitle, CannotConnectToAdDescription));
                    return false;

                case ShortcutProcessingStatus.UserBlocked:
                    await NavigationService.Navigate<AlertShortcutViewModel, AlertShortcutModel>(
                        new AlertShortcutModel(AccIsBlockedTitle, AccIsBlockedDescription));
                    return false;

                case ShortcutProcessingStatus.MaxAttemptsExceeded:
                    // The context goes to the max-attempts screen, which reads from it whether
                    // login has passed.
                    await NavigationService.Navigate<MaxAttemptsShortcutViewModel, ExtendedShortcutProcessorContext>(context);
                    return false;

                case ShortcutProcessingStatus.NewSession:
                    {
                        var result = await NavigateToShortcutLogin(context);
                        // A null result counts as not completed.
                        return result != null && result.IsCompleted;
                    }

                case ShortcutProcessingStatus.PasswordUpdateRequired:
                    {
                        var result = await NavigationService.Navigate<UpdatePasswordShortcutViewModel, ExtendedShortcutProcessorContext, ShortcutViewModelResult>(context);
                        // _context changes only on success; a failed password update is not
                        // handled further and ends processing.
                        if (result != null && result.IsCompleted)
                        {
                            _context = result.Context;
                        }
                        return result != null && result.IsCompleted;
                    }

                case ShortcutProcessingStatus.RapidClickDelayNeeded:
                    await NavigationService.Navigate<AlertShortcutViewModel, AlertShortcutModel>(
                        new AlertShortcutModel(RapidClickTitle, RapidClickDescription));
                    return false;

                case ShortcutProcessingStatus.NotEnoughLicense:
                    await NavigationService.Navigate<AlertShortcutViewModel, AlertShortcutModel>(
                        new AlertShortcutModel(NotEnoughLicenseTitle, NotEnoughLicenseDescription));
                    return false;

                case ShortcutProcessingStatus.NotInternetConnection:
                    await NavigationService.Navigate<AlertShortcutViewModel, AlertShortcutModel>(
                        new AlertShortcutModel(NoInternetTitle, NoInternetDescription));
                    return false;

                case ShortcutProcessingStatus.UpdateApplication:
                    // The main flow is opened, and this window then closes because false is
                    // returned.
                    await _appStart.NavigateToMainFlow();
                    return false;

                case ShortcutProcessingStatus.Canceled:
                    // No screen is shown; processing just ends.
                    return false;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Chooses the login screen from the sign-in result and returns a result whose IsCompleted
        /// tells HandleStatus whether to resume.
        /// </summary>
        private async Task<ShortcutViewModelResult> NavigateToShortcutLogin(ExtendedShortcutProcessorContext context)
        {
            ShortcutViewModelResult result;

            if (Application.Helpers.RolesHelper.IsAzureUser(context.SignInResult.DomainOrigin))
            {
                result = await NavigationService.Navigate<AzureLoginShortcutViewModel,
                    ExtendedShortcutProcessorContext, ShortcutViewModelResult>(context);

                if (result != null && result.IsCompleted)
                {
                    _context = result.Context;
                }

                // The Azure result is returned as it is, and a non-completed status is not
                // handled further.
                return result;
            }

            // Non-Azure users get the password screen, or the password-with-MFA screen when
            // IsMfaEnabled is set.
            if (!context.SignInResult.IsMfaEnabled)
            {
                result = await NavigationService.Navigate<EnterPasswordShortcutViewModel,
                    ExtendedShortcutProcessorContext, ShortcutViewModelResult>(context);
            }
            else
            {
                result = await NavigationService.Navigate<EnterPasswordWithMfaShortcutViewModel,
                    ExtendedShortcutProcessorContext, ShortcutViewModelResult>(context);
            }

            if (result == null)
            {
                return null;
            }

            if (!result.IsCompleted)
            {
                // A non-completed login is resolved through HandleStatus, and its answer is
                // wrapped with the original context; if that path completes, for example through
                // MFA setup, _context has already been set there.
                bool isCompleted = await HandleStatus(result.Status, context);
                return new ShortcutViewModelResult(isCompleted, context);
            }

            // A completed login stores its context for the resumed step.
            _context = result.Context;
            return result;
        }

        #endregion

        #region BaseViewModel

        public override void Prepare(string pathToRunningFile)
        {
            // The path is only stored here; processing starts from it in ViewAppeared.
            _pathToRunningFile = pathToRunningFile;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Processing starts once; when the window comes back after a child screen, the
            // running loop resumes it.
            if (_isProcessing)
            {
                return;
            }

            _isProcessing = true;

            // The token is read when the task starts. The task is not awaited, and the
            // continuation runs only on a fault and logs the message; an exception in Process is
            // otherwise not surfaced.
            Task.Run(() => Process(_shortcutHandler.ProcessShortcutFile(_pathToRunningFile, CancellationTokenSource.Token))
                .ContinueWith(exTask =>
                {
                    Log.LogError(exTask.Exception?.Message);
                }, TaskContinuationOptions.OnlyOnFaulted));
        }

        #endregion
    }
}
