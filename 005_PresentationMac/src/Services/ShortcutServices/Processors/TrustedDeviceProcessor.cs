/*
 * Shortcut-chain step that requires the sign-in result to allow trusted devices. If none is
 * available, or trusted devices are not allowed, it logs an error and deletes the shortcut file
 * when a path is present.
 */
using System.Threading.Tasks;
using Application.Helpers;
using Application.Shortcut;
using Domain.Shortcut;
using NLog;

namespace Presentation.Mac.Services.ShortcutServices.Processors
{
    public class TrustedDeviceProcessor : BaseShortcutProcessor
    {
        private readonly Logger _logger = LogHelper.GetLogger();
        private readonly IShortcutService _shortcutService;

        public TrustedDeviceProcessor(IShortcutService shortcutService)
        {
            _shortcutService = shortcutService;
        }

        public override Task<ShortcutProcessingStatus> HandleAsync(ExtendedShortcutProcessorContext context)
        {
            if (context.SignInResult == null || context.SignInResult.CanHaveTrustedDevice == false)
            {
                LogHelper.LogError(_logger, nameof(HandleAsync), "Trusted Device is not enabled");
                // Without a file path there is nothing to delete, so the chain stops. Otherwise
                // the file is deleted and Retry is returned, so the caller can run the chain
                // again.
                if (string.IsNullOrWhiteSpace(context.FilePath))
                {
                    return Task.FromResult(ShortcutProcessingStatus.Stop);
                }
                _shortcutService.DeleteShortcut(context.FilePath);
                return Task.FromResult(ShortcutProcessingStatus.Retry);
            }

            return Task.FromResult(ShortcutProcessingStatus.ProcessSuccess);
        }
    }
}
