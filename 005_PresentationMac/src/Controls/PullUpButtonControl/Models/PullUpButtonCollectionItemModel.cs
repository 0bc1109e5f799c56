/*
 * Plain data holders describing pull-up menu rows: the image model yields a row with an icon whose
 * Link is reported when the row is clicked, and the text model a label-only row that may carry
 * attributed text.
 */
using AppKit;
using Foundation;
using System.Windows.Input;

namespace Presentation.Mac.Controls.PullUpButtonControl.Models
{
    public class PullUpButtonCollectionImageItemModel : IPullUpButtonCollectionItemModel
    {
        public NSEdgeInsets Padding { get; set; }

        public ICommand ClickCommand { get; set; }

        public string Text { get; set; }

        public NSImage Image { get; set; }

        public string Link { get; set; }

        /// <summary>
        /// The defaults give one truncated line; a NumberOfLines above zero replaces that
        /// single-line limit when the row is filled.
        /// </summary>
        public bool IsTextTruncated { get; set; } = true;

        public int NumberOfLines { get; set; } = 1;
    }

    public class PullUpButtonCollectionTextItemModel : IPullUpButtonCollectionItemModel
    {
        public NSEdgeInsets Padding { get; set; }

        public ICommand ClickCommand { get; set; }

        public string Text { get; set; }

        public NSAttributedString AttributedText { get; set; }

        public bool IsTextTruncated { get; set; } = true;

        public int NumberOfLines { get; set; } = 1;
    }
}
