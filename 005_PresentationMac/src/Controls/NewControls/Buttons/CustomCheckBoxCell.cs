/*
 * Adds horizontal room to a button cell so the title sits a fixed spacing to the right.
 * CellSizeForBounds widens the cell by the spacing, and DrawTitle shifts and widens the title
 * rectangle by the same amount, so the layout and the drawing match.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace Presentation.Mac.Controls.NewControls.Buttons
{
    public class CustomCheckBoxCell : NSButtonCell
    {
        private readonly float _spacing;
        
        public CustomCheckBoxCell(float imageSpacing = 8f)
        {
            _spacing = imageSpacing;
        }
        
        public override CGSize CellSizeForBounds(CGRect bounds)
        {
            var size = base.CellSizeForBounds(bounds);
            size.Width += _spacing;
            return size;
        }

        public override CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView)
        {
            //offset for matching center of image and title
            var transformedRectangle = new CGRect(frame.X, frame.Y - 2, frame.Width, frame.Height);
            // With the default 8, a title frame at x 20 and width 60 becomes x 28 and width 68.
            transformedRectangle.X += _spacing;
            transformedRectangle.Width += _spacing;
            return base.DrawTitle(title, transformedRectangle, controlView);
        }
    }
}
