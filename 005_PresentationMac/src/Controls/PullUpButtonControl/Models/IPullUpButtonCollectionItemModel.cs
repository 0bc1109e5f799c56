using System.Windows.Input;
using AppKit;

namespace Presentation.Mac.Controls.PullUpButtonControl.Models
{
    /// <summary>
    /// Content of one row of a pull-up button's list; the row class is chosen by the concrete model
    /// type.
    /// </summary>
    public interface IPullUpButtonCollectionItemModel
    {
        NSEdgeInsets Padding { get; set; }

        ICommand ClickCommand { get; set; }

        string Text { get; set; }

        bool IsTextTruncated { get; set; }

        int NumberOfLines { get; set; }
    }
}
