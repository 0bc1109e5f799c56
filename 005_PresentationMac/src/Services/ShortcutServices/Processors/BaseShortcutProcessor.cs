/*
 * Base for shortcut chain steps: each subclass implements HandleAsync to return a status and
 * carries a settable IsCompleted flag.
 */
using System.Threading.Tasks;
using Application.Shortcut;
using Domain.Shortcut;

namespace Presentation.Mac.Services.ShortcutServices.Processors
{
    public abstract class BaseShortcutProcessor : IShortcutChainProcessor
    {
        public abstract Task<ShortcutProcessingStatus> HandleAsync(ExtendedShortcutProcessorContext context);
        public bool IsCompleted { get; set; }
    }
}
