/*
 * An NSCollectionView that can be told to ignore scroll-wheel input, and that invalidates its
 * collection layout after every layout pass so item sizes are asked for again.
 */
using System;

using Foundation;

namespace Presentation.Mac.Controls.NewControls
{
    [Register(nameof(CustomCollectionView))]
    public class CustomCollectionView : AppKit.NSCollectionView
    {
        public bool IsScrollEnabled { get; set; } = true;

        public CustomCollectionView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public CustomCollectionView(NSCoder coder) : base(coder)
        {
        }

        public override void ScrollWheel(AppKit.NSEvent theEvent)
        {
            // When false, the wheel event is dropped here instead of reaching the base view.
            if (IsScrollEnabled)
            {
                base.ScrollWheel(theEvent);
            }
        }

        public override void Layout()
        {
            base.Layout();

            CollectionViewLayout?.InvalidateLayout();
        }
    }
}
