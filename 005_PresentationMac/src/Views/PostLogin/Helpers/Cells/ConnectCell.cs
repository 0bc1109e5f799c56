using System;
using AppKit;
using Foundation;
using Presentation.Mac.Controls;
using System.Linq;

namespace Presentation.Mac.Views.PostLogin.Helpers.Cells
{
    [Register("ConnectCell")]
    public class ConnectCell : NSTableCellView
    {
        private FenleLioButton _button;

        /// <summary>
        /// The first FenleLioButton subview is looked up on first access and then cached; the value
        /// is null if the cell has no such button.
        /// </summary>
        public FenleLioButton Button => _button ??= (FenleLioButton)Subviews.FirstOrDefault(t => t is FenleLioButton);

        public ConnectCell(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ConnectCell(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        [Outlet]
        FenleLioButton ConnectButton { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ConnectButton != null)
            {
                ConnectButton.Dispose();
                ConnectButton = null;
            }
        }
    }
}
