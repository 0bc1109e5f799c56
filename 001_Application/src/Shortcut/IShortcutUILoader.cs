/*
 * Declares loading the shortcut UI from a processing status and a processor context.
 */
using System.Threading.Tasks;
using Domain.Shortcut;

namespace Application.Shortcut
{
    public interface IShortcutUILoader
    {
        Task LoadAsync(ShortcutProcessingStatus shortcutProcessingStatus, ShortcutProcessorContext context);
    }
}
