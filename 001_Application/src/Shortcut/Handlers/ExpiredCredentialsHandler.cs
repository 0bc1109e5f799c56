/*
 * Handles a shortcut whose stored credentials are no longer valid under the trusted-device
 * expiration days from the sign-in result. If MFA is enabled but the PIN is not set up, it logs an
 * error and shows LoginFailure; otherwise it shows Disconnected. Neither the credentials nor the
 * shortcut file are deleted.
 */
using System.Threading.Tasks;
using Application.Helpers;
using Domain.Common.Logging;
using Domain.Shortcut;
using NLog;

namespace Application.Shortcut.Handlers
{
    internal class ExpiredCredentialsHandler : IShortcutHandler
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(ExpiredCredentialsHandler).FullName);
        private readonly IShortcutCredentialsService _shortcutCredentials;
        private readonly IShortcutUILoader _shortcutUILoader;

        public ExpiredCredentialsHandler(IShortcutUILoader shortcutUILoader, IShortcutCredentialsService shortcutCredentials)
        {
            _shortcutCredentials = shortcutCredentials;
            _shortcutUILoader = shortcutUILoader;
        }

        public bool CanHandle(ShortcutProcessorContext context)
            => !_shortcutCredentials.IsCredentialsValid(context.Credentials, context.SignInResult.TrustedDeviceExpirationDays);

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // Both flags must match: MFA on and no PIN yet. Any other combination goes to
            // Disconnected.
            if (context.SignInResult.IsMfaEnabled && !context.SignInResult.IsMfaPinSetup)
            {
                LogHelper.LogError(_logger, "OpenShortcut", "Mfa is not set up.");
                await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.LoginFailure, context);
                return;
            }

            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Disconnected, context);
        }
    }
}
