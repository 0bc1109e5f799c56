/*
 * A composite macOS text input that loads its own nib, draws a floating placeholder as a
 * CATextLayer inside a bordered box, and hosts a replaceable inner NSTextField, either plain or
 * secure. The inner field's got-focus, lost-focus, enter and text-changed commands are wired back
 * here. In response the placeholder moves between a centered 16pt position and a top 12pt
 * position, the clear and eye buttons are shown or hidden, the text is trimmed to MaxLength, the
 * error state is cleared and the border is restyled. Toggling IsSecureTextField disposes the inner
 * field and builds a new one that carries over the current text. _isFrameAligned records whether
 * the field's width is currently reduced by the clear-button width plus PADDING. AlignFrame flips
 * that flag on each call, so any code that resets the frame to _defaultRect also sets the flag
 * back to false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Foundation;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using CoreText;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Controls.NewControls.TextFields
{
    /// <summary>
    /// Register exposes the class to Objective-C under its own name, so the nib can instantiate it.
    /// </summary>
    [Register(nameof(CustomTextField))]
    internal class CustomTextField : NSControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The descriptor of this shared font is reused to rebuild the placeholder font at 12 or 16
        /// points.
        /// </summary>
        private static readonly CTFont DefaultPlaceholderFont = DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16);

        [Outlet]
        private NSBox BorderedView { get; set; }

        [Outlet]
        private NSBox ClearButtonBox { get; set; }

        [Outlet]
        private NSLayoutConstraint ClearButtonRightPadding { get; set; }

        [Outlet]
        private CustomImageButton ClearImageButton { get; set; }

        [Outlet]
        private NSTextField ErrorLabel { get; set; }

        [Outlet]
        private NSBox EyeButtonBox { get; set; }

        [Outlet]
        private CustomImageButton EyeImageButton { get; set; }

        /// <summary>
        /// Root view loaded from the nib; Initialize sizes it to Bounds and adds it as a subview.
        /// </summary>
        [Outlet]
        private CustomTextField View { get; set; }

        /// <summary>
        /// There is no equality check, so setting the same value still rebuilds the inner field.
        /// </summary>
        public bool IsSecureTextField
        {
            get => _isSecureTextField;
            set
            {
                // Assigned first because InitializeTextField reads IsSecureTextField to choose the
                // eye image.
                _isSecureTextField = value;
                // The text is read before removal, because RemoveViewFromSupperView disposes the
                // old field.
                var currentText = TextField.StringValue;
                RemoveViewFromSupperView(TextField);

                TextField = null;
                // The new field starts at _defaultRect, so the flag is reset to let
                // InitializeTextField's AlignFrame narrow it once.
                _isFrameAligned = false;
                InitializeTextField(value ? TextFieldType.Secure : TextFieldType.Text, currentText);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the true branch changes layout; false just stores the value, which
        /// TextChangedAction uses to hide the eye box.
        /// </summary>
        public bool ShouldShowEyeButton
        {
            get => _shouldShowEyeButton;
            set
            {
                _shouldShowEyeButton = value;
                if (value)
                {
                    _isFrameAligned = false;
                    // The clear button moves left by the eye width plus 28. The base rect shrinks
                    // by the eye width, and assigning it to TextField undoes any AlignFrame
                    // narrowing, hence the flag reset.
                    ClearButtonRightPadding.Constant = 28 + EyeImageButton.Frame.Width;
                    TextField.Frame = _defaultRect = new CGRect(_defaultRect.Location,
                        CGSize.Subtract(_defaultRect.Size, new CGSize(EyeImageButton.Frame.Width, 0)));
                }
                OnPropertyChanged();
            }
        }

        public bool EnableOnlyDigit
        {
            get => _enableOnlyDigit;
            set
            {
                _enableOnlyDigit = value;
                // InitializeTextField reapplies this formatter whenever the inner field is
                // rebuilt.
                TextField.Formatter = value ? new NumericFormatter() : null;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A value of 0 or less means no limit. TextChangedAction truncates after each change, e.g.
        /// MaxLength 4 turns "12345" into "1234".
        /// </summary>
        public int MaxLength
        {
            get => _maxLength;
            set
            {
                _maxLength = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand EnterCommand
        {
            get => _enterCommand;
            set
            {
                _enterCommand = value;
                OnPropertyChanged();
            }
        }

        public NSTextField TextField { get; private set; }

        public System.Windows.Input.ICommand FocusCommand
        {
            get => _focusCommand;
            set
            {
                _focusCommand = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand LostFocusCommand
        {
            get => _lostFocusCommand;
            set
            {
                _lostFocusCommand = value;
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => TextField.StringValue;
            set
            {
                // A null value is stored as an empty string.
                TextField.StringValue = value ?? "";
                // Runs the same side effects as typing: button visibility, trimming, error
                // clearing and the Text notification.
                TextChangedAction();
                // The raw value is tested. Blank text while focused, such as "  ", keeps the
                // placeholder at the top.
                if (string.IsNullOrWhiteSpace(value) && !_isFocused)
                {
                    MovePlaceholderToCenter();
                }
                else
                {
                    MovePlaceholderToTop();
                }
            }
        }

        /// <summary>
        /// Export makes the property reachable by key-value coding and Interface Builder. The
        /// getter reads the plain string out of the layer's attributed string, so the layer must
        /// already exist.
        /// </summary>
        [Export(nameof(Placeholder))]
        [Browsable(true)]
        public string Placeholder
        {
            get => _placeholderLayer.AttributedString.Value;
            set
            {
                // Always built with the 16pt default font, whatever position the placeholder is
                // currently in.
                _placeholderLayer.AttributedString = new AttributedStringHelper()
                    .Add(value, PlaceholderColor, DefaultPlaceholderFont)
                    .Build();
                OnPropertyChanged();
            }
        }

        private NSColor _placeholderColor = NewColors.Primary;
        public NSColor PlaceholderColor
        {
            get => _placeholderColor;
            set
            {
                _placeholderColor = value;
                // Rebuilds the current placeholder text in the new color at the layer's current
                // FontSize, so a color change keeps the 12pt or 16pt size.
                _placeholderLayer.AttributedString = new AttributedStringHelper()
                    .Add(_placeholderLayer.AttributedString.Value, PlaceholderColor,
                        new CTFont(DefaultPlaceholderFont.GetFontDescriptor(), _placeholderLayer.FontSize))
                    .Build();
                OnPropertyChanged();
            }
        }

        public bool IsErrorState
        {
            get => _isErrorState;
            set
            {
                // ShowError or HideError runs on every assignment. SetField raises PropertyChanged
                // only when the value actually changes.
                if (value)
                {
                    ShowError();
                }
                else
                {
                    HideError();
                }

                SetField(ref _isErrorState, value);
            }
        }

        private bool _enabled = true;
        /// <summary>
        /// Backed by _enabled rather than NSControl's own state; the setter delegates to
        /// SetEnabled.
        /// </summary>
        public override bool Enabled
        {
            get => _enabled;
            set => SetEnabled(value);
        }

        public string ErrorMessage
        {
            // The message lives directly in ErrorLabel, not in a field of this class.
            get => ErrorLabel.StringValue;
            set
            {
                ErrorLabel.StringValue = value ?? "";
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Ascent plus descent of the 16pt default font. It is used for vertical placement even
        /// while the placeholder is at 12pt.
        /// </summary>
        private nfloat _fontHeight;
        private CATextLayer _placeholderLayer;
        /// <summary>
        /// Base frame of the inner field before AlignFrame narrows it for the clear button.
        /// </summary>
        private CGRect _defaultRect;
        private NSTrackingArea _trackingArea;
        private bool _isFocused;
        private bool _isFrameAligned;
        private bool _isSecureTextField;
        private bool _shouldShowEyeButton;
        private bool _enableOnlyDigit;
        private int _maxLength;
        private System.Windows.Input.ICommand _enterCommand;
        private System.Windows.Input.ICommand _focusCommand;
        private System.Windows.Input.ICommand _lostFocusCommand;
        private bool _isErrorState;
        /// <summary>
        /// PADDING is the placeholder's left inset and part of the clear-button spacing. SCALE is
        /// both the layer's ContentsScale and a multiplier on its width.
        /// </summary>
        private const int PADDING = 14;
        private const int TEXT_VIEW_HEIGHT = 24;
        private const int CARET_SIZE = 2;
        private const int SCALE = 2;

        /// <summary>
        /// Only the coder constructor runs Initialize; this handle constructor leaves the outlets
        /// and inner field untouched.
        /// </summary>
        public CustomTextField(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public CustomTextField(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Loading the nib with this as owner fills the outlets, so it must come before any
            // outlet is used.
            NSBundle.MainBundle.LoadNibNamed(nameof(CustomTextField), this, out _);
            View.Frame = Bounds;
            View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            AddSubview(View);
            ClearButtonBox.AddGestureRecognizer(new NSClickGestureRecognizer(ClearButtonClick));
            ClearButtonRightPadding.Constant = PADDING;
            EyeButtonBox.AddGestureRecognizer(new NSClickGestureRecognizer(EyeButtonClick));
            ErrorLabel.TextColor = NewColors.Error;
            ErrorLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 12);
            // Must precede SetupBorder, which adds the _placeholderLayer created here.
            // InitializeTextField comes last because it needs _defaultRect and the buttons.
            SetupDefaultSizes();
            SetupBorder();
            _isFrameAligned = false;
            InitializeTextField(TextFieldType.Text);
        }

        private void SetupDefaultSizes()
        {
            /* TextField left padding is 12,
             * but we use 14 to indent the placeholder, in order to avoid cell redrawing, which causes the appearance of empty space at the end of the string. */
            _defaultRect = new CGRect(new CGPoint(12, 0), new CGSize(Frame.Width - 28 - CARET_SIZE, TEXT_VIEW_HEIGHT));
            // Example: with a Frame 300 wide, the field rect is x 12, width 300 - 28 - 2 = 270,
            // height 24. The placeholder layer is vertically centered in BorderedView, and its
            // width is (box width - 28) * 2.
            _fontHeight = DefaultPlaceholderFont.AscentMetric + DefaultPlaceholderFont.DescentMetric;
            _placeholderLayer = new CATextLayer
            {
                ContentsScale = SCALE,
                FontSize = DefaultPlaceholderFont.Size,
                ForegroundColor = NewColors.Primary.CGColor,
                Frame = new CGRect(new CGPoint(PADDING, BorderedView.Bounds.Height / 2 - _fontHeight / 2),
                    new CGSize((BorderedView.Bounds.Width - 28) * SCALE, _fontHeight)),
                Wrapped = false,
                TextTruncationMode = CATextLayerTruncationMode.End
            };
        }

        /// <summary>
        /// The tracking area covers BorderedView's bounds at setup time and sends enter and exit
        /// events to this control while the app is active.
        /// </summary>
        private void SetupBorder()
        {
            _trackingArea = new NSTrackingArea(BorderedView.Bounds,
                NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            BorderedView.AddTrackingArea(_trackingArea);
            BorderedView.BorderType = NSBorderType.NoBorder;
            BorderedView.WantsLayer = true;
            BorderedView.Layer.BackgroundColor = NSColor.White.CGColor;
            BorderedView.Layer.BorderWidth = 1;
            BorderedView.Layer.BorderColor = NewColors.DefaultTextFieldBorder.CGColor;
            BorderedView.Layer.CornerRadius = 4;
            // Added last so the placeholder draws over the layer's white background.
            BorderedView.Layer.AddSublayer(_placeholderLayer);
        }

        /// <summary>
        /// Creates <see cref="TextField"/>.
        /// </summary>
        /// <param name="type">Type of <see cref="TextField"/>.</param>
        /// <param name="value">Value of inner <see cref="TextField"/>.</param>
        private void InitializeTextField(TextFieldType type, string value = "")
        {
            // Reads IsSecureTextField rather than type; the IsSecureTextField setter updates the
            // flag before calling this.
            EyeImageButton.Image = IsSecureTextField ? NewImages.OpenEye : NewImages.CloseEye;
            TextField = type switch
            {
                TextFieldType.Secure => new FocusableCenteredSecureTextField(),
                _ => new FocusableCenteredTextField()
            };
            TextField.StringValue = value;
            // Kept hidden while blank, which matches the centered-placeholder state.
            TextField.Hidden = string.IsNullOrWhiteSpace(value);
            TextField.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 16);
            TextField.Formatter = EnableOnlyDigit ? new NumericFormatter() : null;
            ClearButtonBox.Hidden = string.IsNullOrWhiteSpace(TextField.StringValue);

            (TextField as IFocusable).GotFocusCommand = new MvvmCross.Commands.MvxCommand(OnGotFocus);
            (TextField as IFocusable).LostFocusCommand = new MvvmCross.Commands.MvxCommand(OnLostFocus);
            (TextField as IKeyboardEvent).EnterButtonCommand = new MvvmCross.Commands.MvxCommand(() => EnterCommand?.Execute(null));
            (TextField as ITextChanged).TextChangedCommand = new MvvmCross.Commands.MvxCommand(TextChangedAction);

            // The field is added before its frame is set. AlignFrame then narrows it by the
            // clear-button width plus PADDING and sets _isFrameAligned to true.
            BorderedView.AddSubview(TextField);
            TextField.Frame = _defaultRect;
            AlignFrame();

            // Window is set only when the control already lives in a window, as when the eye
            // button rebuilds the field. In that case focus returns to the new field with the
            // caret and scroll at the end of the text.
            if (TextField.Window != null)
            {
                TextField.Window.MakeFirstResponder(TextField);
                var fieldEditor = TextField.CurrentEditor;
                fieldEditor.SelectedRange =
                    new NSRange(TextField.StringValue.Length, 0);
                fieldEditor.ScrollRangeToVisible(new NSRange(TextField.StringValue.Length, 0));
            }
        }

        /// <summary>
        /// Ignored while disabled. Clearing runs TextChangedAction, then focus goes to the inner
        /// field, whose got-focus path raises the placeholder again.
        /// </summary>
        private void ClearButtonClick(NSClickGestureRecognizer sender)
        {
            if (!Enabled) return;
            Text = string.Empty;
            BecomeFirstResponder();
        }

        /// <summary>
        /// Rebuilds the inner field in the other mode and keeps its text.
        /// </summary>
        private void EyeButtonClick(NSClickGestureRecognizer sender)
        {
            IsSecureTextField = !IsSecureTextField;
        }

        /// <summary>
        /// The guard makes repeated focus notifications harmless. The 2pt border uses the error
        /// color over the focus color.
        /// </summary>
        private void OnGotFocus()
        {
            if (_isFocused) return;
            _isFocused = true;
            MovePlaceholderToTop();
            BorderedView.Layer.BorderWidth = 2;
            BorderedView.Layer.BorderColor = IsErrorState
                ? NewColors.Error.CGColor
                : NewColors.FocusedTextFieldBorder.CGColor;
            FocusCommand?.Execute(null);
        }

        private void OnLostFocus()
        {
            if (!_isFocused) return;
            _isFocused = false;
            // The placeholder recenters only when the text is blank. AlignFrame toggles the width
            // back, so the next typed character narrows it again.
            if (string.IsNullOrWhiteSpace(TextField.StringValue))
            {
                MovePlaceholderToCenter();
                AlignFrame();
            }

            BorderedView.Layer.BorderWidth = 1;
            BorderedView.Layer.BorderColor = IsErrorState
                ? NewColors.Error.CGColor
                : NewColors.DefaultTextFieldBorder.CGColor;
            LostFocusCommand?.Execute(null);
        }

        private void TextChangedAction()
        {
            // Narrows the field to make room for the clear button once text appears, if it is not
            // already narrowed.
            if (TextField.StringValue.Length >= 1 && _isFrameAligned == false) AlignFrame();
            // The clear button shows only when enabled and non-empty. The eye button also needs
            // ShouldShowEyeButton.
            ClearButtonBox.Hidden = !Enabled || TextField.StringValue.Length < 1;
            EyeButtonBox.Hidden = !Enabled || (TextField.StringValue.Length < 1 || !ShouldShowEyeButton);
            // Button visibility above uses the length before trimming. The trim changes
            // StringValue directly.
            if (MaxLength > 0 && TextField.StringValue.Length > MaxLength)
                TextField.StringValue = TextField.StringValue.Substring(0, MaxLength);
            // Any edit clears the error, and HideError also empties ErrorMessage.
            IsErrorState = false;
            OnPropertyChanged(nameof(Text));
        }

        /// <summary>
        /// Toggles the width by the clear-button width plus PADDING. For example, with a 16-wide
        /// button a 270 field becomes 240, and the next call restores 270.
        /// </summary>
        private void AlignFrame()
        {
            TextField.Frame = _isFrameAligned
                ? new CGRect(TextField.Frame.Location,
                    CGSize.Add(TextField.Frame.Size, new CGSize(ClearImageButton.Frame.Width + PADDING, 0)))
                : new CGRect(TextField.Frame.Location,
                    CGSize.Subtract(TextField.Frame.Size, new CGSize(ClearImageButton.Frame.Width + PADDING, 0)));
            _isFrameAligned = !_isFrameAligned;
        }

        /// <summary>
        /// Propagates the state to the inner field and both image buttons, then restyles.
        /// </summary>
        void SetEnabled(bool value)
        {
            _enabled = value;
            TextField.Enabled = value;
            EyeImageButton.Enabled = value;
            ClearImageButton.Enabled = value;
            if (value) {
                // Setting PlaceholderColor re-renders the placeholder text in the new color.
                PlaceholderColor = IsErrorState ? NewColors.Error : NewColors.Primary;
                TextField.BackgroundColor = NSColor.White;
                BorderedView.Layer.BorderColor = IsErrorState ? NewColors.Error.CGColor : NewColors.DefaultTextFieldBorder.CGColor;
                BorderedView.Layer.BorderWidth = 1;
                BorderedView.Layer.BackgroundColor = NSColor.White.CGColor;
                
                // Refocuses only if still marked focused. Disabling while focused has already
                // cleared _isFocused through OnLostFocus.
                if (_isFocused)
                {
                    BecomeFirstResponder();
                }
            } else {
                if (_isFocused) {
                    // Runs before the disabled styling, so the border colors it sets are
                    // overwritten below.
                    OnLostFocus();
                }
                PlaceholderColor = NewColors.Disabled;
                TextField.BackgroundColor =  NewColors.DisabledTextFieldBackground;
                BorderedView.Layer.BorderColor = NewColors.DisabledTextFieldBorder.CGColor;
                BorderedView.Layer.BorderWidth = 1;
                BorderedView.Layer.BackgroundColor = NewColors.DisabledTextFieldBackground.CGColor;
            }
            OnPropertyChanged(nameof(Enabled));
        }

        /// <summary>
        /// Shows the label and recolors the placeholder and border; the border width is left
        /// unchanged.
        /// </summary>
        private void ShowError()
        {
            ErrorLabel.Hidden = false;
            PlaceholderColor = NewColors.Error;
            BorderedView.Layer.BorderColor = NewColors.Error.CGColor;
        }

        /// <summary>
        /// Clears the message and restores colors. The focused branch uses the focus style without
        /// checking Enabled.
        /// </summary>
        private void HideError()
        {
            ErrorLabel.Hidden = true;
            ErrorMessage = "";
            PlaceholderColor = Enabled ?  NewColors.Primary : NewColors.Disabled;
            if (_isFocused)
            {
                BorderedView.Layer.BorderColor = NewColors.FocusedTextFieldBorder.CGColor;
                BorderedView.Layer.BorderWidth = 2;
            }
            else
            {
                BorderedView.Layer.BorderColor = Enabled ? NewColors.DefaultTextFieldBorder.CGColor : NewColors.DisabledTextFieldBorder.CGColor;
                BorderedView.Layer.BorderWidth = 1;
            }
        }

        /// <summary>
        /// Hides the inner field so only the placeholder shows. For example, with a 56-tall box and
        /// a _fontHeight of 20, y = 56/2 - 10 = 18.
        /// </summary>
        private void MovePlaceholderToCenter()
        {
            TextField.Hidden = true;
            UpdateFontSize(16);
            _placeholderLayer.Frame = new CGRect(
                new CGPoint(_placeholderLayer.Frame.X, BorderedView.Frame.Height / 2 - _fontHeight / 2),
                new CGSize(_placeholderLayer.Frame.Width, _placeholderLayer.Frame.Height));
        }

        /// <summary>
        /// Shows the inner field and shrinks the placeholder to 12pt. With the same numbers, y = 56
        /// - 20 - 8 = 28.
        /// </summary>
        private void MovePlaceholderToTop()
        {
            TextField.Hidden = false;
            UpdateFontSize(12);
            _placeholderLayer.Frame = new CGRect(new CGPoint(_placeholderLayer.Frame.X,
                    BorderedView.Frame.Height - _fontHeight - 8),
                new CGSize(_placeholderLayer.Frame.Width, _placeholderLayer.Frame.Height));
        }

        private void UpdateFontSize(int size)
        {
            // The string is rebuilt because its font attribute sets the drawn size. FontSize is
            // also stored, because PlaceholderColor reads it back.
            _placeholderLayer.AttributedString = new AttributedStringHelper()
                .Add(_placeholderLayer.AttributedString.Value, PlaceholderColor,
                    new CTFont(DefaultPlaceholderFont.GetFontDescriptor(), size))
                .Build();
            _placeholderLayer.FontSize = size;
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            // The owner check filters out events from tracking areas owned by other objects. There
            // is no hover styling while disabled.
            if (theEvent.TrackingArea.Owner is not CustomTextField || !Enabled) return;
            // Focus and error colors take precedence over the hover color.
            if (!_isFocused && !IsErrorState)
                BorderedView.Layer.BorderColor = NewColors.HoveredTextFieldBorder.CGColor;
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            if (theEvent.TrackingArea.Owner is not CustomTextField || !Enabled) return;
            if (!_isFocused && !IsErrorState)
                BorderedView.Layer.BorderColor = NewColors.DefaultTextFieldBorder.CGColor;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            // The window location is converted into this view's coordinates, where View fills
            // Bounds, and tested against BorderedView's frame. Only single clicks inside the box
            // are handled.
            if (theEvent.ClickCount != 1 || BorderedView.Frame.Contains(ConvertPointFromView(theEvent.LocationInWindow, null)) == false || !Enabled) return;
            if (TextField != null) BecomeFirstResponder();
        }

        public override bool BecomeFirstResponder()
        {
            // Focus always lives in the inner field, whose override triggers OnGotFocus through
            // GotFocusCommand.
            return TextField.BecomeFirstResponder();
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the tracking area so BorderedView stops sending events to this object.
            if (disposing) BorderedView.RemoveTrackingArea(_trackingArea);
            base.Dispose(disposing);

                
        }
        /// <summary>
        /// Removes the view's constraints, detaches the view and disposes it; the view must not be
        /// touched afterwards.
        /// </summary>
        private static void RemoveViewFromSupperView(NSView view)
        {
            view.RemoveConstraints(view.Constraints.ToArray());
            view.RemoveFromSuperview();
            view.Dispose();
        }

        /// <summary>
        /// Each outlet is disposed and its property nulled, so a repeated call skips it.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BorderedView != null)
            {
                BorderedView.Dispose();
                BorderedView = null;
            }

            if (ClearImageButton != null)
            {
                ClearImageButton.Dispose();
                ClearImageButton = null;
            }

            if (ErrorLabel != null)
            {
                ErrorLabel.Dispose();
                ErrorLabel = null;
            }

            if (EyeImageButton != null)
            {
                EyeImageButton.Dispose();
                EyeImageButton = null;
            }

            if (View != null)
            {
                View.Dispose();
                View = null;
            }

            if (ClearButtonBox != null)
            {
                ClearButtonBox.Dispose();
                ClearButtonBox = null;
            }

            if (EyeButtonBox != null)
            {
                EyeButtonBox.Dispose();
                EyeButtonBox = null;
            }

            if (ClearButtonRightPadding != null)
            {
                ClearButtonRightPadding.Dispose();
                ClearButtonRightPadding = null;
            }
        }
        
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // When the values are equal under the default comparer, nothing is stored or raised.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
