/*
 * Result that a shortcut child screen hands back to the loading screen when it closes.
 */
namespace Presentation.Core.ViewModels.Shortcut
{
    using Application.Shortcut;
    using Domain.Shortcut;

    public class ShortcutViewModelResult
    {
        public bool IsCompleted { get; }
        public ExtendedShortcutProcessorContext Context { get; }
        public ShortcutProcessingStatus Status { get; }

        public ShortcutViewModelResult(bool isCompleted, ExtendedShortcutProcessorContext context)
        {
            IsCompleted = isCompleted;
            Context = context;
        }

        /// <summary>
        /// Failure form: Context stays null, and the first constructor leaves Status at the enum's
        /// default, so Status means something only when IsCompleted is false.
        /// </summary>
        public ShortcutViewModelResult(ShortcutProcessingStatus status)
        {
            IsCompleted = false;
            Status = status;
        }
    }
}
