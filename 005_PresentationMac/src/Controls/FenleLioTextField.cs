/*
 * Wraps a nib-loaded editing view (border layers, short placeholder, validation label, clear and
 * show-password buttons, combo arrow) in one bindable NSControl whose inner editor is rebuilt
 * whenever Type is set: a plain field, a secure field, an NSComboBox, a read-only field that opens
 * a popover list, or a Simple variant with tighter constraints. Most public setters store the
 * value, call a matching Set* method that pushes it to the views, then raise PropertyChanged so
 * MVVM bindings see it. The shared _focused flag drives border color and width, text color,
 * clear-button visibility and the short-placeholder color, and SetFocused also runs the OnFocus
 * and OnUnfocus commands. InitializeView must fill the outlets before Initialize builds the inner
 * editor, because every guarded Set* method silently skips its work while outlets are still null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using CoreGraphics;
using MvvmCross.Commands;
using Presentation.Mac.Annotations;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Controls
{
    /// <summary>
    /// Registered under this name so nibs and Interface Builder can create it;
    /// INotifyPropertyChanged lets bindings observe the setters below, though the style setters
    /// such as BackgroundColor and Font raise no event.
    /// </summary>
    [Register("FenleLioTextField")]
    [DesignTimeVisible(true)]
    public class FenleLioTextField : NSControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Clear button trailing constraint text field has visible eye button
        /// </summary>
        private const int CLEAR_BUTTON_TRAILING_WHEN_EYE_IS_VISIBLE = 52;

        /// <summary>
        /// Clear button trailing constraint text field has not visible eye button
        /// </summary>
        private const int CLEAR_BUTTON_TRAILING_WHEN_EYE_IS_HIDDEN = 20;

        /// <summary>
        /// Clear button trailing constraint text field has not visible eye button and text field type is simple
        /// </summary>
        private const int CLEAR_BUTTON_TRAILING_WHEN_EYE_IS_HIDDEN_AND_TYPE_IS_SIMPLE = 10;

        /// <summary>
        /// Inner text field trailing constraint when eye is hidden
        /// </summary>
        private const int INNER_TEXT_FIELD_TRAILING_WHEN_EYE_IS_HIDDEN = 40;

        /// <summary>
        /// Inner text field trailing constraing when eye is visible
        /// </summary>
        private const int INNER_TEXT_FIELD_TRAILING_WHEN_EYE_IS_VISIBLE = 76;

        private string _additionalText;
        private AppKit.NSColor _backgroundColor;
        private AppKit.NSColor _borderColor;
        private int _borderRadius;
        private int _borderWidth;
        private NSTextFieldCell _cell;
        private ComboBoxPopupView _comboBoxPopupView;
        private INSComboBoxDataSource _dataSource;
        private int _editWidth;
        private bool _enabled;
        /// <summary>
        /// Shared focus state read by SetBorderColor, SetBorderWidth, UpdateShortPlaceholderColor
        /// and UpdateClearButtonState; only SetFocused changes it.
        /// </summary>
        private bool _focused;
        private AppKit.NSColor _focusedBackgroundColor;
        private AppKit.NSColor _focusedBorderColor;
        private int _focusedBorderWidth;
        private AppKit.NSImage _icon;
        private bool _isMouseEntered;
        /// <summary>
        /// Set only while the OnFocus or OnUnfocus command executes, so a CanExecuteChanged raised
        /// from inside Execute does not toggle Enabled.
        /// </summary>
        private bool _isOnFocusCommandRun;
        private bool _isOnUnfocusCommandRun;
        /// <summary>
        /// True from a successful popover show until the popover's close handler runs; MouseDown
        /// refuses to open a second popover while it is set.
        /// </summary>
        private bool _isPopupShowed;
        private bool _isValid;
        /// <summary>
        /// Zero or less means no limit, since TextFieldChanged truncates only when MaxLenght is
        /// above zero.
        /// </summary>
        private int _maxLenght;
        private IMvxCommand _onEnterCommand;
        private IMvxCommand _onFocus;
        private bool _onlyNumbers;
        private bool _canTrimText;
        private IMvxCommand _onUnfocus;
        private string _placeholder;
        /// <summary>
        /// Initialize sets this to -1, meaning no item is selected.
        /// </summary>
        private int _selectedIndex;
        private string _shortPlaceholder;
        private string _text;
        private FenleLioTextFieldType _type;
        private string _validationMessage;
        /// <summary>
        /// Hover tracking for the control; SetTextFieldType and SetEnabled remove and dispose it
        /// before creating a replacement.
        /// </summary>
        private NSTrackingArea _trackingArea;
        private bool _shouldShowEyeButton;
        private NSLineBreakMode _lineBreakMode;
        private AppKit.NSColor _textColor;
        private AppKit.NSColor _inactiveTextColor;
        private NSFont _font;
        private NSIntEnumerable _selectedIndexes;

        /// <summary>
        /// Runs only Initialize, not InitializeView, so without loaded outlets the guarded Set*
        /// steps inside Initialize return early and no inner editor is built.
        /// </summary>
        public FenleLioTextField(IntPtr handle) : base(handle) => Initialize();

        /// <summary>
        /// InitializeView goes first because it loads the nib that fills the outlets; Initialize
        /// then replaces the nib's inner field with one matching Type.
        /// </summary>
        [Export("initWithCoder:")]
        public FenleLioTextField(NSCoder coder) : base(coder)
        {
            InitializeView();
            Initialize();
        }

        public NSView FocusedView => FocusedBorderView;

        public NSView InnerView => BorderView;

        /// <summary>
        /// Starts as the nib's InnerTextField and is replaced on every Type set, so handlers and
        /// styling applied to one instance do not carry over to the next.
        /// </summary>
        public NSTextField TextField { get; private set; }

        [Outlet]
        private NSView BorderView { get; set; }

        [Outlet]
        private NSButton ClearButton { get; set; }

        [Outlet]
        private NSLayoutConstraint ClearButtonTopConstraint { get; set; }

        [Outlet]
        private NSLayoutConstraint ClearButtonTrailingConstraint { get; set; }

        [Outlet]
        private NSImageView ComboBoxArrowImage { get; set; }

        [Outlet]
        private NSLayoutConstraint EditBoxHeightConstraint { get; set; }

        [Outlet]
        private NSLayoutConstraint EditTrailingConstraint { get; set; }

        [Outlet]
        private NSView FocusedBorderView { get; set; }

        [Outlet]
        private NSImageView IconImage { get; set; }

        [Outlet]
        private FocusableTextField InnerTextField { get; set; }

        [Outlet]
        private NSLayoutConstraint InnerTextFieldLeadingConstraint { get; set; }

        [Outlet]
        private NSLayoutConstraint InnerTextFieldTrailingConstraint { get; set; }

        [Outlet]
        private NSLayoutConstraint InnerTextFielsTopConstraint { get; set; }

        [Outlet]
        private NSTextField ShortPlaceholderLabel { get; set; }

        [Outlet]
        private NSButton ShowPasswordButton { get; set; }

        [Outlet]
        private NSTextField ValidationMessageLabel { get; set; }

        /// <summary>
        /// Root view of the nib, loaded with this control as owner and added as a subview that
        /// resizes with the control's bounds.
        /// </summary>
        [Outlet]
        private FenleLioTextField View { get; set; }

        /// <summary>
        /// Only stored and announced here; nothing in this class executes it.
        /// </summary>
        public IMvxCommand OnEnterCommand
        {
            get => _onEnterCommand;
            set
            {
                _onEnterCommand = value;
                OnPropertyChanged(nameof(OnEnterCommand));
            }
        }

        /// <summary>
        /// Content view controller shown in the popover opened by MouseDown; setting it clears Text
        /// when SelectedIndex is -1, otherwise pushes the index into the new view.
        /// </summary>
        [Export("ComboBoxPopupView")]
        [Browsable(true)]
        public ComboBoxPopupView ComboBoxPopupView
        {
            get => _comboBoxPopupView;
            set
            {
                _comboBoxPopupView = value;
                SetComboBoxPopupView();
                OnPropertyChanged(nameof(ComboBoxPopupView));
            }
        }

        /// <summary>
        /// With CanTrimText on, " ab " is stored as "ab"; SetText pushes it to the field,
        /// TextFieldChanged assigns Text again with the same value, SetText sees no difference and
        /// stops, so PropertyChanged fires twice for one outside assignment.
        /// </summary>
        [Export("Text")]
        [Browsable(true)]
        public string Text
        {
            get => _text;
            set
            {
                _text = CanTrimText ? value?.Trim() : value;
                SetText();
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Rendered only when both Text and AdditionalText are non-blank; otherwise the field keeps
        /// whatever it already shows.
        /// </summary>
        [Export("AdditionalText")]
        [Browsable(true)]
        public string AdditionalText
        {
            get => _additionalText;
            set
            {
                _additionalText = value;
                SetAdditionalText();
                OnPropertyChanged(nameof(AdditionalText));
            }
        }

        [Export("Placeholder")]
        [Browsable(true)]
        public string Placeholder
        {
            get => _placeholder;
            set
            {
                _placeholder = value;
                SetPlaceholder();
                OnPropertyChanged(nameof(Placeholder));
            }
        }

        [Export("Icon")]
        [Browsable(true)]
        public NSImage Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                SetIcon();
                OnPropertyChanged(nameof(Icon));
            }
        }

        [Export("ShortPlaceholder")]
        [Browsable(true)]
        public string ShortPlaceholder
        {
            get => _shortPlaceholder;
            set
            {
                _shortPlaceholder = value;
                SetShortPlaceholder();
                OnPropertyChanged(nameof(ShortPlaceholder));
            }
        }

        [Export("LineBreakMode")]
        [Browsable(true)]
        public NSLineBreakMode LineBreakMode
        {
            get => _lineBreakMode;
            set
            {
                _lineBreakMode = value;
                SetLineBreakMode();
                OnPropertyChanged(nameof(LineBreakMode));
            }
        }

        private void SetLineBreakMode()
        {
            if (TextField != null)
                TextField.LineBreakMode = LineBreakMode;
        }

        /// <summary>
        /// Raises no PropertyChanged; the new color reaches BorderView's layer background through
        /// UpdateShortPlaceholderColor while the control is unfocused and valid.
        /// </summary>
        public NSColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                UpdateShortPlaceholderColor();
            }
        }

        public NSColor FocusedBorderColor
        {
            get => _focusedBorderColor;
            set
            {
                _focusedBorderColor = value;
                UpdateShortPlaceholderColor();
            }
        }

        public NSColor FocusedBackgroundColor
        {
            get => _focusedBackgroundColor;
            set
            {
                _focusedBackgroundColor = value;
                SetFocused(_focused);
                SetValidation();
            }
        }

        /// <summary>
        /// Painted on the focus border layer only while unfocused; while focused SetBorderColor
        /// uses LightBlue instead.
        /// </summary>
        public NSColor BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                SetBorderColor();
            }
        }

        public NSColor TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                SetFocused(_focused);
            }
        }

        public NSColor InactiveTextColor
        {
            get => _inactiveTextColor;
            set
            {
                _inactiveTextColor = value;
                SetFocused(_focused);
            }
        }

        public NSFont Font
        {
            get => _font;
            set
            {
                _font = value;
                SetFont();
            }
        }

        private void SetFont()
        {
            if (TextField != null)
                TextField.Font = Font;
        }

        /// <summary>
        /// The focus border gets two points more radius than the inner border, so a radius of 6
        /// gives 6 and 8.
        /// </summary>
        public int BorderRadius
        {
            get => _borderRadius;
            set
            {
                _borderRadius = value;
                SetBorderRadius();
            }
        }

        /// <summary>
        /// Equal values return early; the validation label is hidden while valid, and, unlike the
        /// guarded Set* methods, this setter dereferences the label directly, so the nib must
        /// already be loaded.
        /// </summary>
        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid == value)
                    return;

                _isValid = value;
                ValidationMessageLabel.Hidden = _isValid;
                SetValidation();
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// Null is stored as an empty string; this plain value is later replaced by the attributed
        /// version that SetValidation builds.
        /// </summary>
        public string ValidationMessage
        {
            get => _validationMessage;
            set
            {
                _validationMessage = value ?? string.Empty;
                ValidationMessageLabel.StringValue = _validationMessage;
                OnPropertyChanged(nameof(ValidationMessage));
            }
        }

        /// <summary>
        /// Only stored here; the eye button's visibility and the trailing constraints pick it up on
        /// the next TextFieldChanged.
        /// </summary>
        public bool ShouldShowEyeButton
        {
            get => _shouldShowEyeButton;
            set
            {
                _shouldShowEyeButton = value;
                OnPropertyChanged(nameof(ShouldShowEyeButton));
            }
        }

        /// <summary>
        /// There is no equality check, so assigning the current type still tears down and rebuilds
        /// the inner editor; OnShowPassword relies on this to swap secure and plain fields.
        /// </summary>
        [Export("FenleLioTextFieldType")]
        [Browsable(true)]
        public FenleLioTextFieldType Type
        {
            get => _type;
            set
            {
                _type = value;
                SetTextFieldType();
                OnPropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// -1 means no selection; equal values return early, so SetSelectedIndex runs only on a
        /// real change.
        /// </summary>
        [Export("SelectedIndex")]
        [Browsable(true)]
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value)
                    return;

                _selectedIndex = value;
                SetSelectedIndex();
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }

        /// <summary>
        /// Equal values return early; for ComboBox2 the new set is pushed into the popup view by
        /// SetSelectedIndexes.
        /// </summary>
        [Export("SelectedIndexes")]
        [Browsable(true)]
        public NSIntEnumerable SelectedIndexes
        {
            get => _selectedIndexes;
            set
            {
                if (_selectedIndexes == value)
                    return;

                _selectedIndexes = value;
                SetSelectedIndexes();
                OnPropertyChanged(nameof(SelectedIndexes));
            }
        }

        /// <summary>
        /// Both sides are sorted and joined before comparing, so {2,0} and {0,2} both become "0,2"
        /// and count as equal; only a real difference writes the popup's selection, copies its
        /// selected item into Text and paints the text in the inactive color.
        /// </summary>
        private void SetSelectedIndexes()
        {
            if (Type == FenleLioTextFieldType.ComboBox2)
            {
                var itemsString = string.Join(",", this.ComboBoxPopupView?.SelectedItemIndexes.OrderBy(e => e));
                var selectedIndexesString = string.Join(",", SelectedIndexes?.OrderBy(e => e));
                if (itemsString != selectedIndexesString)
                {
                    this.ComboBoxPopupView.SelectedItemIndexes = SelectedIndexes.ToList();
                    Text = this.ComboBoxPopupView.SelectedItem;
                    if (TextField != null)
                        TextField.TextColor = InactiveTextColor;
                }
            }
        }

        /// <summary>
        /// Enforced only in TextFieldChanged by cutting the field's string; setting a smaller value
        /// does not shorten existing text until the next change.
        /// </summary>
        public int MaxLenght
        {
            get => _maxLenght;
            set
            {
                _maxLenght = value;
                OnPropertyChanged(nameof(MaxLenght));
            }
        }

        /// <summary>
        /// Applied to the focus border layer only while focused; BorderWidth covers the unfocused
        /// state.
        /// </summary>
        public int FocusedBorderWidth
        {
            get => _focusedBorderWidth;
            set
            {
                _focusedBorderWidth = value;
                SetBorderWidth();
                OnPropertyChanged(nameof(FocusedBorderWidth));
            }
        }

        public int BorderWidth
        {
            get => _borderWidth;
            set
            {
                _borderWidth = value;
                SetBorderWidth();
                OnPropertyChanged(nameof(BorderWidth));
            }
        }

        /// <summary>
        /// Equal values return early, so SetEnabled rebuilds the tracking area only on a real
        /// change.
        /// </summary>
        [Export("Enabled")]
        [Browsable(true)]
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;

                _enabled = value;
                SetEnabled();
                OnPropertyChanged(nameof(Enabled));
            }
        }

        /// <summary>
        /// Each set reruns InitializeComboBox, which applies the cell only when the current inner
        /// editor is an NSComboBox.
        /// </summary>
        [Export("Cell")]
        [Browsable(true)]
        public NSTextFieldCell Cell
        {
            get => _cell;
            set
            {
                _cell = value;
                InitializeComboBox();
                OnPropertyChanged(nameof(Cell));
            }
        }

        /// <summary>
        /// Like Cell, applied only when the current inner editor is an NSComboBox; the combo box is
        /// switched to data-source mode in InitializeComboBox.
        /// </summary>
        public INSComboBoxDataSource DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                InitializeComboBox();
                OnPropertyChanged(nameof(DataSource));
            }
        }

        /// <summary>
        /// The old command is unsubscribed before the new one is stored, and Enabled is synced with
        /// the new command's CanExecute right away, so the control's enabled state follows
        /// whichever command was assigned or raised last.
        /// </summary>
        public IMvxCommand OnFocus
        {
            get => _onFocus;
            set
            {
                if (_onFocus != null)
                    _onFocus.CanExecuteChanged -= OnFocusCanExecuteChanged;

                _onFocus = value;

                if (_onFocus != null)
                {
                    _onFocus.CanExecuteChanged += OnFocusCanExecuteChanged;
                    OnFocusCanExecuteChanged(this, EventArgs.Empty);
                }

                OnPropertyChanged(nameof(OnFocus));
            }
        }

        /// <summary>
        /// Mirrors OnFocus: the previous command's handler is removed first, then Enabled is synced
        /// with the new command's CanExecute.
        /// </summary>
        public IMvxCommand OnUnfocus
        {
            get => _onUnfocus;
            set
            {
                if (_onUnfocus != null)
                    _onUnfocus.CanExecuteChanged -= OnUnfocusCanExecuteChanged;

                _onUnfocus = value;

                if (_onUnfocus != null)
                {
                    _onUnfocus.CanExecuteChanged += OnUnfocusCanExecuteChanged;
                    OnUnfocusCanExecuteChanged(this, EventArgs.Empty);
                }

                OnPropertyChanged(nameof(OnUnfocus));
            }
        }

        /// <summary>
        /// Stored, then converted in OnEditWidth into a trailing constraint measured from the nib
        /// view's width.
        /// </summary>
        [Export("EditWidth")]
        [Browsable(true)]
        public int EditWidth
        {
            get => _editWidth;
            set
            {
                _editWidth = value;
                OnEditWidth();
                OnPropertyChanged(nameof(EditWidth));
            }
        }

        /// <summary>
        /// Installs or removes a NumericFormatter on the current inner editor; SetTextFieldType
        /// does not reapply it to a newly built editor.
        /// </summary>
        [Export("OnlyNumbers")]
        [Browsable(true)]
        public bool OnlyNumbers
        {
            get => _onlyNumbers;
            set
            {
                _onlyNumbers = value;
                SetOnlyNumbers();
                OnPropertyChanged(nameof(OnlyNumbers));
            }
        }
        /// <summary>
        /// Setting it, to either value, trims the current Text once through SetCanTrimText; later
        /// assignments are trimmed only while it is true.
        /// </summary>
        public bool CanTrimText
        {
            get => _canTrimText;
            set
            {
                _canTrimText = value;
                SetCanTrimText();
                OnPropertyChanged(nameof(CanTrimText));
            }
        }

        public  event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A popup view assigned with no selection clears Text; otherwise SetSelectedIndex copies
        /// the current index into it.
        /// </summary>
        private void SetComboBoxPopupView()
        {
            if (SelectedIndex == -1)
            {
                Text = string.Empty;
                return;
            }

            SetSelectedIndex();
        }

        /// <summary>
        /// For Text "Alpha" and AdditionalText "2" the field shows "Alpha" in the inactive regular
        /// font followed by " (2)" in the dark semibold font, both at 16 points.
        /// </summary>
        private void SetAdditionalText()
        {
            if (string.IsNullOrWhiteSpace(Text) || string.IsNullOrWhiteSpace(AdditionalText))
                return;

            TextField.AttributedStringValue = new AttributedStringHelper()
                .Add(Text, DesignHelper.Colors.Inactive, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 16))
                .Add(" (" + AdditionalText + ")", DesignHelper.Colors.DarkText,
                    DesignHelper.Font.CTIBMPlexSans(FontType.SemiBold, 16))
                .Build();
        }

        /// <summary>
        /// Turns on layer backing first because the border color lives on the layer.
        /// </summary>
        private void SetBorderColor()
        {
            if (FocusedBorderView == null)
                return;

            FocusedBorderView.WantsLayer = true;
            FocusedBorderView.Layer.BorderColor = _focused
                ? DesignHelper.Colors.LightBlue.CGColor
                : BorderColor.CGColor;
        }

        /// <summary>
        /// Chooses FocusedBorderWidth or BorderWidth from the current focus state, matching what
        /// SetFocused paints.
        /// </summary>
        private void SetBorderWidth()
        {
            if (FocusedBorderView == null)
                return;

            FocusedBorderView.WantsLayer = true;
            FocusedBorderView.Layer.BorderWidth = _focused ? FocusedBorderWidth : BorderWidth;
        }

        /// <summary>
        /// Detaches the focus handler and both CanExecuteChanged handlers so the inner field and
        /// the commands stop calling into a disposed control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (TextField is IFocusable focusable)
                    focusable.GotFocus -= InnerTextFieldOnGotFocus;

                if (_onFocus != null)
                    _onFocus.CanExecuteChanged -= OnFocusCanExecuteChanged;

                if (_onUnfocus != null)
                    _onUnfocus.CanExecuteChanged -= OnUnfocusCanExecuteChanged;
            }


            base.Dispose(disposing);
        }

        private void SetText()
        {
            // Must run on the main thread, since it writes to an AppKit view.
            NSApplication.EnsureUIThread();
            var textField = TextField;
            if (textField != null)
            {
                // Writing only when the strings differ is what ends the loop with
                // TextFieldChanged, which assigns Text back.
                if (Text != textField.StringValue)
                {
                    // A null Text is shown as an empty string, and the change pipeline runs so the
                    // placeholder label, clear and eye buttons and constraints follow the new
                    // text.
                    textField.StringValue = Text ?? string.Empty;
                    TextFieldChanged(textField, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Loads the nib and applies the default styling so Interface Builder can render the
        /// control at design time.
        /// </summary>
        public override void PrepareForInterfaceBuilder()
        {
            base.PrepareForInterfaceBuilder();
            InitializeView();
            View.PrepareForInterfaceBuilder();
        }

        /// <summary>
        /// The style setters at the top run before the nib is loaded, so they only store values
        /// while their guarded Set* methods skip the still-null outlets; the border settings at the
        /// end run again after loading so they reach the layers.
        /// </summary>
        private void InitializeView()
        {
            BackgroundColor = DesignHelper.Colors.Grey;
            FocusedBackgroundColor = DesignHelper.Colors.White;
            BorderColor = DesignHelper.Colors.Grey;
            FocusedBorderColor = DesignHelper.Colors.Grey;
            BorderRadius = 8;
            FocusedBorderWidth = 2;
            BorderWidth = 2;
            TextColor = DesignHelper.Colors.DarkText;
            InactiveTextColor = DesignHelper.Colors.Inactive;
            Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 16);
            LineBreakMode = NSLineBreakMode.TruncatingHead;

            // The nib is loaded with this control as owner, which is what fills every outlet
            // property used below.
            var loaded = NSBundle.MainBundle.LoadNibNamed("FenleLioTextField", this, out NSArray _);
            View.Frame = Bounds;
            View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            IconImage.Hidden = true;
            this.AddSubview(View);

            ClearButton.Hidden = true;
            ShowPasswordButton.Hidden = true;
            View.WantsLayer = true;
            BorderView.WantsLayer = true;
            BorderView.Layer.BorderWidth = 1;
            FocusedBorderView.WantsLayer = true;
            // Set from BorderWidth, still 2 at this point; the BorderWidth = 1 assignment below
            // goes through SetBorderWidth and lowers it to 1 while unfocused.
            FocusedBorderView.Layer.BorderWidth = BorderWidth;
            FocusedBorderView.Layer.BorderColor = BorderColor.CGColor;
            // The nib's field becomes the initial inner editor, but Initialize's SetTextFieldType
            // removes and disposes it and builds a new one.
            TextField = InnerTextField;
            ShortPlaceholderLabel.Font = ValidationMessageLabel.Font =
                DesignHelper.Font.IBMPlexSans(FontType.Regular, 12);
            // These final values override the defaults set at the top: radius 8 becomes 6 and
            // width 2 becomes 1.
            BorderColor = AppKit.NSColor.FromRgb(.66f, .68f, .70f);
            FocusedBorderColor = AppKit.NSColor.Clear;
            BorderRadius = 6;
            BorderWidth = 1;
        }

        /// <summary>
        /// Both views need layer backing because the corner radius is a layer property; the +2
        /// keeps the focus border's curve outside the inner one.
        /// </summary>
        private void SetBorderRadius()
        {
            if (BorderView == null || FocusedBorderView == null)
                return;

            BorderView.WantsLayer = true;
            BorderView.Layer.CornerRadius = BorderRadius;
            FocusedBorderView.WantsLayer = true;
            FocusedBorderView.Layer.CornerRadius = BorderRadius + 2;
        }

        internal void InnerTextFieldOnLostFocus(object sender, EventArgs e)
        {
            SetFocused(false);
        }

        /// <summary>
        /// Subscribed in InitializeTextField to the inner editor's GotFocus event.
        /// </summary>
        internal void InnerTextFieldOnGotFocus(object sender, EventArgs e) => SetFocused(true);

        /// <summary>
        /// Returns early when the state is unchanged, so focus commands run once per transition;
        /// commands run even before the outlets exist, while the painting below needs the inner
        /// editor and both border layers.
        /// </summary>
        internal void SetFocused(bool focused)
        {
            if (_focused == focused)
                return;

            _focused = focused;

            if (!_focused && _onUnfocus != null && _onUnfocus.CanExecute())
            {
                // The flag is raised around Execute so OnUnfocusCanExecuteChanged ignores
                // CanExecuteChanged raised by the command itself.
                _isOnUnfocusCommandRun = true;
                _onUnfocus.Execute();
                _isOnUnfocusCommandRun = false;
            }

            if (_focused && _onFocus != null && _onFocus.CanExecute())
            {
                _isOnFocusCommandRun = true;
                _onFocus.Execute();
                _isOnFocusCommandRun = false;
            }

            if (TextField == null || FocusedBorderView?.Layer == null || BorderView?.Layer == null)
                return;

            // Focused uses LightBlue on the focus border, unfocused falls back to BorderColor; the
            // width and text color switch the same way.
            FocusedBorderView.Layer.BorderColor =
                focused ? DesignHelper.Colors.LightBlue.CGColor : BorderColor.CGColor;
            FocusedBorderView.Layer.BorderWidth = focused ? FocusedBorderWidth : BorderWidth;
            TextField.TextColor = focused ? TextColor : InactiveTextColor;
            UpdateClearButtonState();
            UpdateShortPlaceholderColor();
        }

        /// <summary>
        /// Color priority is invalid first, then focused, then default: an invalid field shows the
        /// error color even while focused.
        /// </summary>
        private void UpdateShortPlaceholderColor()
        {
            if (ShortPlaceholderLabel == null || BorderView == null)
                return;

            ShortPlaceholderLabel.TextColor = !IsValid
                ? DesignHelper.Colors.Error
                : _focused 
                    ? DesignHelper.Colors.Primary
                    : DesignHelper.Colors.DarkText;
            // The focused background is used while focused or invalid, so an invalid field keeps
            // the highlighted background after losing focus.
            BorderView.Layer.BackgroundColor = (_focused || !IsValid) ? FocusedBackgroundColor.CGColor : BackgroundColor.CGColor;
        }

        /// <summary>
        /// Common pipeline run after any text change, from the field itself, SetText, OnClear and
        /// OnShowPassword; it assumes the inner editor and the nib labels exist.
        /// </summary>
        internal void TextFieldChanged(object sender, EventArgs e)
        {
            // With MaxLenght 5, "abcdefg" is cut to "abcde" before it is copied into Text.
            if (MaxLenght > 0 && TextField.StringValue.Length > MaxLenght)
                TextField.StringValue = TextField.StringValue.Substring(0, MaxLenght);

            Text = TextField.StringValue;
            ShortPlaceholderLabel.Hidden = string.IsNullOrWhiteSpace(Text);
            UpdateClearButtonState();
            UpdateEyeButtonConstraints();
            // The eye button appears only when it is enabled by ShouldShowEyeButton and the text
            // is not blank.
            ShowPasswordButton.Hidden = !ShouldShowEyeButton || string.IsNullOrWhiteSpace(Text);

            if (Type == FenleLioTextFieldType.Simple || Type == FenleLioTextFieldType.ComboBox2)
                return;

            // Moves the text down from 12 to 18 points when there is content; Simple and ComboBox2
            // keep the top offset their initializers set.
            InnerTextFielsTopConstraint.Constant = string.IsNullOrWhiteSpace(Text) ? 12 : 18;
        }

        private void SetShortPlaceholder()
        {
            if (ShortPlaceholderLabel == null)
                return;

            if (ShortPlaceholderLabel == null)
                return;

            // Null is shown as an empty string.
            ShortPlaceholderLabel.StringValue = ShortPlaceholder ?? string.Empty;
        }

        /// <summary>
        /// The attributed placeholder uses the field's font at call time, which is why OnEditWidth
        /// and InitializeTextField run it again.
        /// </summary>
        private void SetPlaceholder()
        {
            if (TextField == null)
                return;

            // A blank placeholder clears the plain placeholder string.
            if (string.IsNullOrWhiteSpace(Placeholder))
                TextField.PlaceholderString = string.Empty;
            else
                TextField.PlaceholderAttributedString = new NSAttributedString(
                    Placeholder,
                    TextField.Font,
                    DesignHelper.Colors.Inactive);
        }

        /// <summary>
        /// Valid state clears the inner border and uses dark message text; invalid state paints
        /// both in the error color.
        /// </summary>
        private void SetValidation()
        {
            if (BorderView?.Layer == null || ValidationMessageLabel == null || ShortPlaceholderLabel == null)
                return;

            var borderColor = IsValid ? AppKit.NSColor.Clear : DesignHelper.Colors.Error;
            var messageColor = IsValid ? DesignHelper.Colors.DarkText : DesignHelper.Colors.Error;
            BorderView.Layer.BorderColor = borderColor.CGColor;
            ValidationMessageLabel.TextColor = messageColor;
            // The message is rebuilt as 12-point text with a line height factor of .5, replacing
            // the plain value the ValidationMessage setter wrote.
            ValidationMessageLabel.AttributedStringValue = new AttributedStringHelper()
                .Add(ValidationMessage ?? string.Empty, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 12))
                .SetLineHeight(.5f).Build();
            
            UpdateShortPlaceholderColor();
        }

        /// <summary>
        /// ComboBox2 pushes the index into the popup view and copies its item into Text; an
        /// NSComboBox editor selects the item, or deselects its current one for -1.
        /// </summary>
        private void SetSelectedIndex()
        {
            if (Type == FenleLioTextFieldType.ComboBox2)
            {
                if (ComboBoxPopupView != null && ComboBoxPopupView.SelectedItemIndex != SelectedIndex)
                {
                    ComboBoxPopupView.SelectedItemIndex = SelectedIndex;
                    Text = ComboBoxPopupView.SelectedItem;
                    SetAdditionalText();
                    if (TextField != null)
                        TextField.TextColor = InactiveTextColor;
                }
            }

            if (TextField is NSComboBox comboBox)
            {
                NSApplication.EnsureUIThread();
                // The short placeholder is hidden while nothing is selected.
                ShortPlaceholderLabel.Hidden = SelectedIndex == -1;
                if (SelectedIndex > -1)
                    comboBox.SelectItem(SelectedIndex);
                else
                    comboBox.DeselectItem(comboBox.SelectedIndex);
            }
        }

        /// <summary>
        /// Needs the nib outlets; without BorderView or InnerTextField it returns before touching
        /// the current editor.
        /// </summary>
        private void SetTextFieldType()
        {
            if (BorderView == null || InnerTextField == null)
                return;

            // The old hover area is removed so only ComboBox2 or SetEnabled add a fresh one.
            if (_trackingArea != null)
            {
                this.RemoveTrackingArea(_trackingArea);
                _trackingArea.Dispose();
                _trackingArea = null;
            }

            // The old editor is fully detached: focus handler removed, its constraints dropped,
            // removed from the view tree and disposed; the cast requires it to implement
            // IFocusable.
            if (TextField != null)
            {
                ((IFocusable)TextField).GotFocus -= InnerTextFieldOnGotFocus;
                TextField.RemoveConstraints(TextField.Constraints.ToArray());
                TextField.RemoveFromSuperview();
                TextField.Dispose();
                TextField = null;
            }

            // Hidden for every type, then shown again only for ComboBox2.
            ComboBoxArrowImage.Hidden = true;
            
            // A Type value not listed here leaves TextField null, and the guarded Set* methods
            // then skip their work.
            switch (Type)
            {
                case FenleLioTextFieldType.Text:
                    TextField = new FocusableTextField();
                    InitializeTextField();
                    break;
                case FenleLioTextFieldType.Password:
                    TextField = new FocusableSecureTextField();
                    InitializeTextField();
                    break;
                case FenleLioTextFieldType.ComboBox:
                    TextField = new FocusableComboBox();
                    InitializeComboBox();
                    break;
                case FenleLioTextFieldType.ComboBox2:
                    TextField = new FocusableTextField();
                    ComboBoxArrowImage.Hidden = false;
                    InitializeComboBox2();
                    break;
                case FenleLioTextFieldType.Simple:
                    TextField = new FocusableTextField();
                    InitializeSimpleTextField();
                    break;
            }
        }
        
        /// <summary>
        /// Simple: clear button top 7, clear trailing 52 with the eye or 10 without, field trailing
        /// 30; other non-combo types: top 14, clear trailing 52 or 20, field trailing 76 or 40;
        /// combo types keep their own constraints.
        /// </summary>
        private void UpdateEyeButtonConstraints()
        {
            switch (Type)
            {
                case FenleLioTextFieldType.Simple:
                    ClearButtonTopConstraint.Constant = 7;
                    ClearButtonTrailingConstraint.Constant = ShouldShowEyeButton ? CLEAR_BUTTON_TRAILING_WHEN_EYE_IS_VISIBLE : CLEAR_BUTTON_TRAILING_WHEN_EYE_IS_HIDDEN_AND_TYPE_IS_SIMPLE;
                    InnerTextFieldTrailingConstraint.Constant = 30;
                    break;
                case FenleLioTextFieldType.ComboBox:
                case FenleLioTextFieldType.ComboBox2:
                    break;
                default:
                    ClearButtonTopConstraint.Constant = 14;
                    ClearButtonTrailingConstraint.Constant = ShouldShowEyeButton ? CLEAR_BUTTON_TRAILING_WHEN_EYE_IS_VISIBLE : CLEAR_BUTTON_TRAILING_WHEN_EYE_IS_HIDDEN;
                    InnerTextFieldTrailingConstraint.Constant = ShouldShowEyeButton ? INNER_TEXT_FIELD_TRAILING_WHEN_EYE_IS_VISIBLE : INNER_TEXT_FIELD_TRAILING_WHEN_EYE_IS_HIDDEN;
                    break;
            }
        }

        /// <summary>
        /// Styles the editor as borderless and transparent so the nib's border views provide the
        /// look, then installs fresh leading, trailing and top constraints and stores them in the
        /// outlet properties so later code adjusts these new ones.
        /// </summary>
        private void InitializeTextField()
        {
            if (TextField == null)
                return;

            // The delegate gets this control so editing events can reach it.
            TextField.Delegate = new FenleLioTextFieldDelegate(this);
            ((IFocusable)TextField).GotFocus += InnerTextFieldOnGotFocus;
            TextField.Bordered = false;
            TextField.BezelStyle = NSTextFieldBezelStyle.Square;
            TextField.BackgroundColor = NSColor.Clear;
            TextField.DrawsBackground = false;
            TextField.FocusRingType = NSFocusRingType.None;
            TextField.Enabled = Enabled;
            TextField.Font = Font;
            BorderView.AddSubview(TextField);

            // Must be off before the constraints below are added, or autoresizing constraints
            // would conflict with them.
            TextField.TranslatesAutoresizingMaskIntoConstraints = false;

            TextField.LineBreakMode = LineBreakMode;
            // Top offset 12 from BorderView; TextFieldChanged later moves it between 12 and 18 for
            // Text and Password.
            InnerTextFielsTopConstraint = NSLayoutConstraint.Create(TextField, NSLayoutAttribute.Top,
                NSLayoutRelation.Equal, TextField.Superview, NSLayoutAttribute.Top, 1, 12);
            // Trailing gap of 8 points for ComboBox, otherwise 40, until
            // UpdateEyeButtonConstraints adjusts it below.
            InnerTextFieldTrailingConstraint = NSLayoutConstraint.Create(TextField.Superview, NSLayoutAttribute.Trailing,
                NSLayoutRelation.Equal, TextField, NSLayoutAttribute.Trailing, 1, Type == FenleLioTextFieldType.ComboBox ? 8 : INNER_TEXT_FIELD_TRAILING_WHEN_EYE_IS_HIDDEN);
            // Leading gap of 16 points without an icon, 40 with one, the same values SetIcon uses.
            InnerTextFieldLeadingConstraint = NSLayoutConstraint.Create(TextField, NSLayoutAttribute.Leading,
                NSLayoutRelation.Equal,
                TextField.Superview, NSLayoutAttribute.Leading, 1, Icon == null ? 16 : INNER_TEXT_FIELD_TRAILING_WHEN_EYE_IS_HIDDEN);

            // Added to the control rather than BorderView; both refer to views inside this
            // control, and the fixed height is 24 points.
            AddConstraints(new[]
            {
                InnerTextFieldLeadingConstraint, InnerTextFieldTrailingConstraint, InnerTextFielsTopConstraint,
                NSLayoutConstraint.Create(TextField, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null,
                    NSLayoutAttribute.NoAttribute, 1, 24)
            });

            UpdateEyeButtonConstraints();

            TextField.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            TextField.LineBreakStrategy = NSLineBreakStrategy.None;
            SetPlaceholder();
            SetShortPlaceholder();
        }

        /// <summary>
        /// The full initialization runs first, then the Simple layout: top offset 4 and an edit box
        /// height of 40.
        /// </summary>
        private void InitializeSimpleTextField()
        {
            InitializeTextField();
            UpdateEyeButtonConstraints();
            InnerTextFielsTopConstraint.Constant = 4;
            EditBoxHeightConstraint.Constant = INNER_TEXT_FIELD_TRAILING_WHEN_EYE_IS_HIDDEN;

            UpdateConstraintsForSubtreeIfNeeded();
        }

        /// <summary>
        /// ComboBox2 reuses a plain field made read-only, so text changes come only from the popup;
        /// the tracking area delivers the hover events raised as OnMouseEntered and OnMouseExited.
        /// </summary>
        private void InitializeComboBox2()
        {
            InitializeTextField();
            InnerTextFielsTopConstraint.Constant = 4;
            EditBoxHeightConstraint.Constant = INNER_TEXT_FIELD_TRAILING_WHEN_EYE_IS_HIDDEN;
            InnerTextFieldTrailingConstraint.Constant = CLEAR_BUTTON_TRAILING_WHEN_EYE_IS_HIDDEN;
            UpdateConstraintsForSubtreeIfNeeded();

            TextField.Editable = false;
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            AddTrackingArea(_trackingArea);
            ComboBoxArrowImage.Image = DesignHelper.Images.TriangleArrowDown;
        }

        /// <summary>
        /// Raised from MouseEntered; MouseExited and the popover close handler raise OnMouseExited.
        /// </summary>
        public EventHandler OnMouseEntered;
        
        public EventHandler OnMouseExited;

        /// <summary>
        /// The event is raised before _isMouseEntered is set, so handlers still see the old value.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);

            OnMouseEntered?.Invoke(this, EventArgs.Empty);

            _isMouseEntered = true;
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);

            // Suppressed while the popover is open; the close handler raises it after 250 ms if
            // the mouse has not come back.
            if (!isPopupShowed)
                OnMouseExited?.Invoke(this, EventArgs.Empty);

            _isMouseEntered = false;
        }

        /// <summary>
        /// Set and cleared together with _isPopupShowed; only MouseExited reads it.
        /// </summary>
        private bool isPopupShowed;
        /// <summary>
        /// Opens the popover list for ComboBox2-style use; it does nothing while disabled, while a
        /// popover is open, or when no ComboBoxPopupView is assigned.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            if (!Enabled)
                return;

            if (View == null || _isPopupShowed)
                return;

            if (ComboBoxPopupView == null)
                return;

            // Focusing first paints the control as active and runs OnFocus while the list is open.
            SetFocused(true);

            var popover = new NSPopover();
            var popoverDelegate = new PopoverDelegate();
            // A single-select list closes on the first pick; in both modes the selected text and
            // index set are copied back to the control.
            void HandleOnChange(object sender, EventArgs args)
            {
                if (!this.ComboBoxPopupView.IsMultiselect)
                {
                    popover.Close();
                }
                this.Text = this.ComboBoxPopupView.SelectedItem;
                this.SelectedIndexes = new NSIntEnumerable(this.ComboBoxPopupView.SelectedItemIndexes);
            }
            // Undoes everything MouseDown set up: focus, flags, both event subscriptions and the
            // arrow image, then syncs the index, text and additional text from the popup.
            void HandleOnClose(object sender, EventArgs args)
            {
                SetFocused(false);
                _isPopupShowed = false;
                this.SelectedIndex = this.ComboBoxPopupView.SelectedItemIndex;
                this.Text = this.ComboBoxPopupView.SelectedItem;
                this.SetAdditionalText();
                popoverDelegate.OnClose -= HandleOnClose;
                this.ComboBoxPopupView.OnSelectedItem -= HandleOnChange;
                ComboBoxArrowImage.Image = DesignHelper.Images.TriangleArrowDown;
                isPopupShowed = false;
                // The delayed check runs off the main thread, so raising OnMouseExited is
                // marshalled back to the main thread.
                Task.Delay(250).ContinueWith(t =>
                {
                    if (!_isMouseEntered)
                    {
                        this.BeginInvokeOnMainThread(() =>
                        {
                            OnMouseExited?.Invoke(this, EventArgs.Empty);
                        });
                    }
                });
            }
            popoverDelegate.OnClose += HandleOnClose;
            this.ComboBoxPopupView.OnSelectedItem += HandleOnChange;
            popover.Delegate = popoverDelegate;
            popover.Behavior = NSPopoverBehavior.Semitransient;
            popover.ContentViewController = this.ComboBoxPopupView;
            // Width matches the control; with a view height of 40, 5 visible items and an
            // additional height of 10 the content is 40 × 5 + 10 = 210 points tall.
            popover.ContentViewController.View.Frame = new CGRect(0, 0, View.Frame.Width, View.Frame.Height * this.ComboBoxPopupView.VisibleItemsCount + this.ComboBoxPopupView.AdditionalHeight);
            // The popup's nib is found by its class name and loaded with the popover as owner;
            // only a successful load shows the popover below the view and sets the open flags.
            var loaded = NSBundle.MainBundle.LoadNibNamed(this.ComboBoxPopupView.GetType().Name, popover, out NSArray _);
            if (loaded)
            {
                popover.Show(View.Bounds, View, NSRectEdge.MinYEdge);
                _isPopupShowed = true;
                ComboBoxArrowImage.Image = DesignHelper.Images.TriangleArrowUp;
                isPopupShowed = true;
            }
        }

        /// <summary>
        /// InitializeTextField runs first for every type; the combo box settings below apply only
        /// when the editor is an NSComboBox.
        /// </summary>
        private void InitializeComboBox()
        {
            InitializeTextField();
            if (!(TextField is NSComboBox comboBox))
                return;

            comboBox.UsesDataSource = true;

            // The custom cell is applied before the data source is set again, so the combo box is
            // in data-source mode both before and after the cell swap.
            if (Cell != null)
                ((NSTextField)comboBox).Cell = Cell;
            comboBox.UsesDataSource = true;
            if (DataSource != null)
                comboBox.DataSource = DataSource;

            comboBox.StringValue = string.Empty;
            comboBox.Completes = true;
            comboBox.Bordered = false;
            comboBox.ButtonBordered = false;
            comboBox.BackgroundColor = NSColor.Clear;
            comboBox.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 16);
            comboBox.Enabled = Enabled;
            // Not editable or selectable, so the value changes only through the list.
            comboBox.Selectable = false;
            comboBox.Editable = false;
            comboBox.FocusRingType = NSFocusRingType.None;
          
            // Combo layout uses top offset 18 and leading 12, overriding the 12 and 16 or 40 from
            // InitializeTextField.
            InnerTextFielsTopConstraint.Constant = 18;
            InnerTextFieldLeadingConstraint.Constant = 12;
            UpdateConstraintsForSubtreeIfNeeded();
        }

        /// <summary>
        /// Hidden first so every early return leaves it hidden; shown only for non-ComboBox2 types
        /// when enabled, focused and holding non-blank text.
        /// </summary>
        private void UpdateClearButtonState()
        {
            ClearButton.Hidden = true;
            if (Type == FenleLioTextFieldType.ComboBox2)
                return;

            if (Enabled && _focused && !string.IsNullOrWhiteSpace(Text))
                ClearButton.Hidden = false;
        }



        private void SetCanTrimText()
        {
            // Goes through the Text setter, so SetText and the change pipeline run with the
            // trimmed value.
            Text = Text?.Trim();
        }


        /// <summary>
        /// Setters pass nameof explicitly; CallerMemberName fills the name only when a caller omits
        /// it.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Layer backing is turned on first because the disabled look is an opacity change on the
        /// control's layer.
        /// </summary>
        private void SetEnabled()
        {
            WantsLayer = true;
            if (TextField == null || Layer == null)
                return;

            TextField.Editable = Enabled;
            TextField.Enabled = Enabled;
            // Clearing the window's first responder takes focus away from the editor when it is
            // disabled.
            if (!Enabled && TextField.Window != null)
                TextField.Window?.MakeFirstResponder(null);

            UpdateClearButtonState();
            // Disabled controls are drawn at 75% opacity.
            Layer.Opacity = Enabled ? 1.0f : 0.75f;

            // ComboBox2 stays read-only even when enabled, overriding the Editable = Enabled
            // above.
            if (Type == FenleLioTextFieldType.ComboBox2)
                TextField.Editable = false;

            if (_trackingArea != null)
            {
                this.RemoveTrackingArea(_trackingArea);
                _trackingArea.Dispose();
                _trackingArea = null;
            }

            // A new hover area sized to the current bounds is added only while enabled, so
            // disabled controls get no hover events.
            if (Enabled)
            {
                _trackingArea = new NSTrackingArea(Bounds,NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
                AddTrackingArea(_trackingArea);
            }
        }
        
        /// <summary>
        /// Defaults are written to the fields directly to avoid the setters' side effects; then
        /// SetTextFieldType runs first so every later Set* acts on the newly built editor.
        /// </summary>
        private void Initialize()
        {
            _isValid = true;
            _enabled = true;
            _validationMessage = string.Empty;
            _selectedIndex = -1;

            SetTextFieldType();
            SetPlaceholder();
            SetShortPlaceholder();
            SetFocused(false);
            SetValidation();
            SetEnabled();
            SetOnlyNumbers();
            SetBorderRadius();
            SetBorderColor();
            SetBorderWidth();
        }

        private void SetIcon()
        {
            IconImage.Image = Icon;
            IconImage.Hidden = Icon == null;
            // Leading gap of 40 with an icon and 16 without, leaving room for the icon image.
            InnerTextFieldLeadingConstraint.Constant = Icon == null ? 16 : INNER_TEXT_FIELD_TRAILING_WHEN_EYE_IS_HIDDEN;
        }

        private void SetOnlyNumbers()
        {
            if (TextField == null)
                return;

            // Removing the formatter when OnlyNumbers is false lets the field accept any text
            // again.
            TextField.Formatter = OnlyNumbers ? new NumericFormatter() : null;
        }

        /// <summary>
        /// With a nib view 300 points wide and EditWidth 200 the trailing constraint becomes 100;
        /// nothing happens until the view has a layer.
        /// </summary>
        private void OnEditWidth()
        {
            if (View.Layer != null)
            {
                EditTrailingConstraint.Constant = View.Layer.Bounds.Width - EditWidth;
                View.LayoutSubtreeIfNeeded();
                SetPlaceholder();
            }
        }

        /// <summary>
        /// Enabled follows the focus command's CanExecute, except while the command itself is
        /// running.
        /// </summary>
        private void OnFocusCanExecuteChanged(object sender, EventArgs e)
        {
            if (_isOnFocusCommandRun || _onFocus == null)
                return;

            Enabled = _onFocus.CanExecute();
        }

        private void OnUnfocusCanExecuteChanged(object sender, EventArgs e)
        {
            if (_isOnUnfocusCommandRun || _onUnfocus == null)
                return;

            Enabled = _onUnfocus.CanExecute();
        }

        /// <summary>
        /// The base call's result is ignored; the answer comes from the inner editor, which is what
        /// actually takes keyboard focus.
        /// </summary>
        public override bool BecomeFirstResponder()
        {
            base.BecomeFirstResponder();
            return TextField.BecomeFirstResponder();
        }

        /// <summary>
        /// Empties the editor, runs the change pipeline so Text and the buttons update, then puts
        /// focus back into the editor.
        /// </summary>
        [Action("OnClear:")]
        private void OnClear(NSObject sender)
        {
            TextField.StringValue = string.Empty;
            TextFieldChanged(TextField, EventArgs.Empty);
            TextField.BecomeFirstResponder();
        }

        /// <summary>
        /// Blank text leaves the field as it is.
        /// </summary>
        [Action("OnShowPassword:")]
        private void OnShowPassword(NSObject sender)
        {
            if (string.IsNullOrWhiteSpace(TextField.StringValue))
                return;

            var previousTextField = TextField;
            var previousValue = previousTextField.StringValue;
            // The secure case must come first, because an NSSecureTextField is also an NSTextField
            // and would otherwise match the second case.
            switch (previousTextField)
            {
                case NSSecureTextField secureTextField:
                    // Setting Type rebuilds the editor, so the saved value is copied into the new
                    // instance and the eye image updated.
                    Type = FenleLioTextFieldType.Text;
                    TextField.StringValue = previousValue;
                    ShowPasswordButton.Image = NSImage.ImageNamed("ImageOpenEye");
                    break;
                case NSTextField _:
                    Type = FenleLioTextFieldType.Password;
                    TextField.StringValue = previousValue;
                    ShowPasswordButton.Image = NSImage.ImageNamed("ImageCloseEye");
                    break;
            }

            TextField.BecomeFirstResponder();
            TextFieldChanged(TextField, EventArgs.Empty);
            // Places the caret at the end of the restored text; this relies on the field having an
            // active editor after BecomeFirstResponder.
            TextField.CurrentEditor.SelectedRange = new NSRange(TextField.StringValue.Length, 0);
        }

        /// <summary>
        /// Disposes each nib outlet and sets it to null, so later guarded Set* methods see null and
        /// return instead of touching released views.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (BorderView != null)
            {
                BorderView.Dispose();
                BorderView = null;
            }

            if (ClearButton != null)
            {
                ClearButton.Dispose();
                ClearButton = null;
            }

            if (ShowPasswordButton != null)
            {
                ShowPasswordButton.Dispose();
                ShowPasswordButton = null;
            }
            
            if (ClearButtonTopConstraint != null)
            {
                ClearButtonTopConstraint.Dispose();
                ClearButtonTopConstraint = null;
            }

            if (ClearButtonTrailingConstraint != null)
            {
                ClearButtonTrailingConstraint.Dispose();
                ClearButtonTrailingConstraint = null;
            }

            if (ComboBoxArrowImage != null)
            {
                ComboBoxArrowImage.Dispose();
                ComboBoxArrowImage = null;
            }

            if (EditBoxHeightConstraint != null)
            {
                EditBoxHeightConstraint.Dispose();
                EditBoxHeightConstraint = null;
            }

            if (EditTrailingConstraint != null)
            {
                EditTrailingConstraint.Dispose();
                EditTrailingConstraint = null;
            }

            if (FocusedBorderView != null)
            {
                FocusedBorderView.Dispose();
                FocusedBorderView = null;
            }

            if (IconImage != null)
            {
                IconImage.Dispose();
                IconImage = null;
            }

            if (InnerTextField != null)
            {
                InnerTextField.Dispose();
                InnerTextField = null;
            }

            if (InnerTextFieldLeadingConstraint != null)
            {
                InnerTextFieldLeadingConstraint.Dispose();
                InnerTextFieldLeadingConstraint = null;
            }

            if (InnerTextFieldTrailingConstraint != null)
            {
                InnerTextFieldTrailingConstraint.Dispose();
                InnerTextFieldTrailingConstraint = null;
            }

            if (InnerTextFielsTopConstraint != null)
            {
                InnerTextFielsTopConstraint.Dispose();
                InnerTextFielsTopConstraint = null;
            }

            if (ShortPlaceholderLabel != null)
            {
                ShortPlaceholderLabel.Dispose();
                ShortPlaceholderLabel = null;
            }

            if (ValidationMessageLabel != null)
            {
                ValidationMessageLabel.Dispose();
                ValidationMessageLabel = null;
            }

            if (View != null)
            {
                View.Dispose();
                View = null;
            }
        }
    }
}
