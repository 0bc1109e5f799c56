/*
 * A label-only row loaded from the PullUpCollectionViewTextItem nib, which exposes the label and
 * maps text and padding onto its outlets. Padding is held in four layout constraints, so changing
 * it moves the label inside the row and changes what the delegate measures.
 */
using AppKit;
using Foundation;
using Presentation.Mac.Controls.PullUpButtonControl.Models;

namespace Presentation.Mac.Controls.PullUpButtonControl.PullUpCollectionViewItems
{
    [Register(nameof(PullUpCollectionViewTextItem))]
    public class PullUpCollectionViewTextItem : PullUpCollectionViewItemBase
    {
        #region Computed Properties

        [Outlet]
        private NSLayoutConstraint BottomPadding { get; set; }

        [Outlet]
        private NSTextField LabelView { get; set; }

        public NSTextField Label => LabelView;

        [Outlet]
        private NSLayoutConstraint LeftPadding { get; set; }

        [Outlet]
        private NSLayoutConstraint RightPadding { get; set; }

        public string Text
        {
            get => LabelView.StringValue;
            // Null becomes an empty string, so the label is never given null.
            set => LabelView.StringValue = value ?? string.Empty;
        }

        public NSAttributedString AttributedText
        {
            get => LabelView.AttributedStringValue;
            // Null is replaced by an empty attributed string, which also clears any plain text set
            // before.
            set => LabelView.AttributedStringValue = value ?? new NSAttributedString();
        }

        [Outlet]
        private NSLayoutConstraint TopPadding { get; set; }

        public NSEdgeInsets Padding
        {
            // NSEdgeInsets takes top, left, bottom, right, matching the order in which the
            // constraints are read here.
            get => new NSEdgeInsets(TopPadding.Constant, LeftPadding.Constant, BottomPadding.Constant, RightPadding.Constant);
            // Every padding outlet must be connected; otherwise reading or writing Padding fails
            // on a null constraint.
            set
            {
                TopPadding.Constant = value.Top;
                LeftPadding.Constant = value.Left;
                BottomPadding.Constant = value.Bottom;
                RightPadding.Constant = value.Right;
            }
        }

        #endregion Computed Properties

        public sealed override IPullUpButtonCollectionItemModel Model { get; set; }

        /// <summary>
        /// The base constructor loads the nib, so the outlets are connected before Model is stored.
        /// </summary>
        public PullUpCollectionViewTextItem(IPullUpButtonCollectionItemModel model) : base("PullUpCollectionViewTextItem")
        {
            Model = model;
        }

        /// <summary>
        /// Disposes each outlet and clears it, so a repeated call skips the ones already released.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (LabelView != null)
            {
                LabelView.Dispose();
                LabelView = null;
            }

            if (TopPadding != null)
            {
                TopPadding.Dispose();
                TopPadding = null;
            }

            if (LeftPadding != null)
            {
                LeftPadding.Dispose();
                LeftPadding = null;
            }

            if (BottomPadding != null)
            {
                BottomPadding.Dispose();
                BottomPadding = null;
            }

            if (RightPadding != null)
            {
                RightPadding.Dispose();
                RightPadding = null;
            }
        }
    }
}
