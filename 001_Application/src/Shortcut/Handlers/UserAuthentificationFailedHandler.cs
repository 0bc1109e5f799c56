/*
 * Handles contexts with no sign-in result, or where the account cannot have a trusted device. It
 * always ends with LoginFailure. The shortcut file is deleted only in the trusted-device case.
 */
using System.Threading.Tasks;
using Application.Helpers;
using Domain.Common.Logging;
using Domain.Shortcut;
using NLog;

namespace Application.Shortcut.Handlers
{
    internal sealed class UserAuthentificationFailedHandler : IShortcutHandler
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(UserAuthentificationFailedHandler).FullName);
        private readonly IShortcutUILoader _shortcutUILoader;
        private readonly IShortcutService _shortcutService;

        public UserAuthentificationFailedHandler(IShortcutUILoader shortcutUILoader, IShortcutService shortcutService)
        {
            _shortcutUILoader = shortcutUILoader;
            _shortcutService = shortcutService;
        }

        public bool CanHandle(ShortcutProcessorContext context)
            => context.SignInResult == null || !context.SignInResult.CanHaveTrustedDevice;

        public async Task HandleAsync(ShortcutProcessorContext context)
        {
            // This is true only when SignInResult exists and the flag is false; a null
            // SignInResult gives null, not false, so that case skips deletion.
            if (context.SignInResult?.CanHaveTrustedDevice == false)
            {
                LogHelper.LogError(_logger, "OpenShortcut", "Trusted Device is not enabled");
                _shortcutService.DeleteShortcut(context.FilePath);
            }

            await _shortcutUILoader.LoadAsync(ShortcutProcessingStatus.LoginFailure, context);
        }
    }
}
