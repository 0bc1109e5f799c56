/*
 * A macOS control that shows a row of single-character input boxes for a verification code, with a
 * title, an error label and a spinning loader loaded from a nib. After construction, CreateView
 * must be called to build the cells; until then most members throw. Each cell's text-field
 * callbacks come back into this class, which spreads typed or pasted text across the cells from
 * the first one, clears the error, and fires EndEditingCommand once every cell holds text. Error,
 * busy and enabled states are linked: showing an error empties the code, and being busy disables
 * input. Changes are announced through INotifyPropertyChanged for binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using MvvmCross.Commands;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Controls.NewControls.VerificationCodeView
{
    /// <summary>
    /// Registering the class with the Objective-C runtime under this name lets the nib and
    /// Interface Builder create instances of it.
    /// </summary>
    [Register("VerificationCodeView")]
    public class VerificationCodeView : NSControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Zero means CreateView has not run yet, and CheckIsViewCreated relies on that.
        /// </summary>
        private int _cellsCount;

        /// <summary>
        /// This array and _borderedTextFields run in parallel, so index i in one is the field and
        /// index i in the other is the box that wraps it.
        /// </summary>
        private VerificationTextField[] _textFields;
        private NSBox[] _borderedTextFields;

        /// <summary>
        /// Both loader members are created lazily on the first ShowLoader and reused after that.
        /// </summary>
        private CAShapeLayer _loaderLayer;
        private CABasicAnimation _loaderAnimation;

        private bool _isErrorState;
        private bool _isBusy;

        public string Title
        {
            get => TitleLabel.StringValue;
            set => TitleLabel.StringValue = value ?? string.Empty;
        }

        public string ErrorMessage
        {
            get => ErrorLabel.StringValue;
            set
            {
                // When value is null, Equals returns false, so execution continues and the label
                // is set to an empty string.
                if (ErrorLabel.StringValue.Equals(value))
                {
                    return;
                }

                ErrorLabel.StringValue = value ?? string.Empty;
                // A non-blank message turns the error state on. A blank message does not turn it
                // off; only IsErrorState = false does that.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    IsErrorState = true;
                }

                OnPropertyChanged();
            }
        }

        public string Value
        {
            get
            {
                CheckIsViewCreated();
                // Empty cells add nothing, so the length of the result is the number of characters
                // entered, not the number of cells.
                return _textFields.Aggregate(string.Empty,
                                             (current, textField) => current + textField.StringValue);
            }
            set
            {
                CheckIsViewCreated();
                // A blank value clears every cell and moves focus back to the first one.
                if (string.IsNullOrWhiteSpace(value))
                {
                    for (var i = 0; i < _cellsCount; i++)
                    {
                        _textFields[i].StringValue = string.Empty;
                    }

                    BecomeFirstResponder();
                    return;
                }

                // For example, with 6 cells a 7-character value is rejected. Setting ErrorMessage
                // switches on the error state, and ChangeErrorState then sets Value to empty, so
                // the cells end up cleared.
                if (value.Length > _cellsCount)
                {
                    ErrorMessage = $"The value must have not more {_cellsCount} digits";
                    return;
                }

                SetupValueToFields(value);
                OnPropertyChanged();
            }
        }

        public bool IsErrorState
        {
            get => _isErrorState;
            set
            {
                // The field is stored before ShowError or HideError runs, so any handler that
                // reads IsErrorState during them already sees the new value.
                _isErrorState = value;
                OnPropertyChanged();

                if (value)
                {
                    ShowError();
                }
                else
                {
                    HideError();
                }
            }
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                // SetEnabledState calls CheckIsViewCreated, so setting Enabled before CreateView
                // throws.
                SetEnabledState(value);

                OnPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                if (value)
                {
                    ShowLoader();
                }
                else
                {
                    HideLoader();
                }

                // Busy disables every cell. Leaving busy re-enables the cells, which also focuses
                // the first cell.
                Enabled = !value;

                OnPropertyChanged();
            }
        }

        public ICommand EnterCommand { get; set; }
        public ICommand EndEditingCommand { get; set; }

        /// <summary>
        /// This constructor is used when a managed wrapper is created for an existing native
        /// object. It does not load the nib.
        /// </summary>
        public VerificationCodeView(IntPtr handle) : base(handle)
        { }

        [Export("initWithCoder:")]
        public VerificationCodeView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
            // The nib is loaded with this instance as owner, which connects the [Outlet]
            // properties below. View is then sized to fill the control and resizes with it.
            NSBundle.MainBundle.LoadNibNamed("VerificationCodeView", this, out _);
            View.Frame = Bounds;
            View.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;

            AddSubview(View);
        }

        /// <summary>
        /// countCells must be positive. With zero, _cellsCount stays 0 and later calls still throw
        /// as if the view had not been created.
        /// </summary>
        public void CreateView(int countCells, int viewWidthAndHeight = 44, int space = 8)
        {
            _cellsCount = countCells;

            CreateCell(countCells, viewWidthAndHeight, space);
        }

        private void CreateCell(int cellCount, int viewWidthAndHeight, int space)
        {
            _textFields = new VerificationTextField[cellCount];
            _borderedTextFields = new NSBox[cellCount];

            for (var i = 0; i < cellCount; i++)
            {
                // Each cell gets commands that route Enter, text changes and focus changes back to
                // the handlers in this class.
                var textField = new VerificationTextField(cellCount);
                textField.EnterCommand = new MvxCommand(EnterAction);
                textField.TextFieldChangedCommand = new MvxCommand<string>(StringValueChangedAction);
                textField.GotFocusCommand = new MvxCommand<VerificationTextField>(GotFocusAction);
                textField.LostFocusCommand = new MvxCommand<VerificationTextField>(LostFocusAction);
                textField.TranslatesAutoresizingMaskIntoConstraints = false;

                _textFields[i] = textField;
                _borderedTextFields[i] = InsertViewToBox(textField, viewWidthAndHeight);

                Container.AddSubview(_borderedTextFields[i]);

                // Each box is centred vertically in Container. The leading constraints chain the
                // boxes left to right, with space points between neighbours.
                var centerYConstraint = NSLayoutConstraint.Create(_borderedTextFields[i],
                                                                  NSLayoutAttribute.CenterY,
                                                                  NSLayoutRelation.Equal,
                                                                  _borderedTextFields[i].Superview,
                                                                  NSLayoutAttribute.CenterY,
                                                                  1,
                                                                  0);
                NSLayoutConstraint leadingConstraint;
                if (i == 0)
                {
                    leadingConstraint = NSLayoutConstraint.Create(_borderedTextFields[i],
                                                                  NSLayoutAttribute.Leading,
                                                                  NSLayoutRelation.Equal,
                                                                  _borderedTextFields[i].Superview,
                                                                  NSLayoutAttribute.Leading,
                                                                  1,
                                                                  0);
                }
                else
                {
                    leadingConstraint = NSLayoutConstraint.Create(_borderedTextFields[i],
                                                                  NSLayoutAttribute.Leading,
                                                                  NSLayoutRelation.Equal,
                                                                  _borderedTextFields[i - 1],
                                                                  NSLayoutAttribute.Trailing,
                                                                  1,
                                                                  space);
                }

                // Only the last box is pinned to Container's trailing edge, so the chain is bound
                // at both ends.
                if (i == cellCount - 1)
                {
                    var trailingConstraint = NSLayoutConstraint.Create(_borderedTextFields[i].Superview,
                                                                       NSLayoutAttribute.Trailing,
                                                                       NSLayoutRelation.Equal,
                                                                       _borderedTextFields[i],
                                                                       NSLayoutAttribute.Trailing,
                                                                       1,
                                                                       0);

                    Container.AddConstraint(trailingConstraint);
                }

                // A width and a height equal to viewWidthAndHeight make every box a fixed square.
                _borderedTextFields[i].AddConstraint(NSLayoutConstraint.Create(_borderedTextFields[i],
                                                                               NSLayoutAttribute.Width,
                                                                               NSLayoutRelation.Equal,
                                                                               null,
                                                                               0,
                                                                               1,
                                                                               viewWidthAndHeight));

                _borderedTextFields[i].AddConstraint(NSLayoutConstraint.Create(_borderedTextFields[i],
                                                                               NSLayoutAttribute.Height,
                                                                               NSLayoutRelation.Equal,
                                                                               null,
                                                                               0,
                                                                               1,
                                                                               viewWidthAndHeight));

                Container.AddConstraints(new[]
                {
                    centerYConstraint,
                    leadingConstraint
                });
            }

            // The nib's width constraint is set to the total width of the row. With 6 cells of 44
            // and a space of 8 this gives 6*44 + 8*5 = 304.
            ContainerWidth.Constant = viewWidthAndHeight * cellCount + space * (cellCount - 1);

            AddNextResponderToViews(_textFields);
        }

        private void EnterAction()
        {
            EnterCommand?.Execute(null);
        }

        /// <summary>
        /// A non-blank newValue is written from the first cell onward, so pasting several
        /// characters fills several cells. SetupValueToFields needs newValue to be no longer than
        /// the cell count.
        /// </summary>
        private void StringValueChangedAction(string newValue)
        {
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                SetupValueToFields(newValue);
            }

            OnPropertyChanged(nameof(Value));

            // Any edit clears the error, which also empties ErrorMessage through HideError.
            IsErrorState = false;

            // The completion command fires only when the total length of the entered characters
            // equals the cell count.
            if (Value.Length == _cellsCount)
            {
                EndEditingCommand?.Execute(null);
            }
        }

        private void GotFocusAction(VerificationTextField textField)
        {
            // On focus, every box takes the focus colour, or the error colour while in the error
            // state. Only the focused cell's box gets the thicker border.
            foreach (var view in _borderedTextFields)
            {
                view.BorderColor = IsErrorState
                    ? NewColors.Error
                    : NewColors.FocusedTextFieldBorder;
            }

            // The focused cell is expected to sit two levels below its box. If it does not, only
            // the colours change.
            if (!(textField.Superview.Superview is NSBox containerView))
            {
                return;
            }

            containerView.BorderWidth = 2;
        }

        private void LostFocusAction(VerificationTextField textField)
        {
            if (!(textField.Superview.Superview is NSBox containerView))
            {
                return;
            }

            // Only the box that lost focus returns to the default colour and a 1-point border. The
            // other boxes keep the colour set on focus.
            containerView.BorderColor = IsErrorState
                ? NewColors.Error
                : NewColors.DefaultTextFieldBorder;
            containerView.BorderWidth = 1;
        }

        /// <summary>
        /// The field is centred in a custom, untitled box with a rounded 1-point border. Only the
        /// field's width is constrained here, to the cell size; its height is left free.
        /// </summary>
        private NSBox InsertViewToBox(NSView textField, int viewWidthAndHeight)
        {
            var box = new NSBox();
            box.TranslatesAutoresizingMaskIntoConstraints = false;
            box.BoxType = NSBoxType.NSBoxCustom;
            box.TitlePosition = NSTitlePosition.NSNoTitle;
            box.BorderColor = NewColors.DefaultTextFieldBorder;
            box.BorderWidth = 1;
            box.BorderType = NSBorderType.LineBorder;
            box.CornerRadius = 4;

            box.AddSubview(textField);

            var centerXConstraint = NSLayoutConstraint.Create(textField,
                                                              NSLayoutAttribute.CenterX,
                                                              NSLayoutRelation.Equal,
                                                              textField.Superview,
                                                              NSLayoutAttribute.CenterX,
                                                              1,
                                                              0);

            var centerYConstraint = NSLayoutConstraint.Create(textField,
                                                              NSLayoutAttribute.CenterY,
                                                              NSLayoutRelation.Equal,
                                                              textField.Superview,
                                                              NSLayoutAttribute.CenterY,
                                                              1,
                                                              0);

            textField.AddConstraint(NSLayoutConstraint.Create(textField,
                                                              NSLayoutAttribute.Width,
                                                              NSLayoutRelation.Equal,
                                                              null,
                                                              0,
                                                              1,
                                                              viewWidthAndHeight));

            box.AddConstraints(new[]
            {
                centerXConstraint,
                centerYConstraint
            });

            return box;
        }

        /// <summary>
        /// Each cell's NextKeyView points to the following cell, so Tab moves right through the
        /// row. The last cell is given no next view here.
        /// </summary>
        private void AddNextResponderToViews(IReadOnlyList<VerificationTextField> views)
        {
            for (var i = 0; i < views.Count; i++)
            {
                if (i + 1 == views.Count)
                {
                    break;
                }

                views[i].NextKeyView = views[i + 1];
            }
        }

        private void CheckIsViewCreated()
        {
            if (_cellsCount == 0)
            {
                // _cellsCount is the marker for whether CreateView has run.
                throw new Exception("View is not initialized. Should call \"CreateView\" method before using");
            }
        }

        private void HideError()
        {
            CheckIsViewCreated();

            // ErrorMessage is cleared before the label is hidden. Because it is now blank, it does
            // not switch the error state back on.
            ErrorMessage = string.Empty;
            ChangeErrorState(false);
        }

        private void ShowError()
        {
            CheckIsViewCreated();

            ChangeErrorState(true);
        }

        /// <summary>
        /// Hiding the error sets every border to the focus colour, not the default colour.
        /// </summary>
        private void ChangeErrorState(bool isErrorState)
        {
            ErrorLabel.Hidden = !isErrorState;
            if (isErrorState)
            {
                // Entering the error state wipes the code and, through the Value setter, moves
                // focus back to the first cell.
                Value = string.Empty;
            }

            foreach (var view in _borderedTextFields)
            {
                view.BorderColor = isErrorState
                    ? NewColors.Error
                    : NewColors.FocusedTextFieldBorder;
            }
        }

        /// <summary>
        /// Characters go into cells starting at index 0. str must be no longer than the cell count,
        /// because each index is used directly on _textFields.
        /// </summary>
        private void SetupValueToFields(string str)
        {
            for (var i = 0; i < str.Length; i++)
            {
                _textFields[i].StringValue = str[i].ToString();
            }
        }

        private void CreateLayerAndAnimation()
        {
            // Guarding on both members means the layer and animation are built only once.
            if (_loaderLayer != null && _loaderAnimation != null)
            {
                return;
            }

            _loaderLayer = new CAShapeLayer();
            // The layer is a square whose side equals LoaderView's width, filled with the loading
            // image.
            var cgRect = new CGRect(0, 0, LoaderView.Frame.Width, LoaderView.Frame.Width);
            var cgImg = NewImages.Loading.AsCGImage(ref cgRect,
                                                    null,
                                                    null);
            _loaderLayer.Frame = cgRect;
            _loaderLayer.Contents = cgImg;

            // The rotation goes from 0 to -2π in 1 second and repeats without end, so the image
            // makes one full negative turn per second.
            _loaderAnimation = CABasicAnimation.FromKeyPath("transform.rotation.z");
            _loaderAnimation.SetFrom(NSNumber.FromFloat(0));
            _loaderAnimation.SetTo(NSNumber.FromDouble(-2 * Math.PI));
            _loaderAnimation.Duration = 1;
            _loaderAnimation.RepeatCount = float.PositiveInfinity;
        }

        private void ShowLoader()
        {
            CreateLayerAndAnimation();

            // This needs LoaderView to have a backing layer. The same "LoaderView" key is used to
            // remove the animation in HideLoader.
            LoaderView.Layer.AddSublayer(_loaderLayer);
            _loaderLayer.AddAnimation(_loaderAnimation, "LoaderView");
        }

        private void HideLoader()
        {
            // The null-conditional calls make HideLoader do nothing if the loader was never shown.
            _loaderLayer?.RemoveAnimation("LoaderView");
            _loaderLayer?.RemoveFromSuperLayer();
        }

        private void SetEnabledState(bool state)
        {
            CheckIsViewCreated();

            for (var i = 0; i < _cellsCount; i++)
            {
                _textFields[i].Enabled = state;
                // Every border width goes back to 1, which removes the 2-point focus border from
                // the cell that had it.
                _borderedTextFields[i].BorderWidth = 1;
            }

            if (state)
            {
                // Enabling moves focus to the first cell. Disabling leaves the focus where it is.
                BecomeFirstResponder();
            }
        }

        /// <summary>
        /// Focus is passed to the first cell, and its result is returned. This throws before
        /// CreateView, because _textFields does not exist yet.
        /// </summary>
        public override bool BecomeFirstResponder() => _textFields.First().BecomeFirstResponder();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the name of the calling property, so setters
        /// can call this method without an argument.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [Outlet]
        private NSBox Container { get; set; }

        [Outlet]
        private NSLayoutConstraint ContainerWidth { get; set; }

        [Outlet]
        private NSTextField ErrorLabel { get; set; }

        [Outlet]
        private NSView LoaderView { get; set; }

        [Outlet]
        private NSTextField TitleLabel { get; set; }

        [Outlet]
        private NSView View { get; set; }

        /// <summary>
        /// Each outlet that is still set is disposed and then set to null, so it cannot be disposed
        /// twice.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (Container != null)
            {
                Container.Dispose();
                Container = null;
            }

            if (ContainerWidth != null)
            {
                ContainerWidth.Dispose();
                ContainerWidth = null;
            }

            if (ErrorLabel != null)
            {
                ErrorLabel.Dispose();
                ErrorLabel = null;
            }

            if (TitleLabel != null)
            {
                TitleLabel.Dispose();
                TitleLabel = null;
            }

            if (View != null)
            {
                View.Dispose();
                View = null;
            }

            if (LoaderView != null)
            {
                LoaderView.Dispose();
                LoaderView = null;
            }
        }
    }
}
