using Presentation.Mac.Controls.PullUpButtonControl.Models;

namespace Presentation.Mac.Controls.PullUpButtonControl
{
    /// <summary>
    /// A row of a pull-up button's list, filled from its model.
    /// </summary>
    public interface IPullUpButtonCollectionItem
    {
        IPullUpButtonCollectionItemModel Model { get; set; }
    }
}
