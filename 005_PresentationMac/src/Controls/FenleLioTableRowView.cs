/*
 * Table row view that draws a one-point separator line at the MaxY edge, paints a flat selection
 * fill and tints itself while the pointer is over it. Hover tracking comes from a tracking area
 * that the Enabled property adds or removes, and the row turns tracking on when it enters a
 * superview. With AutoSelectRow set, hovering selects the row in the owning table and leaving its
 * frame deselects the table's selected row.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Runtime.InteropServices;

namespace Presentation.Mac.Controls
{
    public class FenleLioTableRowView : NSTableRowView
    {
        private bool _enabled;
        private readonly NSTableView _tableView;
        private NSTrackingArea _trackingArea;
        public FenleLioTableRowView(NSTableView tableView)
        {
            _tableView = tableView;
        }
        /// <summary>
        /// When true, hovering selects this row and leaving it deselects the table's selected row.
        /// </summary>
        public bool AutoSelectRow { get; set; }
        /// <summary>
        /// Each time this is set to true the stored tracking area is replaced by a new one; on false
        /// it is removed.
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                // Any existing area is removed and disposed before a new one is made, so repeated
                // true assignments do not stack tracking areas.
                if (_trackingArea != null)
                {
                    RemoveTrackingArea(_trackingArea);
                    _trackingArea.Dispose();
                    _trackingArea = null;
                }

                if (_enabled)
                {
                    // InVisibleRect makes the area follow the view's visible rect, so the Bounds
                    // passed here need not be kept up to date.
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect, this, null);
                    AddTrackingArea(_trackingArea);
                }
            }
        }
        public override void ViewDidMoveToSuperview()
        {
            base.ViewDidMoveToSuperview();
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect, this, null);
            // Assigning true adds a tracking area each time the row is placed in a superview, so
            // hover works without the caller enabling it.
            Enabled = true;
        }
        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            // Hover effects are skipped when either the table or this row is disabled.
            if (_tableView.Enabled == false || Enabled == false) return;

            // Translucent light tint; MouseExited resets the background to solid white.
            BackgroundColor = NSColor.FromRgba(0.89f, 0.91f, 0.933f, 0.25f);
            if (AutoSelectRow)
            {
                var row = _tableView.RowForView(this);
                // Passing false replaces the current selection rather than extending it.
                _tableView.SelectRow(row, false);
            }
        }
        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            BackgroundColor = NSColor.White;

            // Converts the window-based event location into this view's coordinates (a null view
            // means the window).
            CGPoint location = this.ConvertPointFromView(theEvent.LocationInWindow, null);

            // Deselects only when the point lies outside the frame's width and height; for a row
            // 300 wide and 40 high, an exit at x = -3 deselects and one at (150, 20) does not.
            if (AutoSelectRow && _tableView.Enabled && Enabled && (0 > location.X || location.X > this.Frame.Width || 0 > location.Y || location.Y > this.Frame.Height))
            {
                _tableView.DeselectRow(_tableView.SelectedRow);
            }
        }
        public override void DrawRect(CGRect dirtyRect)
        {
            var strokeColor = NSColor.FromRgba(0.89f, 0.91f, 0.933f, 1);
            strokeColor.SetStroke();
            strokeColor.SetFill();
            CGRect theSmallerRect = dirtyRect;
            CGRect lineRect = new CGRect(dirtyRect.X, dirtyRect.Height, dirtyRect.Width, 1);
            var line = NSBezierPath.FromRoundedRect(lineRect, 0, 0);
            line.Fill();
            line.Stroke();
            // Splits a one-point slice off the MaxY edge into lineRect and leaves the rest in
            // theSmallerRect, which is all the base class is asked to draw.
            NSDivideRect(dirtyRect, ref lineRect, ref theSmallerRect, 1, NSRectEdge.MaxYEdge);
            base.DrawRect(theSmallerRect);
        }

        /// <summary>
        /// Calls Foundation's C function NSDivideRect directly through P/Invoke.
        /// </summary>
        [DllImport("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSDivideRect")]
        public static extern void NSDivideRect(CGRect inRect, ref CGRect slice, ref CGRect rem, nfloat amount, NSRectEdge edge);

        public override void DrawSelection(CGRect dirtyRect)
        {
            // Fills the whole dirty rect in near-white whenever selection highlighting is on;
            // nothing is drawn for style None.
            if (SelectionHighlightStyle != NSTableViewSelectionHighlightStyle.None)
            {
                var selectionColor = NSColor.FromRgba(0.969f, 0.98f, 0.988f, 1);
                selectionColor.SetStroke();
                selectionColor.SetFill();
                var selectionPath = NSBezierPath.FromRoundedRect(dirtyRect, 0, 0);
                selectionPath.Fill();
                selectionPath.Stroke();
            }
        }
    }
}
