/*
 * Shortcut-chain step that checks the stored credentials before a shortcut is opened. Users for
 * whom RolesHelper.IsAzureUser holds skip every check. Otherwise it deletes the shortcut when no
 * credentials exist, shows a modal alert when MFA is enabled but no PIN is set, and lets the
 * credentials service decide whether the stored credentials are still within the trusted-device
 * lifetime. It reports a status to the container, and does not authenticate anyone itself.
 */
using System.Threading.Tasks;
using AppKit;
using Application.Context;
using Application.Helpers;
using Application.Shortcut;
using Domain.Shortcut;
using MvvmCross.Base;
using NLog;

namespace Presentation.Mac.Services.ShortcutServices.Processors
{
    public class CredentialProcessor : BaseShortcutProcessor
    {
        private readonly Logger _logger = LogHelper.GetLogger();
        private readonly IShortcutService _shortcutService;
        private readonly IShortcutCredentialsService _shortcutCredentialsServices;
        private readonly IMvxMainThreadAsyncDispatcher _mainThreadAsyncDispatcher;

        public CredentialProcessor(
            IShortcutService shortcutService,
            IShortcutCredentialsService shortcutCredentialsServices,
            IMvxMainThreadAsyncDispatcher mainThreadAsyncDispatcher)
        {
            _shortcutService = shortcutService;
            _shortcutCredentialsServices = shortcutCredentialsServices;
            _mainThreadAsyncDispatcher = mainThreadAsyncDispatcher;
        }

        public override async Task<ShortcutProcessingStatus> HandleAsync(ExtendedShortcutProcessorContext context)
        {
            // This check comes first, so these users pass even when context.Credentials is null.
            if (RolesHelper.IsAzureUser(context.SignInResult.DomainOrigin))
            {
                return ShortcutProcessingStatus.ProcessSuccess;
            }

            if (context.Credentials == null)
            {
                LogHelper.LogInfo(_logger, nameof(HandleAsync), "No credentials are found");
                // The shortcut file is deleted before Stop is returned, so a shortcut with no
                // saved credentials cannot be opened again.
                _shortcutService.DeleteShortcut(context.FilePath);
                return ShortcutProcessingStatus.Stop;
            }

            if (context.SignInResult.IsMfaEnabled && context.SignInResult.IsMfaPinSetup == false)
            {
                LogHelper.LogError(_logger, nameof(HandleAsync), "Mfa is not set up");
                // The closure writes this value on the main thread. It is read only after the
                // dispatch has been awaited, so it holds the button the user clicked.
                var result = (nint)0;
                await _mainThreadAsyncDispatcher.ExecuteOnMainThreadAsync(() =>
                {
                    var alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Critical,
                        InformativeText = "Please set up your MFA to proceed with Shortcut",
                        MessageText = "MFA required for Shortcut"
                    };
                    alert.AddButton("Cancel").Bordered = true;
                    alert.AddButton("Open Mac Connector");
                    // RunModal blocks the main thread until a button is pressed. The buttons are
                    // numbered in the order they were added.
                    result = alert.RunModal();
                });

                // The second button added is "Open Mac Connector", so it maps to Retry. Cancel or
                // any other return value maps to Stop.
                if (result == (nint)NSAlertButtonReturn.Second)
                {
                    return ShortcutProcessingStatus.Retry;
                }

                return ShortcutProcessingStatus.Stop;
            }

            var isValid = _shortcutCredentialsServices.IsCredentialsValid(
                context.Credentials,
                context.SignInResult.TrustedDeviceExpirationDays);
            if (isValid)
            {
                return ShortcutProcessingStatus.ProcessSuccess;
            }

            // Credentials that exist but are no longer valid lead to AuthCredentials, which tells
            // the caller to ask for credentials again. The shortcut is not deleted.
            return ShortcutProcessingStatus.AuthCredentials;
        }
    }
}
