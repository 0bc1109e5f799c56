/*
 * Stops processing when the shortcut path does not point to an existing file. It logs the path as
 * an error and loads the UI with LoginFailure status, without deleting anything.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Application.Helpers;
using Domain.Common.Logging;
using Domain.Shortcut;
using NLog;

namespace Application.Shortcut.Handlers
{
    internal sealed class ShortcutFileNotFoundHandler : IShortcutHandler
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(ShortcutFileNotFoundHandler).FullName);
        private readonly IShortcutUILoader _shortcutUILoader;

        public ShortcutFileNotFoundHandler(IShortcutUILoader shortcutUILoader)
        {
            _shortcutUILoader = shortcutUILoader;
        }

        public bool CanHandle(ShortcutProcessorContext context)
            => !File.Exists(context.FilePath);


        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            LogError(context);
            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.LoginFailure, context);
        }

        private void LogError(ShortcutProcessorContext context)
        {
            // The offending path is logged under the "shortcutFile" key.
            LogHelper.LogError(_logger, "OpenShortcut", "Shortcut path is invailid or file does not exist", new Dictionary<string, object>
            {
                { "shortcutFile", context.FilePath },
            });
        }
    }
}
