/*
 * Shortcut-chain step that checks the shortcut file belongs to this device. It asks the
 * trusted-device service whether the DeviceId stored in the shortcut is the current one or
 * compatible with it. If not, it removes the saved credentials for that username, logs the reason
 * and deletes the shortcut file. It reports either Stop or ProcessSuccess, and works synchronously
 * behind a completed Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.Helpers;
using Application.Shortcut;
using Domain.Shortcut;
using NLog;

namespace Presentation.Mac.Services.ShortcutServices.Processors
{
    public class ShortcutFileProcessor : BaseShortcutProcessor
    {
        private readonly Logger _logger = LogHelper.GetLogger();
        private readonly ITrustedDeviceService _trustedDeviceService;
        private readonly IShortcutCredentialsService _shortcutCredentialsService;
        private readonly IShortcutService _shortcutService;

        public ShortcutFileProcessor(
            ITrustedDeviceService trustedDeviceService,
            IShortcutCredentialsService shortcutCredentialsService,
            IShortcutService shortcutService)
        {
            _trustedDeviceService = trustedDeviceService;
            _shortcutCredentialsService = shortcutCredentialsService;
            _shortcutService = shortcutService;
        }

        public override Task<ShortcutProcessingStatus> HandleAsync(ExtendedShortcutProcessorContext context)
        {
            if (context == null)
            {
                // A null context stops the chain without logging anything or deleting any file.
                return Task.FromResult(ShortcutProcessingStatus.Stop);
            }
            
            // When the shortcut data could not be read, the null-conditional passes a null
            // DeviceId. The trusted-device service alone decides how a null ID is judged.
            if (_trustedDeviceService.IsCurrentIdOrCompatible(context.ShortcutData?.DeviceId) == false)
            {
                if (context.Credentials is not null)
                {
                    // Credentials are removed by username before the file is deleted, so a
                    // shortcut from another device leaves no saved login behind.
                    _shortcutCredentialsService.TryDeleteCredentials(context.Credentials.Username);
                }

                LogError(context);
                _shortcutService.DeleteShortcut(context.FilePath);
                return Task.FromResult(ShortcutProcessingStatus.Stop);
            }

            return Task.FromResult(ShortcutProcessingStatus.ProcessSuccess);
        }

        private void LogError(ShortcutProcessorContext context)
        {
            // A null ShortcutData means the file could not be parsed. Otherwise the data was read,
            // but its device ID did not match. The log message tells these two cases apart.
            var errorTitle = context.ShortcutData == null
                ? "Unable to read shortcut data. It was corrupted or modified"
                : "The shortcut is invalid. It's originated from another device";
            var parameters = new Dictionary<string, object>
            {
                { "shortcutFile", context.FilePath }
            };
            LogHelper.LogError(_logger, "OpenShortcut", errorTitle, parameters);
        }
    }
}
