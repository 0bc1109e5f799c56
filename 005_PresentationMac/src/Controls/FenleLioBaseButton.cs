/*
 * A layer-backed control that draws a title and up to two icons as Core Animation sublayers of one
 * container layer, and acts on a single click. Each property setter stores its value and calls a
 * matching Set method, which copies it onto the layers. Most of those methods return early while
 * the layers do not exist yet. Layout is done in one place, UpdatePositionTitleAndImage, which
 * runs after title, image or colour changes, before each draw and when the backing scale rises. An
 * assigned MvvmCross command has its CanExecute copied into Enabled, and Enabled in turn decides
 * whether a mouse tracking area exists.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using MvvmCross.Commands;
using Presentation.Mac.Annotations;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Controls
{
    /// <summary>
    /// Layer-backed button that draws a title and optional left and right icons in Core Animation
    /// layers. On click it runs an MvvmCross command and sends its action (Activated), and it
    /// mirrors CanExecute in Enabled.
    /// </summary>
    public abstract class FenleLioBaseButton : NSControl, ICALayerDelegate, INotifyPropertyChanged
    {
        /// <summary>
        /// Created in AwakeFromNib and SetEnabled to match the current Bounds; SetEnabled sets it
        /// to null while the control is disabled.
        /// </summary>
        private NSTrackingArea _trackingArea;
        private NSImage _image;
        private string _title;
        private NSImage _rightImage;
        private NSColor _foregroundColor;
        private NSColor _backgroundColor;
        private nfloat _fontSize;
        private NSFont _font;
        private NSTextAlignment _textAlignment;
        private NSImageAlignment _imageAlignment;
        private int _borderWidth;
        private NSColor _borderColor;
        private int _borderCorner;
        private IMvxCommand _command;

        /// <summary>
        /// Export registers the property with the Objective-C runtime under this name, so Interface
        /// Builder and key-value coding can set it.
        /// </summary>
        [Export("Image")]
        [Browsable(true)]
        public NSImage Image
        {
            get => _image;
            set
            {
                _image = value;
                SetImage();
            }
        }

        [Export("Title")]
        [Browsable(true)]
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                SetTitle();
            }
        }

        [Export("RightImage")]
        [Browsable(true)]
        public NSImage RightImage
        {
            get => _rightImage;
            set
            {
                _rightImage = value;
                SetImage();
            }
        }

        [Export("ForegroundColor")]
        [Browsable(true)]
        public NSColor ForegroundColor
        {
            get => _foregroundColor;
            set
            {
                _foregroundColor = value;
                SetForegroundColor();
            }
        }

        [Export("BackgroundColor")]
        [Browsable(true)]
        public NSColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                SetBackgroundColor();
            }
        }

        [Export("FontSize")]
        [Browsable(true)]
        public nfloat FontSize
        {
            get => _fontSize;
            set
            {
                _fontSize = value;
                // Replaces any font assigned through Font with the bold design font at this size,
                // so setting FontSize after Font discards the custom typeface.
                _font = DesignHelper.Font.IBMPlexSans(FontType.Bold, _fontSize);
                SetTitle();
            }
        }

        [Export("Font")]
        [Browsable(true)]
        public override NSFont Font
        {
            get => _font;
            set
            {
                _font = value;
                // Keeps _fontSize in step with the font, because SetTitle applies FontSize to the
                // text layer as well as Font.
                _fontSize = _font.PointSize;
                SetTitle();
            }
        }

        [Export("Alignment")]
        [Browsable(true)]
        public NSTextAlignment TextAlignment
        {
            get => _textAlignment;
            set
            {
                _textAlignment = value;
                SetTitle();
            }
        }

        [Export("ImageAlignment")]
        [Browsable(true)]
        public NSImageAlignment ImageAlignment
        {
            get => _imageAlignment;
            set
            {
                _imageAlignment = value;
                SetTitle();
            }
        }

        [Export("BorderWidth")]
        [Browsable(true)]
        public int BorderWidth
        {
            get => _borderWidth;
            set
            {
                _borderWidth = value;
                SetBorderWidth();
            }
        }

        [Export("BorderColor")]
        [Browsable(true)]
        public NSColor BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                SetBorderColor();
            }
        }

        [Export("BorderCorner")]
        [Browsable(true)]
        public int BorderCorner
        {
            get => _borderCorner;
            set
            {
                _borderCorner = value;
                SetBorderCorner();
            }
        }

        public IMvxCommand Command
        {
            get => _command;
            set
            {
                // Detaches from the old command first, so it can no longer change Enabled once it
                // has been replaced. Setting null leaves Enabled at its last value.
                if (_command != null)
                {
                    _command.CanExecuteChanged -= CommandOnCanExecuteChanged;
                }

                _command = value;
                if (_command != null)
                {
                    _command.CanExecuteChanged += CommandOnCanExecuteChanged;
                    // Runs the handler once straight away, so Enabled matches the new command
                    // before any CanExecuteChanged event arrives.
                    CommandOnCanExecuteChanged(this, EventArgs.Empty);
                }

                OnPropertyChanged();
            }
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                // Goes on to rebuild the tracking area and raise PropertyChanged. Along with the
                // Command setter, this is the only place that raises PropertyChanged.
                base.Enabled = value;
                SetEnabled();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain auto-properties, so changing them triggers no redraw. LeftPadding is read at the
        /// next layout, and ImageWidth and ImageHeight at the next SetImage.
        /// </summary>
        public int LeftPadding { get; set; }

        public bool ImageWithMask { get; set; }

        public int ImageWidth { get; set; } = 20;

        public int ImageHeight { get; set; } = 20;
        /// <summary>
        /// ContainerLayer holds the title, left icon and right icon layers. All four stay null if
        /// SetupContent finds no backing layer.
        /// </summary>
        protected CALayer ContainerLayer;
        protected CAShapeLayer IconLayer;
        protected CAShapeLayer RightIconLayer;
        protected CATextLayer TitleLayer;



        protected FenleLioBaseButton()
        {
            Initialize();
        }

        protected FenleLioBaseButton(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        protected FenleLioBaseButton(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Replaces any earlier tracking area so that only one, covering the current Bounds, is
            // registered.
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
                _trackingArea.Dispose();
            }
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
            AddTrackingArea(_trackingArea);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            // Ignores the mouse-up unless it belongs to a single click, lies inside the container
            // layer's frame and the control is enabled. Passing null to ConvertPointFromView
            // converts the point from window coordinates. On a double-click, the second mouse-up
            // has ClickCount 2 and is ignored.
            if (theEvent.ClickCount != 1 || !ContainerLayer.Frame.Contains(ConvertPointFromView(theEvent.LocationInWindow, null)) || !Enabled)
            {
                return;
            }

            // Runs the command first, then sends the target-action message, so both handlers run
            // on the same click.
            OnActivated();
            SendAction(Action, Target);
        }

        protected virtual void OnActivated()
        {
            // The command runs only if CanExecute still returns true when the click happens.
            if (Command != null && Command.CanExecute())
            {
                Command.Execute();
            }
        }
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
            // TitleLayer is null when SetupContent returned early. The guard also prevents layout
            // before the layers exist.
            if (TitleLayer != null)
            {
                UpdatePositionTitleAndImage();
            }
        }

        private void CommandOnCanExecuteChanged(object sender, EventArgs e)
        {
            // Copies CanExecute into Enabled through its setter, which creates or removes the
            // tracking area and raises PropertyChanged.
            Enabled = _command.CanExecute();
        }

        protected virtual void Initialize()
        {
            // Writes the backing fields directly rather than through the setters, because the
            // layers do not exist yet. SetupContent then reads these values when it builds them.
            _borderWidth = 0;
            _borderColor = NSColor.Clear;
            _backgroundColor = DesignHelper.Colors.Primary;
            _foregroundColor = DesignHelper.Colors.White;
            _fontSize = 16;
            _font = DesignHelper.Font.IBMPlexSans(FontType.Bold, _fontSize);
            _textAlignment = NSTextAlignment.Center;
            _imageAlignment = NSImageAlignment.Center;
            _borderCorner = 4;
            // Goes through the Enabled setter, so the tracking area is created here with the
            // Bounds the control has at that moment.
            Enabled = true;
            ImageWithMask = true;
            SetupContent();
            PostsBoundsChangedNotifications = true;

            NSNotificationCenter.DefaultCenter.AddObserver(@"PostsBoundsChangedNotifications", null, null, (notification) =>
            {
            });
        }

        protected virtual void SetBackgroundColor()
        {
            if (ContainerLayer == null)
            {
                return;
            }

            // Sets only the container's background, which the icon and title layers draw over.
            ContainerLayer.BackgroundColor = BackgroundColor.CGColor;
        }

        protected virtual void SetForegroundColor()
        {
            if (TitleLayer == null)
            {
                return;
            }

            TitleLayer.ForegroundColor = ForegroundColor.CGColor;
            // Lays out again so a masked icon, whose background copies the title's foreground
            // colour, picks up the new colour.
            UpdatePositionTitleAndImage();
        }

        protected virtual void SetupContent()
        {
            // Asks AppKit for a backing layer. Without one, the method returns and the layer
            // fields remain null.
            WantsLayer = true;
            if (Layer == null)
            {
                return;
            }

            TitleLayer = new CATextLayer { Delegate = this };
            IconLayer = new CAShapeLayer { Delegate = this };
            RightIconLayer = new CAShapeLayer { Delegate = this };

            // The container starts at the view's size and resizes with the host layer. This keeps
            // the MouseUp hit test in step with the view's size.
            ContainerLayer = new CALayer
            {
                CornerRadius = BorderCorner,
                BorderWidth = BorderWidth,
                MasksToBounds = false,
                ShadowOffset = CGSize.Empty,
                ShadowColor = NSColor.Clear.CGColor,
                Frame = new CGRect(0, 0, Bounds.Width, Bounds.Height),
                AutoresizingMask = CAAutoresizingMask.WidthSizable | CAAutoresizingMask.HeightSizable,
                Delegate = this
            };
            ContainerLayer.AddSublayer(TitleLayer);
            ContainerLayer.AddSublayer(IconLayer);
            ContainerLayer.AddSublayer(RightIconLayer);

            Layer.AddSublayer(ContainerLayer);

            // Pushes the initial field values onto the newly built layers. SetTitle and SetImage
            // also run the first layout.
            SetTitle();
            SetImage();
            SetBorderWidth();
            SetBorderColor();
            SetBorderCorner();
        }

        protected virtual void SetImage()
        {
            // Throws away the old icon layer and adds a fresh one on top of the container's
            // sublayers, so no contents, mask or colour carry over from the previous image. When
            // Image is null, the fresh layer keeps an empty frame.
            IconLayer.RemoveFromSuperLayer();
            IconLayer = new CAShapeLayer { Delegate = this };
            ContainerLayer.AddSublayer(IconLayer);

            if (Image != null)
            {
                var mask = new CALayer();
                var frame = new CGRect(0, 0, ImageWidth, ImageHeight);
                var img = Image.AsCGImage(ref frame, null, null);
                IconLayer.Contents = null;
                IconLayer.Mask = null;
                IconLayer.BackgroundColor = null;
                IconLayer.Frame = frame;
                // In mask mode, the image's alpha cuts out the layer's background colour, which
                // layout sets to the title colour, so the icon is tinted like the text. Otherwise
                // the image is shown as drawn.
                if (ImageWithMask)
                {
                    mask.Contents = img;
                    mask.Frame = frame;
                    IconLayer.Mask = mask;
                }
                else
                {
                    IconLayer.Contents = img;
                }
            }

            // The right icon is always drawn as a mask. Clearing RightImage shrinks its layer to
            // an empty frame.
            if (RightImage != null)
            {
                var mask = new CALayer();
                var frame = new CGRect(0, 0, ImageWidth, ImageHeight);
                var img = RightImage.AsCGImage(ref frame, null, null);
                mask.Contents = img;

                RightIconLayer.Frame = frame;
                mask.Frame = frame;
                RightIconLayer.Mask = mask;
            }
            else
            {
                RightIconLayer.Frame = new CGRect();
            }

            UpdatePositionTitleAndImage();
        }

        protected virtual void SetTitle()
        {
            if (TitleLayer == null)
            {
                return;
            }

            // A null or whitespace title gives the text layer a zero-size frame and skips layout.
            // The previous string stays on the layer.
            if (string.IsNullOrWhiteSpace(Title))
            {
                TitleLayer.Frame = CGRect.Empty;
                return;
            }
            TitleLayer.String = Title;
            TitleLayer.SetFont(Font);
            TitleLayer.ForegroundColor = ForegroundColor.CGColor;
            TitleLayer.FontSize = FontSize;

            UpdatePositionTitleAndImage();
        }


        protected virtual void SetBorderWidth()
        {
            if (ContainerLayer == null)
            {
                return;
            }

            ContainerLayer.BorderWidth = BorderWidth;
        }

        protected virtual void SetBorderCorner()
        {
            // The corner radius is applied only when BorderColor is not null, as well as when the
            // container exists.
            if (ContainerLayer == null || BorderColor == null)
            {
                return;
            }

            ContainerLayer.CornerRadius = BorderCorner;
        }

        protected virtual void SetBorderColor()
        {
            if (ContainerLayer == null || BorderColor == null)
            {
                return;
            }

            ContainerLayer.BorderColor = BorderColor.CGColor;
        }

        protected virtual void SetEnabled()
        {
            // Removes the old tracking area every time. A new one is added only while enabled, so
            // a disabled button gets no enter or exit events from it.
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
                _trackingArea.Dispose();
                _trackingArea = null;
            }

            if (Enabled)
            {
                _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
                AddTrackingArea(_trackingArea);
            }
        }

        /// <summary>
        /// Measures the title with the current font and places the title and icons relative to
        /// Bounds. The icon frames start from whatever SetImage or an earlier layout left on those
        /// layers.
        /// </summary>
        protected virtual void UpdatePositionTitleAndImage()
        {
            var iconFrame = IconLayer.Frame;
            var rightIconFrame = RightIconLayer.Frame;

            var attr = new NSStringAttributes
            {
                Font = Font,
                ForegroundColor = ForegroundColor
            };
            var titleFrame = new CGRect();
            if (!string.IsNullOrWhiteSpace(Title))
            {
                var titleSize = Title.StringSize(attr);
                titleFrame = new CGRect(0, 0, titleSize.Width, titleSize.Height);
            }

            var position = CGPoint.Empty;

            if (TextAlignment == NSTextAlignment.Left)
            {
                position = new CGPoint(LeftPadding, (Bounds.Height - titleFrame.Height) / 2);
            }
            else
            {
                // Centres the title, shifted right by half ImageWidth (integer division) when a
                // centred left image is present. For example, with Bounds 200×40, title 80×20,
                // LeftPadding 0 and ImageWidth 20: X = 0 + 60 + 10 = 70 and Y = (40 − 20) / 2 =
                // 10.
                position = new CGPoint(LeftPadding + ((Bounds.Width - titleFrame.Width) / 2) + ((ImageAlignment == NSImageAlignment.Center && Image != null) ? (ImageWidth / 2) : 0), (Bounds.Height - titleFrame.Height) / 2);
            }

            titleFrame.X = position.X;
            // Moves the title down 2 points from the centred position. In the example, Y becomes
            // 8.
            titleFrame.Y = position.Y - 2;

            // Raises the text layer's ContentsScale to the window's backing scale so the text is
            // rendered at the screen's resolution. The scale is never lowered.
            if (Window != null && Window.BackingScaleFactor > TitleLayer.ContentsScale)
            {
                TitleLayer.ContentsScale = Window.BackingScaleFactor;
            }

            // Resets the frame to empty before setting the computed frame.
            TitleLayer.Frame = CGRect.Empty;
            TitleLayer.Frame = titleFrame;
            TitleLayer.LayoutIfNeeded();

            if (Image != null)
            {
                if (ImageWithMask)
                {
                    IconLayer.BackgroundColor = TitleLayer.ForegroundColor;
                }

                // Centres the icon vertically. Each alignment then sets X: Center puts it 10
                // points left of the title (70 − 20 − 10 = 40 in the example), Left puts it at 12,
                // and Right puts it 20 points past the title's end. Any other alignment keeps the
                // previous X.
                iconFrame.Y = (Bounds.Height - iconFrame.Height) / 2;
                if (ImageAlignment == NSImageAlignment.Center)
                {
                    iconFrame.X = titleFrame.X - iconFrame.Width - 10;
                }
                if (ImageAlignment == NSImageAlignment.Left)
                {
                    iconFrame.X = 12;
                }
                if (ImageAlignment == NSImageAlignment.Right)
                {
                    iconFrame.X = titleFrame.X + titleFrame.Width + 20;
                }

                IconLayer.Frame = iconFrame;
                IconLayer.LayoutIfNeeded();
            }

            if (RightImage != null)
            {
                RightIconLayer.BackgroundColor = TitleLayer.ForegroundColor;
                rightIconFrame.Y = (Bounds.Height - rightIconFrame.Height) / 2;
                // Puts the right icon 5 points after the title's right edge, tinted with the title
                // colour like a masked left icon.
                rightIconFrame.X = titleFrame.X + titleFrame.Width + 5;
                RightIconLayer.Frame = rightIconFrame;
                RightIconLayer.LayoutIfNeeded();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the command so its CanExecuteChanged can no longer call into a
                // disposed control.
                if (_command != null)
                {
                    _command.CanExecuteChanged -= CommandOnCanExecuteChanged;
                }
            }

            base.Dispose(disposing);
        }

        public override void DidChangeBackingProperties()
        {
            base.DidChangeBackingProperties();
            if (TitleLayer != null)
            {
                if (Window != null)
                {
                    // Lays out again only when the new backing scale exceeds the text layer's
                    // scale, which is the case where layout raises ContentsScale.
                    if (TitleLayer.ContentsScale < Window.BackingScaleFactor)
                    {
                        UpdatePositionTitleAndImage();
                    }
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
