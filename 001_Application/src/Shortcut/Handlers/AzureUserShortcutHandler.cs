/*
 * Opens an RDP shortcut for a user whose sign-in came from Azure AD. It is chosen only when a
 * sign-in result exists and its domain origin is Azure. It first tries a silent Azure AD sign-in
 * for the shortcut's username; if that fails, it shows the Disconnected screen and stops.
 * Otherwise it authenticates the trusted device by the shortcut's device id. An incorrect device
 * deletes the shortcut file, and success starts the RDP session. After device authentication,
 * whatever its result, the UI is loaded with Success status.
 */
using NLog;
using System.Threading.Tasks;
using Application.Helpers;
using Application.Services.AzureAd;
using Domain.Shortcut;

using LogLevel = Domain.Common.Logging.LogLevel;
using Error = Domain.Common.Error;

namespace Application.Shortcut.Handlers
{
    internal sealed class AzureUserShortcutHandler : IShortcutHandler
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(AzureUserShortcutHandler).FullName);
        private readonly IAzureAdAuthenticationService _azureAdAuthenticationService;
        private readonly IShortcutService _shortcutService;
        private readonly IShortcutUILoader _shortcutUiLoader;
        private readonly ITrustedDeviceAuthenticationService _trustedDeviceAuthenticationService;

        public AzureUserShortcutHandler(IShortcutUILoader shortcutUiLoader, IAzureAdAuthenticationService azureAdAuthenticationService,
            IShortcutService shortcutService, ITrustedDeviceAuthenticationService trustedDeviceAuthenticationService)
        {
            _azureAdAuthenticationService = azureAdAuthenticationService;
            _shortcutService = shortcutService;
            _shortcutUiLoader = shortcutUiLoader;
            _trustedDeviceAuthenticationService = trustedDeviceAuthenticationService;
        }

        public bool CanHandle(ShortcutProcessorContext context)
            => context.SignInResult != null && RolesHelper.IsAzureUser(context.SignInResult.DomainOrigin);

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // A null username or a failed silent sign-in both lead to Disconnected, and device
            // authentication is skipped.
            if (!await CanStartRdpSessionAsync(context.ShortcutData.Username))
            {
                await _shortcutUiLoader.LoadAsync(ShortcutProcessingStatus.Disconnected, context);
                return;
            }

            var authResult = await AuthenticateDeviceAsync(context.ShortcutData.DeviceId);

            if (authResult == AuthenticationResult.DeviceIsIncorrect)
            {
                LogError(Error.FromMessage("There is an attempt to run the shortcut file on the incorrect trusted device."));
                // Only the shortcut file is removed; no stored credentials are deleted on this
                // path.
                _shortcutService.DeleteShortcut(context.FilePath);
            }
            else if (authResult == AuthenticationResult.Success)
            {
                // The boolean result of starting the session is not used here.
                await TryStartRdpSessionAsync(context);
            }

            // Reached for DeviceIsIncorrect, Success and Failure alike, so a failed device
            // authentication also ends with Success status.
            await _shortcutUiLoader.LoadAsync(ShortcutProcessingStatus.Success, context);
        }


        /// <summary>
        /// Logs the incorrect-device and failure outcomes, then returns the service result
        /// unchanged for HandleAsync to act on.
        /// </summary>
        private async Task<AuthenticationResult> AuthenticateDeviceAsync(string deviceId)
        {
            LogHelper.LogInfo(_logger, "AuthenticateDeviceAsync", "Authenticate TrustedDevice");

            var result = await _trustedDeviceAuthenticationService.AuthenticateDeviceForAzureUserAsync(deviceId);
            if (result == AuthenticationResult.DeviceIsIncorrect)
            {
                LogError(Error.FromMessage("There is an attempt to run the shortcut file on the incorrect trusted device."));
            }
            else if (result == AuthenticationResult.Failure)
            {
                LogError(Error.FromMessage("Unable to authenticate user"));
            }

            return result;
        }

        private async Task<bool> CanStartRdpSessionAsync(string userName)
        {
            // A shortcut without a username cannot be signed in silently, so it counts as a
            // failure without calling the service.
            if (userName == null)
            {
                return false;
            }

            return await _azureAdAuthenticationService.TryAuthenticateInSilentModeAsync(userName);
        }

        private void LogError(Error error)
        {
            // All errors here are logged under the "OpenShortcut" operation name, with the
            // exception and extra parameters carried by Error.
            LogHelper.LogError(_logger, "OpenShortcut", error.Exception, error.Message, error.AdditionalParams);
        }

        private async Task<bool> TryStartRdpSessionAsync(ShortcutProcessorContext context)
        {
            // The credentials carry only the username, with no password, because this path relies
            // on the Azure AD sign-in.
            var credentials = new Domain.Credentials { Username = context.ShortcutData.Username };
            return await _shortcutService.StartRdpFromShortcut(context.ShortcutData, credentials);
        }
    }
}
