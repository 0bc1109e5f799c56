/*
 * Declares a shortcut handler that reports whether it accepts a processor context, and handles
 * that context.
 */
using System.Threading.Tasks;

namespace Application.Shortcut.Handlers
{
    internal interface IShortcutHandler
    {
        bool CanHandle(ShortcutProcessorContext context);

        Task HandleAsync(ShortcutProcessorContext context);
    }
}
