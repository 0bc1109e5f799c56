/*
 * Builds a gray, word-wrapped text banner and sizes and places it near the top of the active or
 * last window, which it gets from a service resolved through the MvvmCross IoC container. The
 * constructor stores the text, creates the label and measures at once, so a window must already
 * exist or an exception is thrown. The setters return the same instance so calls can be chained.
 * Padding and font changes measure again, while corner radius and color only change the layer.
 */
using AppKit;
using CoreGraphics;
using MvvmCross;
using Presentation.Mac.Helpers;
using Presentation.Mac.Services;
using System;

namespace Presentation.Mac.Controls.Dialogs
{
    public class CustomToastView : NSView
    {
        /// <summary>
        /// Resolved again on every access, so one UpdateSizes pass queries the service several
        /// times.
        /// </summary>
        private static NSWindow ActiveWindow => Mvx.IoCProvider.Resolve<WindowsHolderService>().GetActiveOrLastWindow();

        private const int ADJUST_TEXT_FIELD_POSITION = 5;
        private const int TOP_MARGIN = 24;
        private const int MAX_WIDTH = 468;

        private readonly string _message;
        private NSEdgeInsets _innerPadding;
        private NSTextField _label;

        public CustomToastView(string text)
        {
            _message = text;
            Initialize();
        }

        private void Initialize()
        {
            WantsLayer = true;
            Layer.BackgroundColor = NSColor.Gray.CGColor;

            _label = new NSTextField(new CGRect(0, 0, 0, 0))
            {
                Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 14),
                TextColor = DesignHelper.Colors.White,
                StringValue = _message,
                BackgroundColor = NSColor.Clear,
                Editable = false,
                Bordered = false,
                LineBreakMode = NSLineBreakMode.ByWordWrapping
            };

            AddSubview(_label);

            UpdateSizes();
        }

        private void UpdateSizes()
        {
            if (ActiveWindow == null)
                throw new Exception("Window is not initialised call toast when window appeared");

            // The label is measured against the text width left after horizontal padding, with no
            // height limit. Padding stays all zero until SetPadding is called; for example, left
            // and right padding of 16 gives a 436-point limit.
            CGSize fitSize = _label.SizeThatFits(new CGSize(MAX_WIDTH - (_innerPadding.Left + _innerPadding.Right), float.MaxValue));

            nfloat width = (float)Math.Min(MAX_WIDTH, fitSize.Width + _innerPadding.Left + _innerPadding.Right);
            // For example, a fitted height of 20 with top and bottom padding of 8 each gives 20 +
            // 8 + 8 + 5 = 41.
            nfloat height = fitSize.Height + _innerPadding.Top + _innerPadding.Bottom + ADJUST_TEXT_FIELD_POSITION;

            // The toast is centered horizontally. The y value also subtracts the window height not
            // covered by the content view, which drops the toast TOP_MARGIN below it; for example,
            // a window 800 high with content 772 and a toast 41 high gives 800 - 41 - 24 - 28 =
            // 707.
            Frame = new CGRect(
                (ActiveWindow.Frame.Width - width) / 2,
                ActiveWindow.Frame.Height - height - TOP_MARGIN - (ActiveWindow.Frame.Height - ActiveWindow.ContentView.Frame.Height),
                width,
                height
            );

            // The label starts 5 points above the bottom padding, and its height comes out equal
            // to the measured fit height.
            _label.Frame = new CGRect(
                _innerPadding.Left,
                _innerPadding.Bottom + ADJUST_TEXT_FIELD_POSITION,
                width - (_innerPadding.Left + _innerPadding.Right),
                height - (_innerPadding.Top + _innerPadding.Bottom) - ADJUST_TEXT_FIELD_POSITION
            );
        }

        public CustomToastView SetCornerRadius(float radius)
        {
            Layer.CornerRadius = radius;
            return this;
        }

        public CustomToastView SetPadding(NSEdgeInsets edgeInsets)
        {
            _innerPadding = edgeInsets;
            UpdateSizes();
            return this;
        }

        public CustomToastView SetFont(NSFont font)
        {
            _label.Font = font;
            UpdateSizes();
            return this;
        }

        public CustomToastView SetColor(NSColor color)
        {
            Layer.BackgroundColor = color.CGColor;
            return this;
        }
    }
}
