/*
 * Sizes rows for the flow layout. On a CustomCollectionView every row spans the full collection
 * width: text rows are measured from their label, and image rows take their view's own height.
 * Other collection views get the base sizing.
 */
using System;
using AppKit;
using Foundation;
using Presentation.Mac.Controls.NewControls;
using Presentation.Mac.Controls.PullUpButtonControl.PullUpCollectionViewItems;

namespace Presentation.Mac.Controls.PullUpButtonControl
{
    public class PullUpCollectionViewDelegate : NSCollectionViewDelegateFlowLayout
    {
        public override CoreGraphics.CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath)
        {
            if (!(collectionView is CustomCollectionView customCollectionView))
            {
                return base.SizeForItem(collectionView, collectionViewLayout, indexPath);
            }

            // Looks the prebuilt item up in Content by index, so the data source and this delegate
            // see the same object for each row.
            var item = customCollectionView.Content[(int)indexPath.Item] as IPullUpButtonCollectionItem;

            switch (item)
            {
                case PullUpCollectionViewTextItem textItem:
                    // Text rows are measured against the width left after horizontal padding,
                    // and the vertical padding is then added. Example: a
                    // label fitting 17 with padding of 6 at top and bottom gives a row 29 high.
                    var fittingSize = textItem.Label.SizeThatFits(new CoreGraphics.CGSize(
                        collectionView.Bounds.Width - textItem.Padding.Left - textItem.Padding.Right,
                        collectionView.Bounds.Height));
                    var height = fittingSize.Height + textItem.Padding.Bottom + textItem.Padding.Top;

                    return new CoreGraphics.CGSize(collectionView.Bounds.Width, height);

                case PullUpCollectionViewTextWithImageItem textWithImageItem:
                    // Image rows are not measured; their height is whatever the item's view bounds
                    // currently hold.
                    return new CoreGraphics.CGSize(collectionView.Bounds.Width, textWithImageItem.View.Bounds.Height);

                default:
                    // Items of any other type, and entries that are not row items, throw.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
