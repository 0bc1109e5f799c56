using System;
using System.Windows.Input;

namespace Presentation.Mac.Helpers
{
    /// <summary>
    /// A field that reports gaining and losing keyboard focus, both as events and as commands.
    /// </summary>
    public interface IFocusable
    {
        event EventHandler GotFocus;
        event EventHandler LostFocus;

        ICommand GotFocusCommand { get; set; }
        ICommand LostFocusCommand { get; set; }
    }
}
