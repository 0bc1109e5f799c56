/*
 * Table cell for a machine's status column, created from an interface file through the handle or
 * coder constructor. It exposes its private box outlet as Box so the table delegate can recolor
 * the status badge; Initialize does nothing.
 */
using System;
using AppKit;
using Foundation;

namespace Presentation.Mac.Views.PostLogin.Helpers.Cells
{
    [Register("MachineStatusCell")]
    public class MachineStatusCell : NSTableCellView
    {
        public NSBox Box => StatusBox;

        public MachineStatusCell(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public MachineStatusCell(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        [Outlet]
        NSBox StatusBox { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (StatusBox != null)
            {
                StatusBox.Dispose();
                StatusBox = null;
            }
        }
    }
}
