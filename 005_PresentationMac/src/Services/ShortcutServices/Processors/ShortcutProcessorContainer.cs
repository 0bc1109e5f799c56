/*
 * Runs a chain of shortcut processors in the order they were added, passing the same context to
 * each. The chain stops at the first status other than ProcessSuccess and returns that status with
 * the context. Each processor that succeeds is marked completed, so calling StartProcessing again
 * skips the steps that already passed and resumes at the one that returned Retry or another
 * status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Shortcut;
using Domain.Shortcut;

namespace Presentation.Mac.Services.ShortcutServices.Processors
{
    public class ShortcutProcessorContainer
    {
        private readonly List<IShortcutChainProcessor> _processors = new List<IShortcutChainProcessor>();

        public ShortcutProcessorContainer AddProcessor(IShortcutChainProcessor processor)
        {
            _processors.Add(processor);
            // Returning the container lets setup code chain several AddProcessor calls.
            return this;
        }

        public async Task<(ShortcutProcessingStatus status, ExtendedShortcutProcessorContext context)> StartProcessing(
            ExtendedShortcutProcessorContext context,
            CancellationToken ct)
        {
            if (_processors.Count <= 0)
            {
                // An empty chain reports Stop, not success, so a container with no steps never
                // opens a shortcut.
                return (ShortcutProcessingStatus.Stop, context);
            }

            var status = ShortcutProcessingStatus.Stop;
            foreach (var shortcutProcessor in _processors.Where(shortcutProcessor => shortcutProcessor.IsCompleted == false))
            {
                // Cancellation is checked only between processors. A HandleAsync call that is
                // already running is not interrupted.
                if (ct.IsCancellationRequested)
                {
                    return (ShortcutProcessingStatus.Stop, context);
                }

                status = await shortcutProcessor.HandleAsync(context);
                if (status != ShortcutProcessingStatus.ProcessSuccess)
                {
                    return (status, context);
                }

                shortcutProcessor.IsCompleted = true;
            }

            // If every processor was already completed before this call, the loop body never runs
            // and the initial Stop is returned.
            return (status, context);
        }
    }
}
