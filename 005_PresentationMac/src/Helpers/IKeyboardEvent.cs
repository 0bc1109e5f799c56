using System.Windows.Input;

namespace Presentation.Mac.Helpers
{
    /// <summary>
    /// A field whose Enter key runs a command; CustomTextFieldDelegate checks CanExecute first.
    /// </summary>
    public interface IKeyboardEvent
    {
        ICommand EnterButtonCommand { get; set; }
    }
}
