/*
 * Ends shortcut processing when no stored credentials were found. It logs this at info level,
 * deletes the shortcut file and loads the UI with LoginFailure status.
 */
using System.Threading.Tasks;
using Application.Helpers;
using Domain.Common.Logging;
using Domain.Shortcut;
using NLog;

namespace Application.Shortcut.Handlers
{
    internal sealed class CredentialsNotFoundHandler : IShortcutHandler
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(CredentialsNotFoundHandler).FullName);
        private readonly IShortcutUILoader _shortcutUILoader;
        private readonly IShortcutService _shortcutService;

        public CredentialsNotFoundHandler(IShortcutUILoader shortcutUILoader, IShortcutService shortcutService)
        {
            _shortcutUILoader = shortcutUILoader;
            _shortcutService = shortcutService;
        }

        public bool CanHandle(ShortcutProcessorContext context)
            => context.Credentials == null;

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            LogHelper.LogInfo(_logger, "HandleAsync", "No credentials are found.");
            // The shortcut is removed because it cannot be used without credentials.
            _shortcutService.DeleteShortcut(context.FilePath);
            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.LoginFailure, context);
        }
    }
}
