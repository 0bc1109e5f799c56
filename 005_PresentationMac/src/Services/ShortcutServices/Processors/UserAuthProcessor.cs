/*
 * Shortcut-chain step that authenticates the trusted device recorded in the shortcut. It first
 * asks for a shortcut MFA step when the user has not logged in and the sign-in result requires it.
 * Users for whom RolesHelper.IsAzureUser holds go through a silent Azure AD sign-in, then device
 * authentication for Azure users. Other users authenticate the device with the stored credentials,
 * but only when they have not already logged in. A device mismatch deletes the saved credentials
 * and the shortcut, then returns Retry.
 */
using System.Threading.Tasks;
using Application.Context;
using Application.Helpers;
using Application.Services.AzureAd;
using Application.Shortcut;
using Domain.Shortcut;
using NLog;

namespace Presentation.Mac.Services.ShortcutServices.Processors
{
    public class UserAuthProcessor : BaseShortcutProcessor
    {
        private readonly Logger _logger = LogHelper.GetLogger();
        private readonly IAzureAdAuthenticationService _azureAdAuthenticationService;
        private readonly IShortcutService _shortcutService;
        private readonly IShortcutCredentialsService _shortcutCredentialsService;
        private readonly ITrustedDeviceAuthenticationService _trustedDeviceAuthenticationService;

        public UserAuthProcessor(
            IAzureAdAuthenticationService azureAdAuthenticationService,
            IShortcutService shortcutService,
            IShortcutCredentialsService shortcutCredentialsService,
            ITrustedDeviceAuthenticationService trustedDeviceAuthenticationService)
        {
            _azureAdAuthenticationService = azureAdAuthenticationService;
            _shortcutService = shortcutService;
            _shortcutCredentialsService = shortcutCredentialsService;
            _trustedDeviceAuthenticationService = trustedDeviceAuthenticationService;
        }

        public override async Task<ShortcutProcessingStatus> HandleAsync(ExtendedShortcutProcessorContext context)
        {
            // SignInResult is read without a null check, so this step expects an earlier step or
            // the caller to have filled it in.
            if (!context.IsLoginPassed && context.SignInResult.IsShortcutMfaRequired)
            {
                // This status is returned only while IsLoginPassed is false. Once the caller marks
                // the login as passed and runs the chain again, this step moves on to device
                // authentication.
                return ShortcutProcessingStatus.ShortcutMfaRequired;
            }

            return await AuthDeviceAsync(context);
        }

        private async Task<ShortcutProcessingStatus> AuthDeviceAsync(ExtendedShortcutProcessorContext context)
        {
            LogHelper.LogInfo(_logger, nameof(AuthDeviceAsync), "Authenticate TrustedDevice");
            if (RolesHelper.IsAzureUser(context.SignInResult.DomainOrigin))
            {
                return await AzureAuth(context);
            }

            if (!context.IsLoginPassed)
            {
                // For non-Azure users who have not logged in, the device is checked using the
                // stored credentials and the DeviceId from the shortcut file.
                var authResult = await _trustedDeviceAuthenticationService.AuthenticateDeviceAsync(
                    context.Credentials, 
                    context.ShortcutData.DeviceId);
                return CheckAuthResult(authResult, context);
            }

            // A non-Azure user who has already logged in skips device authentication entirely.
            return ShortcutProcessingStatus.ProcessSuccess;
        }

        private async Task<ShortcutProcessingStatus> AzureAuth(ExtendedShortcutProcessorContext context)
        {
            // Short-circuit order matters. Silent sign-in is tried only when the user has not
            // logged in and stay-signed-in is enabled. If it is disabled or the silent attempt
            // fails, AuthCredentials asks for an interactive sign-in.
            if (!context.IsLoginPassed &&
                (!ApplicationContext.Instance.IsAzureAdStaySignedInEnabled ||
                !await _azureAdAuthenticationService.TryAuthenticateInSilentModeAsync(
                    context.ShortcutData.Username,
                    default)))
            {
                return ShortcutProcessingStatus.AuthCredentials;
            }

            // Unlike the non-Azure path, device authentication here runs even after a passed
            // login. The token passed is the default, so the call cannot be cancelled.
            var authResult = await _trustedDeviceAuthenticationService.AuthenticateDeviceForAzureUserAsync(
                context.ShortcutData.DeviceId,
                default);
            return CheckAuthResult(authResult, context);
        }

        private ShortcutProcessingStatus CheckAuthResult(AuthenticationResult authResult, ExtendedShortcutProcessorContext context)
        {
            // Only NonCompatibleDevices is treated as a failure. Every other result, whatever its
            // value, lets the chain continue.
            if (authResult == AuthenticationResult.NonCompatibleDevices)
            {
                LogHelper.LogError(_logger, nameof(HandleAsync), "There is an attempt to run the shortcut file on the incorrect trusted device");
                if (context.Credentials != null)
                {
                    _shortcutCredentialsService.TryDeleteCredentials(context.Credentials.Username);
                }
                _shortcutService.DeleteShortcut(context.FilePath);
                // Retry follows the deletion of the credentials and the shortcut. When the chain
                // runs again, the earlier steps meet a shortcut with no file or credentials behind
                // it.
                return ShortcutProcessingStatus.Retry;
            }

            return ShortcutProcessingStatus.ProcessSuccess;
        }
    }
}
