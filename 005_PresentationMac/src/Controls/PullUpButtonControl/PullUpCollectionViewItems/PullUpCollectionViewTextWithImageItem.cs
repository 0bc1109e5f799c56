/*
 * A clickable row with an icon and a label, loaded from the PullUpCollectionViewTextWithImageItem
 * nib, that recolors itself on hover and press and reports its model's Link through ClickAction.
 * Initialize attaches a tracking area so the item receives mouse enter and exit. MouseEntered sets
 * the hover flag and colors, MouseExited clears them, MouseDown shows the pressed color, and
 * MouseUp raises the click only while the pointer is still over the row. Padding works through
 * four layout constraints, as in the text-only row.
 */
using System;
using AppKit;
using Foundation;
using Presentation.Mac.Controls.PullUpButtonControl.Models;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Controls.PullUpButtonControl.PullUpCollectionViewItems
{
    [Register(nameof(PullUpCollectionViewTextWithImageItem))]
    public class PullUpCollectionViewTextWithImageItem : PullUpCollectionViewItemBase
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
        private NSImageView NewImageView { get; set; }

        [Outlet]
        private NSLayoutConstraint RightPadding { get; set; }

        public string Text
        {
            get => LabelView.StringValue;
            set => LabelView.StringValue = value ?? string.Empty;
        }

        public NSAttributedString AttributedText
        {
            get => LabelView.AttributedStringValue;
            set => LabelView.AttributedStringValue = value ?? new NSAttributedString();
        }

        public NSImage Image
        {
            get => NewImageView.Image;
            // The mouse handlers overwrite this image with WithColor results built from it, so
            // every later state starts from whatever image is set here.
            set => NewImageView.Image = value;
        }

        [Outlet]
        private NSLayoutConstraint TopPadding { get; set; }

        public NSEdgeInsets Padding
        {
            get => new NSEdgeInsets(TopPadding.Constant, LeftPadding.Constant, BottomPadding.Constant, RightPadding.Constant);
            set
            {
                TopPadding.Constant = value.Top;
                LeftPadding.Constant = value.Left;
                BottomPadding.Constant = value.Bottom;
                RightPadding.Constant = value.Right;
            }
        }

        #endregion Computed Properties

        #region EventHendlers

        /// <summary>
        /// Raised with the model's Link; the data source subscribes to it each time it hands out
        /// the row.
        /// </summary>
        public event EventHandler<string> ClickAction;

        #endregion EventHendlers

        /// <summary>
        /// Set on enter and cleared on exit; MouseUp checks it so that releasing the button after
        /// leaving the row does not click.
        /// </summary>
        private bool _isMouseHovered;

        public sealed override IPullUpButtonCollectionItemModel Model { get; set; }

        public PullUpCollectionViewTextWithImageItem(IPullUpButtonCollectionItemModel model) : base("PullUpCollectionViewTextWithImageItem")
        {
            Model = model;
        }

        /// <summary>
        /// Runs from the base constructor after the nib loads, so View already exists when the
        /// tracking area is added.
        /// </summary>
        protected override void Initialize()
        {
            // The tracking area follows the view's visible rect, so it stays in step when the
            // view later changes size.
            var trackingArea = new NSTrackingArea(View.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.InVisibleRect, this, null);
            View.AddTrackingArea(trackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);

            _isMouseHovered = true;
            // Turning on a backing layer first makes sure View.Layer exists before its background
            // is set.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = DesignHelper.Colors.HoveredBackgroundColor.CGColor;
            Label.TextColor = DesignHelper.Colors.PrimaryHover;
            NewImageView.Image = NewImageView.Image.WithColor(DesignHelper.Colors.PrimaryHover);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);

            _isMouseHovered = false;
            View.WantsLayer = true;
            // Exit restores a white background and link-colored text and icon.
            View.Layer.BackgroundColor = DesignHelper.Colors.White.CGColor;
            Label.TextColor = DesignHelper.Colors.Link;
            NewImageView.Image = NewImageView.Image.WithColor(DesignHelper.Colors.Link);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            // Pressing only changes colors; the click itself waits for MouseUp.
            Label.TextColor = DesignHelper.Colors.PrimaryPressed;
            NewImageView.Image = NewImageView.Image.WithColor(DesignHelper.Colors.PrimaryPressed);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);

            if (!_isMouseHovered)
            {
                return;
            }

            // Returns to the hover colors, since the pointer is still over the row.
            Label.TextColor = DesignHelper.Colors.PrimaryHover;
            NewImageView.Image = NewImageView.Image.WithColor(DesignHelper.Colors.PrimaryHover);
            Click();
        }

        #region Private Methods

        private void Click()
        {
            // With any other model type, the click is ignored.
            if (Model is PullUpButtonCollectionImageItemModel item)
            {
                // This item is the sender, so subscribers can tell which row was clicked.
                ClickAction?.Invoke(this, item.Link);
            }
        }

        /// <summary>
        /// Disposes each connected outlet and nulls it.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (BottomPadding != null)
            {
                BottomPadding.Dispose();
                BottomPadding = null;
            }

            if (NewImageView != null)
            {
                NewImageView.Dispose();
                NewImageView = null;
            }

            if (LabelView != null)
            {
                LabelView.Dispose();
                LabelView = null;
            }

            if (LeftPadding != null)
            {
                LeftPadding.Dispose();
                LeftPadding = null;
            }

            if (RightPadding != null)
            {
                RightPadding.Dispose();
                RightPadding = null;
            }

            if (TopPadding != null)
            {
                TopPadding.Dispose();
                TopPadding = null;
            }
        }

        #endregion Private Methods
    }
}
