/*
 * Shows a checkbox drawn by a custom cell with fixed on and off images, and exposes its state as a
 * bool. All three constructors run the same setup. A click raises a change notification for
 * IsChecked and then runs the optional command, passing the button. The click handler is unhooked
 * when the button is disposed.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Presentation.Mac.Helpers;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Presentation.Mac.Controls.NewControls.Buttons {
    [Register("CustomCheckBox")]
    public class CustomCheckBox : NSButton, INotifyPropertyChanged {
        /// <summary>
        /// Only the On state reads as true, so a mixed state reads as unchecked. Setting this
        /// property from code raises no PropertyChanged; only a click does.
        /// </summary>
        public bool IsChecked {
            get => State == NSCellStateValue.On;
            set => State = (value) ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        public ICommand CheckBoxClickCommand { get; set; }

        public CustomCheckBox(IntPtr handle)  : base(handle) {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CustomCheckBox(NSCoder coder) : base(coder) {
            Initialize();
        }

        public CustomCheckBox() {
            Initialize();
        }

        void Initialize() {
            // The title is read before the new cell replaces the old one and is written back
            // afterwards, so a title set in the designer survives the swap.
            var title = Title;
            Cell = new CustomCheckBoxCell(12f);
            SetButtonType(NSButtonType.Switch);
            Image = NewImages.CheckBoxOff;
            AlternateImage = NewImages.CheckBoxOn;
            State = NSCellStateValue.Off;
            ImagePosition = NSCellImagePosition.ImageLeft;
            ImageScaling = NSImageScale.None;
            ContentTintColor = NSColor.Black;
            Title = title;
            Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 14);
            Activated += OnActivated;
        }

        /// <summary>
        /// Listeners see the new IsChecked value before the command runs.
        /// </summary>
        void OnActivated(object sender, EventArgs e) {
            OnPropertyChanged(nameof(IsChecked));
            CheckBoxClickCommand?.Execute(sender);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Detaching the handler here stops a disposed button from calling back into
                // OnActivated.
                Activated -= OnActivated;
            }
            base.Dispose(disposing);
        }

        // INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
