using System.Windows.Input;

namespace Presentation.Mac.Helpers
{
    /// <summary>
    /// A field that runs a command with its current text on every edit.
    /// </summary>
    public interface ITextChanged
    {
        ICommand TextChangedCommand { get; set; }
    }
}
