/*
 * Accepts every context, so it acts as the catch-all that launches the session with stored
 * credentials. It authenticates the trusted device with the stored credentials and the shortcut's
 * device id. On DeviceIsIncorrect it deletes the stored credentials and the shortcut file. On
 * Success it starts the RDP session. Both of these end with Success status, while Failure shows
 * Disconnected and returns early.
 */
using NLog;
using System.Threading.Tasks;
using Application.Helpers;
using Domain.Shortcut;

using LogLevel = Domain.Common.Logging.LogLevel;
using Error = Domain.Common.Error;

namespace Application.Shortcut.Handlers
{
    internal sealed class RunRdpSessionHandler : IShortcutHandler
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(RunRdpSessionHandler).FullName);
        private readonly IShortcutCredentialsService _credentialsService;
        private readonly IShortcutService _shortcutService;
        private readonly IShortcutUILoader _shortcutUiLoader;
        private readonly ITrustedDeviceAuthenticationService _trustedDeviceAuthenticationService;

        public RunRdpSessionHandler(IShortcutUILoader shortcutUiLoader, IShortcutCredentialsService credentialsService,
            IShortcutService shortcutService, ITrustedDeviceAuthenticationService trustedDeviceAuthenticationService)
        {
            _credentialsService = credentialsService;
            _shortcutService = shortcutService;
            _shortcutUiLoader = shortcutUiLoader;
            _trustedDeviceAuthenticationService = trustedDeviceAuthenticationService;
        }

        public bool CanHandle(ShortcutProcessorContext context) => true;

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // Both Credentials and ShortcutData are dereferenced, so they must be non-null by the
            // time this handler runs.
            var authResult = await AuthenticateDeviceAsync(context.Credentials, context.ShortcutData.DeviceId);
            switch (authResult)
            {
                case AuthenticationResult.DeviceIsIncorrect:
                    // The stored credentials and the shortcut are both removed, so the same file
                    // cannot be retried on this device.
                    DeleteCredentials(context.Credentials);
                    _shortcutService.DeleteShortcut(context.FilePath);
                    break;
                case AuthenticationResult.Success:
                    // The boolean result of starting the session is not used.
                    await TryStartRdpSessionAsync(context);
                    break;
                case AuthenticationResult.Failure:
                    await _shortcutUiLoader.LoadAsync(ShortcutProcessingStatus.Disconnected, context);
                    // This return skips the Success load below, so Failure shows only
                    // Disconnected.
                    return;
            }

            // Any AuthenticationResult value not listed in the switch also falls through to
            // Success.
            await _shortcutUiLoader.LoadAsync(ShortcutProcessingStatus.Success, context);
        }

        /// <summary>
        /// Logs the incorrect-device and failure outcomes, then returns the service result
        /// unchanged for the switch.
        /// </summary>
        private async Task<AuthenticationResult> AuthenticateDeviceAsync(Domain.Credentials credentials, string deviceId)
        {
            LogHelper.LogInfo(_logger, "AuthenticateDeviceAsync", "Authenticate TrustedDevice");

            var result = await _trustedDeviceAuthenticationService.AuthenticateDeviceAsync(credentials, deviceId);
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

        private void DeleteCredentials(Domain.Credentials credentials)
        {
            // Removal is keyed only by the username from the credentials.
            _credentialsService.TryDeleteCredentials(credentials.Username);
        }

        private void LogError(Error error)
        {
            LogHelper.LogError(_logger, "OpenShortcut", error.Exception, error.Message, error.AdditionalParams);
        }

        private async Task<bool> TryStartRdpSessionAsync(ShortcutProcessorContext context)
        {
            // The full stored credentials are passed on, unlike the Azure path, which sends a
            // username only.
            return await _shortcutService.StartRdpFromShortcut(context.ShortcutData, context.Credentials); 
        }
    }
}
