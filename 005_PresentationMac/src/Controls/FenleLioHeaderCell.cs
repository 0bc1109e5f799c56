/*
 * Draws a table column header with a white background, a thin colored divider along one edge and a
 * vertically centered title, using a fixed font and text color. Normal drawing and highlighting
 * both go through one routine, which splits the frame, fills both parts, then asks
 * TitleRectForBounds where to draw the title. The sort direction is shown as an up or down arrow
 * image.
 */
using System;
using AppKit;
using Presentation.Mac.Helpers;
using CoreGraphics;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace Presentation.Mac.Controls
{
    public class FenleLioHeaderCell : NSTableHeaderCell
    {
        /// <summary>
        /// Foundation function that splits a rectangle into a slice of the given thickness along
        /// one edge and the remainder.
        /// </summary>
        [DllImport(Constants.FoundationLibrary)]
        public static extern void NSDivideRect(CGRect inRect, ref CGRect slice, ref CGRect rem, nfloat amount, NSRectEdge edge);

        public FenleLioHeaderCell() { Initialize(); }
        public FenleLioHeaderCell(IntPtr handle) : base(handle) { Initialize(); }
        [Export("initWithCoder:")]
        public FenleLioHeaderCell(NSCoder coder) : base(coder) { Initialize(); }

        private Lazy<NSImage> ArrowUpImage => new Lazy<NSImage>(DesignHelper.Images.ArrowUp);
        private Lazy<NSImage> ArrowDownImage => new Lazy<NSImage>(DesignHelper.Images.ArrowDown);

        public override NSFont Font => DesignHelper.Font.IBMPlexSans(FontType.Medium, 16);
        public override NSColor TextColor => NSColor.FromRgba(0.34f, 0.44f, 0.529f, 1f);

        private void Initialize()
        {
            
        }

        private void DrawHeader(CGRect cellFrame, bool isHighlighted, NSView inView)
        {
            var theRect = new CGRect();
            var dividerRect = new CGRect();

            // Cuts a 0.75-point strip at the maximum-Y edge for the divider, and theRect receives
            // the rest, so a 30-point-tall frame leaves 29.25 points for the background and title.
            NSDivideRect(cellFrame, ref dividerRect, ref theRect, (nfloat)0.75, NSRectEdge.MaxYEdge);

            NSColor.White.Set();
            NSGraphics.RectFill(theRect, NSCompositingOperation.SourceOver);

            NSColor.FromRgba(0.89f, 0.91f, 0.933f, 1f).Set();
            NSGraphics.RectFill(dividerRect);

            this.DrawInteriorWithFrame(this.TitleRectForBounds(theRect), inView);
        }

        public override void DrawWithFrame(CGRect cellFrame, NSView inView) => DrawHeader(cellFrame, false, inView);

        public override void Highlight(bool highlight, CGRect withFrame, NSView inView) => DrawHeader(withFrame, highlight, inView);
        public override CGRect TitleRectForBounds(CGRect theRect)
        {
            var value = theRect;
            var labelRect = AttributedStringValue.BoundingRectWithSize(value.Size, NSStringDrawingOptions.TruncatesLastVisibleLine | NSStringDrawingOptions.UsesLineFragmentOrigin);
            // Centers only when the measured text is shorter than the area: a 30-point-tall rect
            // with 18-point text gets Y raised by 6 and height 18.
            if (labelRect.Size.Height < value.Size.Height)
            {
                value.Y = theRect.Y + (theRect.Size.Height - labelRect.Size.Height) / 2;
                value.Height = labelRect.Size.Height;
            }
            if (Alignment == NSTextAlignment.Left)
                value.X += 13;
            return value;
        }
        
        public override void DrawSortIndicator(CGRect cellFrame, NSView controlView, bool ascending, nint priority)
        {
            var labelRect = GetSortIndicatorRect(cellFrame);
            var image = ascending
                ? ArrowUpImage
                : ArrowDownImage;
            // Draws an 18-point square centered horizontally on the indicator rect's X and shifted
            // 4 points toward lower Y.
            image.Value.Draw(new CGRect(x: labelRect.X - 9, y: labelRect.Y - 4, width: 18, height: 18), CGRect.Empty, NSCompositingOperation.SourceOver, 1, true, null);
        }
    }
}
