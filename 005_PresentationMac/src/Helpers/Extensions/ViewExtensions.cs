/*
 * NSView helpers for Auto Layout placement, scroll wrapping, recursive enabling of controls,
 * corner masking and gradient inner shadows. The placement methods switch the view to constraints
 * and add each constraint to its superview, so the view must already be a subview when they run.
 * PutViewIntoScrollView reuses SetMargin so that a new scroll view fills the view's old place.
 * AddInnerShadow sizes its CAGradientLayer sublayers from the frame at call time, and
 * RemoveInnerShadows takes gradient sublayers off again; the Edge flags choose the shaded sides.
 */
using System;
using System.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Presentation.Mac.Controls;

namespace Presentation.Mac.Helpers.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Same inset on every side; SetMargin(8) keeps the view 8 points inside each edge of its
        /// superview.
        /// </summary>
        public static void SetMargin(this NSView view, int value)
        {
            SetMargin(view, value, value, value, value);
        }

        /// <summary>
        /// Pins all four edges to the superview. The trailing and bottom constraints put the
        /// superview first, so positive right and bottom values move those edges inward just like
        /// left and top; e.g. right = 10 gives view.Trailing = superview.Trailing - 10.
        /// </summary>
        public static void SetMargin(this NSView view, int left, int top, int right, int bottom)
        {
            // Without this AppKit would turn the view's autoresizing mask into constraints of its
            // own that conflict with the ones added below.
            view.TranslatesAutoresizingMaskIntoConstraints = false;

            // view.Superview must be non-null here; a view not yet added to a superview throws at
            // this call.
            view.Superview.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(view, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.Leading, 1, left),
                NSLayoutConstraint.Create(view, NSLayoutAttribute.Top, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.Top, 1, top),
                NSLayoutConstraint.Create(view.Superview, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, view, NSLayoutAttribute.Trailing, 1, right),
                NSLayoutConstraint.Create(view.Superview, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, view, NSLayoutAttribute.Bottom, 1, bottom)
            });

            view.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
        }

        /// <summary>
        /// Centres the view on its superview's centre, offset by dx and dy points; only position is
        /// constrained, so the size has to come from the view's intrinsic size or other
        /// constraints.
        /// </summary>
        public static void SetCenter(this NSView view, int dx = 0, int dy = 0)
        {
            view.TranslatesAutoresizingMaskIntoConstraints = false;

            view.Superview.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(view, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.CenterX, 1, dx),
                NSLayoutConstraint.Create(view, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.CenterY, 1, dy)
            });

            view.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
        }

        /// <summary>
        /// Centres the view and optionally fixes its size; a null width or height adds no
        /// constraint on that axis.
        /// </summary>
        public static void SetSizeAndCenter(this NSView view, int? width, int? height)
        {
            view.TranslatesAutoresizingMaskIntoConstraints = false;

            if (width != null)
            {
                // With no second item the constraint is a plain constant, width = width.Value
                // points; it goes to the superview like the other constraints in this method.
                view.Superview.AddConstraint(NSLayoutConstraint.Create(view, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.Width, 1, width.Value));
            }

            if (height != null)
            {
                view.Superview.AddConstraint(NSLayoutConstraint.Create(view, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.Height, 1, height.Value));
            }

            view.Superview.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(view, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(view, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.CenterY, 1, 0)
            });

            view.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
        }

        /// <summary>
        /// Same as the overload above except that the vertical position is a fixed top offset
        /// rather than vertical centring.
        /// </summary>
        public static void SetSizeAndCenter(this NSView view, int? width, int? height, int top)
        {
            view.TranslatesAutoresizingMaskIntoConstraints = false;

            if (width != null)
            {
                view.Superview.AddConstraint(NSLayoutConstraint.Create(view, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.Width, 1, width.Value));
            }

            if (height != null)
            {
                view.Superview.AddConstraint(NSLayoutConstraint.Create(view, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.Height, 1, height.Value));
            }

            view.Superview.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(view, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(view, NSLayoutAttribute.Top, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.Top, 1, top)
            });

            view.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
        }

        /// <summary>
        /// Wraps the view in a new borderless, vertically scrolling NSScrollView that takes its
        /// place. The view needs a superview, and its frame height at call time becomes a fixed
        /// content height, so a 900-point view in a 600-point area scrolls by 300 points.
        /// </summary>
        public static void PutViewIntoScrollView(this NSView view)
        {
            // Captured first because RemoveFromSuperview below clears view.Superview.
            var superView = view.Superview;

            var scrollView = new NSScrollView
            {
                BorderType = NSBorderType.NoBorder, HasVerticalScroller = true
            };

            view.RemoveFromSuperview();

            // The scroll view must be in superView before SetMargin, which pins it to all four
            // edges with zero inset.
            superView.AddSubview(scrollView);
            scrollView.SetMargin(0);

            // Setting DocumentView places the view inside the scroll view's clip view, so from
            // here view.Superview is that clip view and the constraints below tie the view to it.
            scrollView.DocumentView = view;

            // No bottom constraint is added, so the height constraint built from this value is
            // what fixes how tall the content is.
            var height = view.Frame.Height;

            view.TranslatesAutoresizingMaskIntoConstraints = false;
            // Leading and trailing tie the content width to the clip view, so only the height can
            // exceed the visible area.
            view.Superview.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(view, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(view, NSLayoutAttribute.Top, NSLayoutRelation.Equal, view.Superview, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(view.Superview, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, view, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(view, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.Height, 1, height),
            });

            view.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;

            scrollView.ContentView.AutomaticallyAdjustsContentInsets = true;
            // Scrolls the clip view to point (0, 0) so the content starts at its origin.
            scrollView.ContentView.ScrollToPoint(new CGPoint(0, 0));
        }

        /// <summary>
        /// Sets Enabled on controls found below the view, skipping exceptedView. Controls are not
        /// searched further, except that table views also update the FenleLioTableRowView rows
        /// already created; other views are searched recursively. A null view does nothing.
        /// </summary>
        public static void SetEnableToSubviews(this NSView view, bool enabled, NSView exceptedView = null)
        {
            if (view == null)
            {
                return;
            }

            // The exception is matched by reference at each level, so exceptedView and everything
            // inside it are skipped wherever it sits outside table rows; the default null skips
            // nothing.
            foreach (var subView in view.Subviews.Where(e => e != exceptedView))
            {
                if (subView is NSControl control)
                {
                    control.Enabled = enabled;

                    switch (subView)
                    {
                        case NSTableView table:
                            // The table's selection is cleared whether the table is being enabled
                            // or disabled.
                            table.DeselectRow(table.SelectedRow);
                            // GetRowView with false returns only row views that already exist, so
                            // rows not yet loaded are skipped.
                            for (var i = 0; i < table.RowCount; i++)
                            {
                                if (table.GetRowView(i, false) is FenleLioTableRowView rowView)
                                {
                                    rowView.Enabled = enabled;

                                    // Row contents are recursed without exceptedView, so an
                                    // exception never applies inside table rows.
                                    rowView.SetEnableToSubviews(enabled);
                                }
                            }

                            break;
                        case FenleLioTextField textField:
                            textField.Enabled = enabled;
                            break;
                        case FenleLioButton button:
                            button.Enabled = enabled;
                            break;
                    }
                }
                else
                {
                    // Non-control containers pass exceptedView down so the exception holds at any
                    // depth.
                    subView.SetEnableToSubviews(enabled, exceptedView);
                }
            }
        }

        /// <summary>
        /// Applies one CACornerMask to the field and to its FocusedView, TextField and InnerView so
        /// all four layers mask the same corners. Each WantsLayer = true comes first so that Layer
        /// exists when MaskedCorners is set; the mask only picks which corners a layer's corner
        /// radius applies to.
        /// </summary>
        public static void SetCorners(this FenleLioTextField textField, CACornerMask cornerMask)
        {
            textField.FocusedView.WantsLayer = true;
            textField.FocusedView.Layer.MaskedCorners = cornerMask;

            textField.WantsLayer = true;
            textField.Layer.MaskedCorners = cornerMask;

            textField.TextField.WantsLayer = true;
            textField.TextField.Layer.MaskedCorners = cornerMask;

            textField.InnerView.WantsLayer = true;
            textField.InnerView.Layer.MaskedCorners = cornerMask;
        }

        #region Inner shadow

        /// <summary>
        /// Removes every CAGradientLayer sublayer, including ones not added by AddInnerShadow, and
        /// returns the view for chaining. A view with no layer or no sublayers is returned
        /// untouched.
        /// </summary>
        public static NSView RemoveInnerShadows(this NSView view)
        {
            if (view.Layer == null)
            {
                return view;
            }

            if (view.Layer.Sublayers == null)
            {
                return view;
            }

            foreach (var layer in view.Layer.Sublayers)
            {
                if (layer is CAGradientLayer)
                {
                    layer.RemoveFromSuperLayer();
                }
            }

            return view;
        }

        /// <summary>
        /// Adds shadow strips shadowRadius points thick along the chosen edges, shading from
        /// fromColor (black by default) at the edge to toColor (white by default) inward, with
        /// radial squares where two chosen edges meet. Frames are fixed from view.Frame at call
        /// time, so resizing does not move them, and each call adds more layers, so
        /// RemoveInnerShadows has to run first to redraw.
        /// </summary>
        public static NSView AddInnerShadow(
            this NSView view,
            float shadowRadius = 20,
            ViewExtensions.Edge edge = Edge.Top,
            NSColor fromColor = null,
            NSColor toColor = null)
        {
            // Only Width and Height of the frame are used, as the extent of the view's own layer.
            var bounds = view.Frame;

            view.WantsLayer = true;

            // Edge strips are linear gradients whose start and end points are unit coordinates
            // within the strip; here (0, 0.5) to (1, 0.5) runs fromColor to toColor from the x = 0
            // side across. Each edge's layer starts at its own side, so the shading points into
            // the view.
            var leftLayer = new CAGradientLayer()
            {
                Colors = new[] { (fromColor ?? NSColor.Black).CGColor, (toColor ?? NSColor.White).CGColor },
                ShadowRadius = shadowRadius,
                StartPoint = new CGPoint(0, 0.5f),
                EndPoint = new CGPoint(1f, 0.5f),
            };

            var topLayer = new CAGradientLayer()
            {
                Colors = new[] { (fromColor ?? NSColor.Black).CGColor, (toColor ?? NSColor.White).CGColor },
                ShadowRadius = shadowRadius,
                StartPoint = new CGPoint(0.5f, 0),
                EndPoint = new CGPoint(0.5f, 1f),
            };

            var rightLayer = new CAGradientLayer()
            {
                Colors = new[] { (fromColor ?? NSColor.Black).CGColor, (toColor ?? NSColor.White).CGColor },
                ShadowRadius = shadowRadius,
                StartPoint = new CGPoint(1, 0.5f),
                EndPoint = new CGPoint(0, 0.5f),
            };

            var bottomLayer = new CAGradientLayer()
            {
                Colors = new[] { (fromColor ?? NSColor.Black).CGColor, (toColor ?? NSColor.White).CGColor },
                ShadowRadius = shadowRadius,
                StartPoint = new CGPoint(0.5f, 1),
                EndPoint = new CGPoint(0.5f, 0),
            };

            // Corner squares are radial gradients with the colours reversed: centred on the
            // square's inner corner at toColor, reaching fromColor toward the view's corner, e.g.
            // a 20-point square at (0, 0) for radius 20.
            var leftTopLayer = new CAGradientLayer()
            {
                LayerType = CAGradientLayerType.Radial,
                Colors = new[] { (toColor ?? NSColor.White).CGColor, (fromColor ?? NSColor.Black).CGColor },
                ShadowRadius = shadowRadius,
                StartPoint = new CGPoint(1, 1f),
                EndPoint = new CGPoint(0, 0),
                Frame = new CGRect(0, 0, shadowRadius, shadowRadius)
            };

            var rightTopLayer = new CAGradientLayer()
            {
                LayerType = CAGradientLayerType.Radial,
                Colors = new[] { (toColor ?? NSColor.White).CGColor, (fromColor ?? NSColor.Black).CGColor },
                ShadowRadius = shadowRadius,
                StartPoint = new CGPoint(0, 1f),
                EndPoint = new CGPoint(1, 0),
                Frame = new CGRect(bounds.Width - shadowRadius, 0, shadowRadius, shadowRadius)
            };

            var leftBottomLayer = new CAGradientLayer()
            {
                LayerType = CAGradientLayerType.Radial,
                Colors = new[] { (toColor ?? NSColor.White).CGColor, (fromColor ?? NSColor.Black).CGColor },
                ShadowRadius = shadowRadius,
                StartPoint = new CGPoint(1, 0),
                EndPoint = new CGPoint(0, 1),
                Frame = new CGRect(0, bounds.Height - shadowRadius, shadowRadius, shadowRadius)
            };

            var rightBottomLayer = new CAGradientLayer()
            {
                LayerType = CAGradientLayerType.Radial,
                Colors = new[] { (toColor ?? NSColor.White).CGColor, (fromColor ?? NSColor.Black).CGColor },
                ShadowRadius = shadowRadius,
                StartPoint = new CGPoint(0, 0),
                EndPoint = new CGPoint(1, 1),
                Frame = new CGRect(bounds.Width - shadowRadius, bounds.Height - shadowRadius, shadowRadius, shadowRadius)
            };

            // Each case adds only the strips and corners it names. Left | Right, Top | Bottom and
            // a value of 0 have no case and throw ArgumentOutOfRangeException, as do values
            // outside the four flags.
            switch (edge)
            {
                case Edge.Left:
                    // A single edge gets one strip along its full length, e.g. shadowRadius wide
                    // and the full height for the left edge.
                    leftLayer.Frame = new CGRect(0, 0, shadowRadius, bounds.Height);
                    view.Layer.AddSublayer(leftLayer);
                    break;
                case Edge.Top:
                    topLayer.Frame = new CGRect(0, 0, bounds.Width, shadowRadius);
                    view.Layer.AddSublayer(topLayer);
                    break;
                case Edge.Right:
                    rightLayer.Frame = new CGRect(bounds.Width - shadowRadius, 0, shadowRadius, bounds.Height);
                    view.Layer.AddSublayer(rightLayer);
                    break;
                case Edge.Bottom:
                    bottomLayer.Frame = new CGRect(0, bounds.Height - shadowRadius, bounds.Width, shadowRadius);
                    view.Layer.AddSublayer(bottomLayer);
                    break;
                case Edge.Left | Edge.Top:
                    // Where two chosen edges meet, each strip gives up shadowRadius to the corner
                    // square; with a 200 x 100 frame and radius 20, the left strip is (0, 20, 20,
                    // 80) and the top strip (20, 0, 180, 20).
                    leftLayer.Frame = new CGRect(0, shadowRadius, shadowRadius, bounds.Height - shadowRadius);
                    view.Layer.AddSublayer(leftLayer);
                    view.Layer.AddSublayer(leftTopLayer);
                    topLayer.Frame = new CGRect(shadowRadius, 0, bounds.Width - shadowRadius, shadowRadius);
                    view.Layer.AddSublayer(topLayer);
                    break;
                case Edge.Top | Edge.Right:
                    topLayer.Frame = new CGRect(0, 0, bounds.Width - shadowRadius, shadowRadius);
                    view.Layer.AddSublayer(topLayer);
                    view.Layer.AddSublayer(rightTopLayer);
                    rightLayer.Frame = new CGRect(bounds.Width - shadowRadius, shadowRadius, shadowRadius, bounds.Height - shadowRadius);
                    view.Layer.AddSublayer(rightLayer);
                    break;
                case Edge.Right | Edge.Bottom:
                    rightLayer.Frame = new CGRect(bounds.Width - shadowRadius, 0, shadowRadius, bounds.Height - shadowRadius);
                    view.Layer.AddSublayer(rightLayer);
                    view.Layer.AddSublayer(rightBottomLayer);
                    bottomLayer.Frame = new CGRect(0, bounds.Height - shadowRadius, bounds.Width - shadowRadius, shadowRadius);
                    view.Layer.AddSublayer(bottomLayer);
                    break;
                case Edge.Left | Edge.Bottom:
                    bottomLayer.Frame = new CGRect(shadowRadius, bounds.Height - shadowRadius, bounds.Width - shadowRadius, shadowRadius);
                    view.Layer.AddSublayer(bottomLayer);
                    view.Layer.AddSublayer(leftBottomLayer);
                    leftLayer.Frame = new CGRect(0, 0, shadowRadius, bounds.Height - shadowRadius);
                    view.Layer.AddSublayer(leftLayer);
                    break;
                case Edge.Left | Edge.Top | Edge.Right:
                    leftLayer.Frame = new CGRect(0, shadowRadius, shadowRadius, bounds.Height - shadowRadius);
                    view.Layer.AddSublayer(leftLayer);
                    view.Layer.AddSublayer(leftTopLayer);
                    // Corners at both ends cost the strip shadowRadius twice, so width 200 with
                    // radius 20 leaves a 160-point top strip between the two squares.
                    topLayer.Frame = new CGRect(shadowRadius, 0, bounds.Width - shadowRadius * 2, shadowRadius);
                    view.Layer.AddSublayer(topLayer);
                    view.Layer.AddSublayer(rightTopLayer);
                    rightLayer.Frame = new CGRect(bounds.Width - shadowRadius, shadowRadius, shadowRadius, bounds.Height - shadowRadius);
                    view.Layer.AddSublayer(rightLayer);
                    break;
                case Edge.Top | Edge.Right | Edge.Bottom:
                    topLayer.Frame = new CGRect(0, 0, bounds.Width - shadowRadius, shadowRadius);
                    view.Layer.AddSublayer(topLayer);
                    view.Layer.AddSublayer(rightTopLayer);
                    rightLayer.Frame = new CGRect(bounds.Width - shadowRadius, shadowRadius, shadowRadius, bounds.Height - shadowRadius * 2);
                    view.Layer.AddSublayer(rightLayer);
                    view.Layer.AddSublayer(rightBottomLayer);
                    bottomLayer.Frame = new CGRect(0, bounds.Height - shadowRadius, bounds.Width - shadowRadius, shadowRadius);
                    view.Layer.AddSublayer(bottomLayer);
                    break;
                case Edge.Left | Edge.Right | Edge.Bottom:
                    rightLayer.Frame = new CGRect(bounds.Width - shadowRadius, 0, shadowRadius, bounds.Height - shadowRadius);
                    view.Layer.AddSublayer(rightLayer);
                    view.Layer.AddSublayer(rightBottomLayer);
                    bottomLayer.Frame = new CGRect(shadowRadius, bounds.Height - shadowRadius, bounds.Width - shadowRadius * 2, shadowRadius);
                    view.Layer.AddSublayer(bottomLayer);
                    view.Layer.AddSublayer(leftBottomLayer);
                    leftLayer.Frame = new CGRect(0, 0, shadowRadius, bounds.Height - shadowRadius);
                    view.Layer.AddSublayer(leftLayer);
                    break;
                case Edge.Left | Edge.Top | Edge.Bottom:
                    bottomLayer.Frame = new CGRect(shadowRadius, bounds.Height - shadowRadius, bounds.Width - shadowRadius, shadowRadius);
                    view.Layer.AddSublayer(bottomLayer);
                    view.Layer.AddSublayer(leftBottomLayer);
                    leftLayer.Frame = new CGRect(0, shadowRadius, shadowRadius, bounds.Height - shadowRadius * 2);
                    view.Layer.AddSublayer(leftLayer);
                    view.Layer.AddSublayer(leftTopLayer);
                    topLayer.Frame = new CGRect(shadowRadius, 0, bounds.Width - shadowRadius, shadowRadius);
                    view.Layer.AddSublayer(topLayer);
                    break;
                case Edge.Left | Edge.Top | Edge.Right | Edge.Bottom:
                    leftLayer.Frame = new CGRect(0, shadowRadius, shadowRadius, bounds.Height - shadowRadius * 2);
                    view.Layer.AddSublayer(leftLayer);
                    view.Layer.AddSublayer(leftTopLayer);
                    topLayer.Frame = new CGRect(shadowRadius, 0, bounds.Width - shadowRadius * 2, shadowRadius);
                    view.Layer.AddSublayer(topLayer);
                    view.Layer.AddSublayer(rightTopLayer);
                    rightLayer.Frame = new CGRect(bounds.Width - shadowRadius, shadowRadius, shadowRadius, bounds.Height - shadowRadius * 2);
                    view.Layer.AddSublayer(rightLayer);
                    view.Layer.AddSublayer(rightBottomLayer);
                    bottomLayer.Frame = new CGRect(shadowRadius, bounds.Height - shadowRadius, bounds.Width - shadowRadius * 2, shadowRadius);
                    view.Layer.AddSublayer(bottomLayer);
                    view.Layer.AddSublayer(leftBottomLayer);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(edge), edge, null);
            }

            return view;
        }

        /// <summary>
        /// Bit flags combined with |, e.g. Left | Top is 3; AddInnerShadow handles only the
        /// combinations listed in its switch.
        /// </summary>
        [Flags]
        public enum Edge
        {
            Left = 1 << 0,
            Top = 1 << 1,
            Right = 1 << 2,
            Bottom = 1 << 3
        }

        #endregion
    }
}
