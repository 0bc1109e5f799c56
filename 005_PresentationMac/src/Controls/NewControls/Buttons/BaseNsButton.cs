/*
 * Provides a button that reports hover and press through events, runs an ICommand on release, and
 * strokes a border on a chosen set of edges. A tracking area added at construction drives
 * MouseEntered and MouseExited, which keep a hover flag. MouseUp reads that flag to decide whether
 * the command runs. SetBorderFor stores the edge flags, width and color, and DrawRect reads them
 * on each redraw. The tracking area is removed again when the button is disposed.
 */
using System;
using System.Windows.Input;
using AppKit;
using CoreGraphics;
using Foundation;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Controls.NewControls.Buttons
{
    [Register(nameof(BaseNsButton))]
    public class BaseNsButton : NSButton
    {
        /// <summary>
        /// Holds a combination of Edge flags. DrawRect matches it exactly against the listed
        /// combinations.
        /// </summary>
        private ViewExtensions.Edge _customBorderFor;
        /// <summary>
        /// Stays 0, and the color stays null, until SetBorderFor is called.
        /// </summary>
        private int _borderWidth;
        private CGColor _borderColor;
        
        /// <summary>
        /// Set only by the tracking area's enter and exit events, so it is false until the pointer
        /// first enters.
        /// </summary>
        private bool _isHovered;
        private NSTrackingArea _trackingArea;
        
        public event EventHandler HoverInAction;
        public event EventHandler HoverOutAction;
        public event EventHandler MouseDownAction;
        
        public ICommand ClickCommand { get; set; }
        public object CommandParameter { get; set; }
        
        /// <summary>
        /// This constructor adds no tracking area, so hover events and hover-gated clicks depend on
        /// one being added elsewhere.
        /// </summary>
        public BaseNsButton(IntPtr handle) : base(handle)
        {
        }
        
        /// <summary>
        /// The frame is set before the tracking area is created; the area then follows the
        /// button's visible rectangle.
        /// </summary>
        public BaseNsButton(int width, int height)
        {
            Frame = new CGRect(CGPoint.Empty, new CGSize(width, height));
            AddTrackingArea();
        }

        [Export("initWithCoder:")]
        public BaseNsButton(NSCoder coder) : base(coder)
        {
            AddTrackingArea();
        }
        
        public override void MouseEntered(NSEvent theEvent)
        {
            _isHovered = true;
            HoverInAction?.Invoke(this, EventArgs.Empty);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            _isHovered = false;
            HoverOutAction?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Base is not called, so the inherited MouseDown handling does not run. Subscribers are
        /// only notified of the press.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            MouseDownAction?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The command runs only if the pointer is still inside the button when released, so
        /// releasing after dragging out does nothing. A null ClickCommand is skipped.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
            if (_isHovered)
            {
                ClickCommand?.Execute(CommandParameter);
            }
        }

        /// <summary>
        /// Draws the standard button first and then strokes the border lines on top, within a saved
        /// and restored graphics state so the line width and color do not leak to later drawing.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
            
            WantsLayer = true;
            
            var context = NSGraphicsContext.CurrentContext.GraphicsPort;
            
            float pointX = 0;
            float pointY = 0;
            float width = (float) Bounds.Width;
            float height = (float) Bounds.Height;
            
            context.SaveState();
            context.SetLineWidth(_borderWidth);
            
            context.SetStrokeColor(_borderColor);
            
            // Each case adds one segment per edge flag, all to a single path that is stroked once
            // at the end. A value that matches no case adds nothing, so StrokePath strokes an
            // empty path. For example, Left | Bottom on a 100 by 30 button adds (0,30)-(100,30)
            // and (0,0)-(0,30).
            switch (_customBorderFor)
            {
                case ViewExtensions.Edge.Left:
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(pointX, height);
                    break;
                // Top runs along y = 0; pointX is 0 here, so (width, pointX) is the point (width,
                // 0).
                case ViewExtensions.Edge.Top:
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(width, pointX);
                    break;
                case ViewExtensions.Edge.Right:
                    context.MoveTo(width, pointY);
                    context.AddLineToPoint(width, height);
                    break;
                // Bottom runs along y = height, the opposite edge from Top.
                case ViewExtensions.Edge.Bottom:
                    context.MoveTo(pointX, height);
                    context.AddLineToPoint(width, height);
                    break;
                case ViewExtensions.Edge.Left | ViewExtensions.Edge.Top:
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(pointX, height);
                    
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(width, pointX);
                    break;
                case ViewExtensions.Edge.Top | ViewExtensions.Edge.Right:
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(width, pointX);
                    
                    context.MoveTo(width, pointY);
                    context.AddLineToPoint(width, height);
                    break;
                case ViewExtensions.Edge.Right | ViewExtensions.Edge.Bottom:
                    context.MoveTo(width, pointY);
                    context.AddLineToPoint(width, height);
                    
                    context.MoveTo(pointX, height);
                    context.AddLineToPoint(width, height);
                    break;
                case ViewExtensions.Edge.Left | ViewExtensions.Edge.Bottom:
                    context.MoveTo(pointX, height);
                    context.AddLineToPoint(width, height);
                    
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(pointX, height);
                    break;
                case ViewExtensions.Edge.Left | ViewExtensions.Edge.Right:
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(pointX, height);
                    
                    context.MoveTo(width, pointY);
                    context.AddLineToPoint(width, height);
                    break;
                case ViewExtensions.Edge.Left | ViewExtensions.Edge.Top | ViewExtensions.Edge.Right:
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(pointX, height);
                    
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(width, pointX);
                    
                    context.MoveTo(width, pointY);
                    context.AddLineToPoint(width, height);
                    break;
                case ViewExtensions.Edge.Top | ViewExtensions.Edge.Right | ViewExtensions.Edge.Bottom:
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(width, pointX);
                    
                    context.MoveTo(width, pointY);
                    context.AddLineToPoint(width, height);
                    
                    context.MoveTo(pointX, height);
                    context.AddLineToPoint(width, height);
                    break;
                case ViewExtensions.Edge.Left | ViewExtensions.Edge.Right | ViewExtensions.Edge.Bottom:
                    context.MoveTo(width, pointY);
                    context.AddLineToPoint(width, height);
                    
                    context.MoveTo(pointX, height);
                    context.AddLineToPoint(width, height);
                    
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(pointX, height);
                    break;
                case ViewExtensions.Edge.Left | ViewExtensions.Edge.Top | ViewExtensions.Edge.Bottom:
                    context.MoveTo(pointX, height);
                    context.AddLineToPoint(width, height);
                    
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(pointX, height);
                    
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(width, pointX);
                    break;
                // The case with all four edges adds four separate segments rather than one closed
                // rectangle.
                case ViewExtensions.Edge.Left | ViewExtensions.Edge.Top | ViewExtensions.Edge.Right | ViewExtensions.Edge.Bottom:
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(pointX, height);
                    
                    context.MoveTo(pointX, pointY);
                    context.AddLineToPoint(width, pointX);
                    
                    context.MoveTo(width, pointY);
                    context.AddLineToPoint(width, height);
                    
                    context.MoveTo(pointX, height);
                    context.AddLineToPoint(width, height);
                    break;
            }

            // Lines centered on the bounds edge are partly clipped by the view, so only about half
            // of the width shows.
            context.StrokePath();
            context.RestoreState();
        }

        /// <summary>
        /// The stored values take effect on the next DrawRect. This method does not itself request
        /// a redraw.
        /// </summary>
        public void SetBorderFor(ViewExtensions.Edge edge, int borderWidth, CGColor borderColor)
        {
            _customBorderFor = edge;
            _borderWidth = borderWidth;
            _borderColor = borderColor;
        }
        
        /// <summary>
        /// The tracking area is owned by this button. It reports only while the window is key, and
        /// it is stored so Dispose can remove it.
        /// </summary>
        private void AddTrackingArea()
        {
            // The area follows the view's visible rectangle, so hover tracking keeps up with any
            // later resize.
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect, this, null);
            AddTrackingArea(_trackingArea);
        }

        /// <summary>
        /// The area is removed only on an explicit dispose, not when finalized.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            base.Dispose(disposing);
        }
    }
}
