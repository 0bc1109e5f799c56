/*
 * Processes a shortcut file in steps. ProcessShortcutFile starts from a path and
 * ContinueProcessFile resumes from the returned context. Each returns a status paired with that
 * context and accepts a cancellation token.
 */
using Application.Shortcut;
using Domain.Shortcut;
using System.Threading;
using System.Threading.Tasks;

namespace Presentation.Core.Services
{
    public interface IShortcutHandler
    {
        string PathToRunningFile { get; }

        Task<(ShortcutProcessingStatus, ExtendedShortcutProcessorContext)> ProcessShortcutFile(string pathToShortcut, CancellationToken ct);

        Task<(ShortcutProcessingStatus, ExtendedShortcutProcessorContext)> ContinueProcessFile(ExtendedShortcutProcessorContext context, CancellationToken ct);

    }
}
