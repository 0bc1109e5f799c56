/*
 * Common base for pull-up rows. Each row exposes its model and runs Initialize at the end of every
 * constructor; the name-based constructor first loads the named nib with this item as owner, so
 * the outlets and View exist by then.
 */
using System;
using AppKit;
using Foundation;
using Presentation.Mac.Controls.PullUpButtonControl.Models;

namespace Presentation.Mac.Controls.PullUpButtonControl.PullUpCollectionViewItems
{
    public abstract class PullUpCollectionViewItemBase : NSCollectionViewItem, IPullUpButtonCollectionItem
    {
        public abstract IPullUpButtonCollectionItemModel Model { get; set; }

        public PullUpCollectionViewItemBase(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PullUpCollectionViewItemBase(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public PullUpCollectionViewItemBase(string itemXibName) : base(itemXibName, NSBundle.MainBundle)
        {
            NSBundle.MainBundle.LoadNibNamed(itemXibName, this, out var _);
            // Runs inside the base constructor, before a subclass constructor body assigns Model.
            Initialize();
        }

        protected virtual void Initialize()
        {
        }
    }
}
