// Stand-in for Xamarin.Mac: NSCollectionView with a data source. Items are asked for when the collection view comes
// on screen or on ReloadData; MakeItem makes the item class registered under the identifier.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    /// <summary>
    /// Builds all items eagerly on ReloadData or on the first EnsureLoaded; layout happens only
    /// then, so InvalidateLayout just sets a flag.
    /// </summary>
    public class NSCollectionView : NSView
    {
        private readonly List<NSCollectionViewItem> _items = new List<NSCollectionViewItem>();
        private bool _loaded;

        public NSCollectionView() { }
        public NSCollectionView(CGRect frameRect) : base(frameRect) { }
        protected NSCollectionView(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSCollectionView(NSCoder coder) : base(coder) { }

        public NSObject[] Content { get; set; } = Array.Empty<NSObject>();
        public NSCollectionViewDataSource DataSource { get; set; }
        public NSCollectionViewDelegate Delegate { get; set; }
        public NSCollectionViewLayout CollectionViewLayout { get; set; }
        public bool Selectable { get; set; }
        public bool AllowsMultipleSelection { get; set; }


        public NSCollectionViewItem MakeItem(string identifier, NSIndexPath indexPath)
        {
            var type = NibLoader.FindType(identifier);
            if (type == null || !typeof(NSCollectionViewItem).IsAssignableFrom(type))
                throw new InvalidOperationException($"No item class or nib is registered for identifier '{identifier}'.");
            // Always makes a new item, whereas AppKit reuses items for the identifier.
            var item = (NSCollectionViewItem)NibLoader.Create(type);
            _ = item.View;
            return item;
        }

        internal void EnsureLoaded()
        {
            if (!_loaded) ReloadData();
        }

        public void ReloadData()
        {
            _loaded = true;
            foreach (var old in _items) old.View.RemoveFromSuperview();
            _items.Clear();
            var source = DataSource;
            // Only section 0 is read.
            var count = (int)(source?.GetNumberofItems(this, 0) ?? 0);
            nfloat y = 0;
            for (var i = 0; i < count; i++)
            {
                var path = NSIndexPath.FromItemSection(i, 0);
                var item = source.GetItem(this, path);
                if (item == null) continue;
                var size = (Delegate as NSCollectionViewDelegateFlowLayout)?.SizeForItem(this, CollectionViewLayout, path)
                           ?? (CollectionViewLayout as NSCollectionViewFlowLayout)?.ItemSize ?? item.View.Frame.Size;
                // Items stack in one column at x 0, where a flow layout fills rows across the
                // width: two 50-high items with spacing 10 sit at y 0 and y 60.
                item.View.Frame = new CGRect(0, y, size.Width, size.Height);
                y += size.Height + ((CollectionViewLayout as NSCollectionViewFlowLayout)?.MinimumLineSpacing ?? 0);
                _items.Add(item);
                AddSubview(item.View);
            }
        }
    }

    public class NSCollectionViewItem : NSViewController
    {
        public NSCollectionViewItem() { }
        protected NSCollectionViewItem(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSCollectionViewItem(NSCoder coder) : base(coder) { }

        public NSCollectionViewItem(string nibNameOrNull, NSBundle nibBundleOrNull) : base(nibNameOrNull, nibBundleOrNull) { }

        public virtual bool Selected { get; set; }
    }

    public class NSCollectionViewLayout : NSObject
    {
        public bool LayoutInvalidated { get; private set; }

        public virtual void InvalidateLayout() => LayoutInvalidated = true;
    }

    public class NSCollectionViewFlowLayout : NSCollectionViewLayout
    {
        public nfloat MinimumLineSpacing { get; set; } = 10;
        public CGSize ItemSize { get; set; } = new CGSize(50, 50);
    }

    public class NSCollectionViewDataSource : NSObject
    {
        public virtual nint GetNumberofItems(NSCollectionView collectionView, nint section) => 0;
        public virtual NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath) => null;
    }

    public class NSCollectionViewDelegate : NSObject
    {
    }

    public class NSCollectionViewDelegateFlowLayout : NSCollectionViewDelegate
    {
        public virtual CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath)
            => (collectionViewLayout as NSCollectionViewFlowLayout)?.ItemSize ?? CGSize.Empty;
    }
}
