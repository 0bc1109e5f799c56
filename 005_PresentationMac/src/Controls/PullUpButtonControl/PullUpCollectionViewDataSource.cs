/*
 * Feeds a CustomCollectionView from the prebuilt row items stored in its Content array rather than
 * creating new items. GetItem fetches the item at the requested index, copies padding, text and
 * image from its model, and hooks its click event. TextItemTextProcessing then applies the text
 * and line-limit settings to the label. Clicks from image rows are relayed through ItemClick.
 */
using System;
using AppKit;
using Foundation;
using Presentation.Mac.Controls.NewControls;
using Presentation.Mac.Controls.PullUpButtonControl.Models;
using Presentation.Mac.Controls.PullUpButtonControl.PullUpCollectionViewItems;

namespace Presentation.Mac.Controls.PullUpButtonControl
{
    public class PullUpCollectionViewDataSource : NSCollectionViewDataSource
    {
        public event EventHandler<string> ItemClick;

        /// <summary>
        /// Clearing ItemClick on dispose drops every subscriber at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ItemClick = null;
            }

            base.Dispose(disposing);
        }

        public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
        {
            // Any other collection view type shows no rows.
            if (!(collectionView is CustomCollectionView customCollectionView))
            {
                return 0;
            }

            return customCollectionView.Content.Length;
        }

        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            if (!(collectionView is CustomCollectionView customCollectionView))
            {
                // Only reached for a non-custom collection view; here the row is made by
                // identifier rather than taken from Content.
                return collectionView.MakeItem("PullUpCollectionViewTextItem", indexPath);
            }

            // A wrong index throws from the array; an entry that is not a row item becomes null
            // and falls to the default case, which throws.
            var item = customCollectionView.Content[(int)indexPath.Item] as IPullUpButtonCollectionItem;

            switch (item)
            {
                case PullUpCollectionViewTextItem textItem:
                    var textModel = textItem.Model as PullUpButtonCollectionTextItemModel;

                    textItem.Padding = textModel.Padding;

                    TextItemTextProcessing(textItem, textModel);

                    return textItem;

                case PullUpCollectionViewTextWithImageItem textWithImageItem:
                    var model = textWithImageItem.Model as PullUpButtonCollectionImageItemModel;

                    textWithImageItem.Text = model.Text;
                    textWithImageItem.Image = model.Image;
                    textWithImageItem.Padding = model.Padding;
                    // This runs every time the row is asked for, so the handler is detached first
                    // and each row keeps a single handler that reports one click once.
                    textWithImageItem.ClickAction -= ItemClickAction;
                    textWithImageItem.ClickAction += ItemClickAction;

                    TextItemTextProcessing(textWithImageItem, model);

                    return textWithImageItem;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region Private Methods

        private void ItemClickAction(object sender, string text)
        {
            ItemClick?.Invoke(sender, text);
        }

        /// <summary>
        /// IsTextTruncated turns on last-line truncation and limits the label to one line, and a
        /// NumberOfLines above zero then overrides that limit. Example: true with 3 gives up to
        /// three lines with the last one truncated; false with 0 leaves the label's existing line
        /// limit and truncation as they were, since neither is ever reset here.
        /// </summary>
        private void TextItemTextProcessing(PullUpCollectionViewItemBase item, IPullUpButtonCollectionItemModel model)
        {
            switch (item)
            {
                case PullUpCollectionViewTextItem textItem:
                {
                    // A model of the wrong kind leaves the label untouched.
                    if (!(model is PullUpButtonCollectionTextItemModel textModel)) break;

                    textItem.Text = textModel.Text;
                    // Set after Text, so the attributed value is what the label keeps.
                    textItem.AttributedText = textModel.AttributedText;

                    if (textModel.IsTextTruncated)
                    {
                        textItem.Label.Cell.TruncatesLastVisibleLine = textModel.IsTextTruncated;
                        textItem.Label.MaximumNumberOfLines = 1;
                    }

                    if (textModel.NumberOfLines > 0)
                    {
                        textItem.Label.MaximumNumberOfLines = textModel.NumberOfLines;
                    }

                    break;
                }
                case PullUpCollectionViewTextWithImageItem textWithImageItem:
                {
                    if (!(model is PullUpButtonCollectionImageItemModel imageModel)) break;

                    textWithImageItem.Text = imageModel.Text;

                    if (imageModel.IsTextTruncated)
                    {
                        textWithImageItem.Label.Cell.TruncatesLastVisibleLine = imageModel.IsTextTruncated;
                        textWithImageItem.Label.MaximumNumberOfLines = 1;
                    }

                    if (imageModel.NumberOfLines > 0)
                    {
                        textWithImageItem.Label.MaximumNumberOfLines = imageModel.NumberOfLines;
                    }

                    break;
                }
            }
        }

        #endregion Private Methods
    }
}
