/*
 * Declares one asynchronous step that processes a shortcut file path.
 */
using System.Threading.Tasks;

namespace Application.Shortcut
{
    public interface IShortcutProcessor
    {
        Task ProcessAsync(string filePath);
    }
}
