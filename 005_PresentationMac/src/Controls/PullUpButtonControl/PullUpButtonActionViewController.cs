/*
 * Hosts the pull-up menu. The public constructor loads the PullUpButtonActionView nib and wraps
 * each model in a row item. ViewDidLoad wires the data source, the flow-layout delegate and those
 * items into the collection view, and ViewDidAppear sums the row heights to set the preferred
 * content size. Clicks travel from an image row to the data source's ItemClick and on to
 * OnItemClick. The data source is created in ViewDidLoad and is detached and disposed in
 * ViewDidDisappear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using Presentation.Mac.Controls.PullUpButtonControl.Models;
using Presentation.Mac.Controls.PullUpButtonControl.PullUpCollectionViewItems;

namespace Presentation.Mac.Controls.PullUpButtonControl
{
    [Register(nameof(PullUpButtonActionViewController))]
    public class PullUpButtonActionViewController : NSViewController
    {
        /// <summary>
        /// The requested size: its width is used for measuring, and its height is the upper bound
        /// for the preferred height.
        /// </summary>
        private CoreGraphics.CGSize _size;
        /// <summary>
        /// Built once in the constructor, before the view loads; the data source and the delegate
        /// read these items back from Content by index.
        /// </summary>
        private readonly List<IPullUpButtonCollectionItem> _items = new List<IPullUpButtonCollectionItem>();
        private PullUpCollectionViewDataSource _pullUpCollectionViewDataSource;

        public event EventHandler<string> OnItemClick;

        #region Computed Properties

        [Outlet]
        private Controls.NewControls.CustomCollectionView CollectionView { get; set; }

        #endregion Computed Properties

        public PullUpButtonActionViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public PullUpButtonActionViewController(NSCoder coder) : base(coder)
        {
        }

        private PullUpButtonActionViewController() : base("PullUpButtonActionView", NSBundle.MainBundle)
        {
        }

        public PullUpButtonActionViewController(List<IPullUpButtonCollectionItemModel> items, CoreGraphics.CGSize size) : this()
        {
            _size = size;

            InitializeItems(items);
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            _pullUpCollectionViewDataSource = new PullUpCollectionViewDataSource();
            _pullUpCollectionViewDataSource.ItemClick += ItemClick;
            
            CollectionView.Delegate = new PullUpCollectionViewDelegate();
            CollectionView.DataSource = _pullUpCollectionViewDataSource;
            CollectionView.EnclosingScrollView.BorderType = NSBorderType.NoBorder;
            CollectionView.Selectable = true;
            CollectionView.IsScrollEnabled = false;
            var layout = new NSCollectionViewFlowLayout
            {
                MinimumLineSpacing = 0f
            };
            CollectionView.CollectionViewLayout = layout;

            // The data source counts rows with Content.Length and fetches each row from this
            // array, so the order here is the display order.
            CollectionView.Content = _items.Cast<NSObject>().ToArray();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            var size = new CoreGraphics.CGSize
            {
                Width = _size.Width
            };

            foreach (var item in _items)
            {
                // Text rows add their fitting height and image rows their current frame height;
                // items of other types add nothing.
                switch (item)
                {
                    case PullUpCollectionViewTextItem textItem:
                        size.Height += textItem.View.FittingSize.Height;
                        break;

                    case PullUpCollectionViewTextWithImageItem textWithImageItem:
                        size.Height += textWithImageItem.View.Frame.Height;
                        break;
                }
            }

            // Example: with _size 200x300 and rows 29 and 40 high, the total is 69, giving 200x69;
            // if the rows summed to 400, the preferred size stays 200x300.
            PreferredContentSize = _size.Height >= size.Height ? size : _size;
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            // Detaching before disposal stops any further click from reaching OnItemClick.
            _pullUpCollectionViewDataSource.ItemClick -= ItemClick;
            _pullUpCollectionViewDataSource.Dispose();
        }

        #region Private Methods

        private void ItemClick(object sender, string text)
        {
            OnItemClick?.Invoke(sender, text);
        }

        private void InitializeItems(List<IPullUpButtonCollectionItemModel> items)
        {
            foreach (var model in items)
            {
                // Models of other types are skipped, so there can be fewer rows than models.
                switch (model)
                {
                    case PullUpButtonCollectionTextItemModel textModel:
                        _items.Add(new PullUpCollectionViewTextItem(textModel));
                        break;

                    case PullUpButtonCollectionImageItemModel imageModel:
                        _items.Add(new PullUpCollectionViewTextWithImageItem(imageModel));
                        break;
                }
            }
        }

        private void ReleaseDesignerOutlets()
        {
            if (CollectionView != null)
            {
                CollectionView.Dispose();
                CollectionView = null;
            }
        }

        #endregion Private Methods
    }
}
