using System.Threading.Tasks;
using Application.Shortcut;

namespace Presentation.Mac.Services.ShortcutServices.Processors
{
    /// <summary>
    /// One step of the shortcut chain run by ShortcutProcessorContainer. A step that returned
    /// ProcessSuccess is marked completed and skipped when the chain resumes.
    /// </summary>
    public interface IShortcutChainProcessor
    {
        bool IsCompleted { get; set; }

        Task<ShortcutProcessingStatus> HandleAsync(ExtendedShortcutProcessorContext context);
    }
}
