/*
 * Rejects shortcut files that could not be read or that belong to another device. It is chosen
 * when the shortcut data is null or its device id is neither the current id nor a compatible one.
 * Handling removes the stored credentials for the user if the context has any, logs which of the
 * two cases applied, deletes the shortcut file and loads the UI with Success status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Domain;
using Domain.Common.Logging;
using Domain.Shortcut;
using NLog;
using Application.Helpers;

namespace Application.Shortcut.Handlers
{
    internal sealed class CorruptedShortcutFileHandler : IShortcutHandler
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(CorruptedShortcutFileHandler).FullName);
        private readonly IShortcutCredentialsService _credentialsService;
        private readonly IShortcutUILoader _shortcutUILoader;
        private readonly IShortcutService _shortcutService;
        private readonly ITrustedDeviceService _trustedDeviceService;

        public CorruptedShortcutFileHandler(
            IShortcutUILoader shortcutUILoader,
            IShortcutCredentialsService credentialsService,
            IShortcutService shortcutService,
            ITrustedDeviceService trustedDeviceService)
        {
            _credentialsService = credentialsService;
            _shortcutUILoader = shortcutUILoader;
            _shortcutService = shortcutService;
            _trustedDeviceService = trustedDeviceService;
        }

        public bool CanHandle(ShortcutProcessorContext context)
           => context.ShortcutData == null || !BelongsToCurrentDevice(context.ShortcutData);


        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // Credentials may be absent for an unreadable file, so deletion is done only when they
            // exist, keyed by username.
            if (context.Credentials != null)
            {
                DeleteCredentials(context.Credentials);
            }
            LogError(context);
            // The file is deleted on both the unreadable and the foreign-device path.
            _shortcutService.DeleteShortcut(context.FilePath);
            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.Success, context);
        }


        private bool BelongsToCurrentDevice(ShortcutData data)
        {
            // A compatible id counts as belonging to this device, as well as the exact current id.
            return _trustedDeviceService.IsCurrentIdOrCompatible(data.DeviceId);
        }

        private void DeleteCredentials(Credentials credentials)
        {
            _credentialsService.TryDeleteCredentials(credentials.Username);
        }

        private void LogError(ShortcutProcessorContext context)
        {
            // Null data means the file could not be read; otherwise CanHandle accepted it, so the
            // device must be foreign.
            string errorMessage = context.ShortcutData == null
                ? "Unable to read shortcut data. It was corrupted or modified."
                : "The shortcut is invalid. It's originated from another device.";

            // The file path is logged under the "shortcutFile" key.
            var additionalParams = new Dictionary<string, object> { { "shortcutFile", context.FilePath } };
            LogHelper.LogError(_logger, "OpenShortcut", errorMessage, additionalParams);
        }
    }
}
