using System.Threading.Tasks;
using AppKit;
using Foundation;
using MvvmCross.Commands;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Controls.Dialogs
{
    /// <summary>
    /// In-window modal dialog: a dimmed layer over the whole window that blocks clicks, with the
    /// dialog box from its nib centred on it. The owner adds it to a view and pins it to the edges;
    /// a button press completes the task with true for confirm and false for discard, then removes
    /// the dialog.
    /// </summary>
    [Register("FenleLioDialog")]
    public class FenleLioDialog : NSView
    {
        private const int DIALOG_WIDTH = 420;

        private readonly TaskCompletionSource<bool> _taskCompletionSource;

        [Outlet]
        private NSView View { get; set; }

        [Outlet]
        private NSTextField TitleLabel { get; set; }

        [Outlet]
        private NSTextField MessageLabel { get; set; }

        [Outlet]
        private FenleLioButton ConfirmButton { get; set; }

        [Outlet]
        private FenleLioButton DiscardButton { get; set; }

        /// <summary>
        /// Alert with a single button, which completes the task with true.
        /// </summary>
        public FenleLioDialog(string title, string message, string buttonTitle, TaskCompletionSource<bool> taskCompletionSource)
        {
            _taskCompletionSource = taskCompletionSource;
            Initialize(title, message);

            ConfirmButton.Title = buttonTitle ?? "Ok";
            ConfirmButton.SetPrimaryButtonStyle();
            DiscardButton.Hidden = true;
        }

        /// <summary>
        /// Question with two buttons. With isDiscardButton the confirming button is drawn in the
        /// error colour, because confirming throws something away.
        /// </summary>
        public FenleLioDialog(string title, string message, string confirmTitle, string discardTitle, bool isDiscardButton,
            TaskCompletionSource<bool> taskCompletionSource)
        {
            _taskCompletionSource = taskCompletionSource;
            Initialize(title, message);

            ConfirmButton.Title = confirmTitle ?? "Yes";
            ConfirmButton.SetPrimaryButtonStyle();
            if (isDiscardButton)
            {
                ConfirmButton.BackgroundColor = ConfirmButton.BorderColor = DesignHelper.Colors.Error;
                ConfirmButton.HoveredBackgroundColor = ConfirmButton.HoveredBorderColor = DesignHelper.Colors.Error.BlendedColor(0.2f, NSColor.Black);
                ConfirmButton.PressedBackgroundColor = ConfirmButton.PressedBorderColor = DesignHelper.Colors.Error.BlendedColor(0.4f, NSColor.Black);
            }

            DiscardButton.Title = discardTitle ?? "No";
            DiscardButton.SetSecondaryButtonStyle();
            DiscardButton.Command = new MvxCommand(() => Close(false));
        }

        private void Initialize(string title, string message)
        {
            WantsLayer = true;
            Layer.BackgroundColor = NSColor.FromRgba(0f, 0f, 0f, 0.4f).CGColor;

            // Fills the outlets, with View as the dialog box holding the labels and buttons.
            NSBundle.MainBundle.LoadNibNamed(nameof(FenleLioDialog), this, out _);
            AddSubview(View);
            View.SetSizeAndCenter(DIALOG_WIDTH, null);
            View.WantsLayer = true;
            View.Layer.BackgroundColor = DesignHelper.Colors.White.CGColor;
            View.Layer.CornerRadius = 8;

            TitleLabel.StringValue = title ?? string.Empty;
            TitleLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.SemiBold, 20);
            TitleLabel.TextColor = DesignHelper.Colors.DarkText;

            MessageLabel.StringValue = message ?? string.Empty;
            MessageLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 14);
            MessageLabel.TextColor = DesignHelper.Colors.DarkText;
            MessageLabel.LineBreakMode = NSLineBreakMode.ByWordWrapping;

            ConfirmButton.Command = new MvxCommand(() => Close(true));
        }

        private void Close(bool result)
        {
            RemoveFromSuperview();
            _taskCompletionSource.TrySetResult(result);
        }

        /// <summary>
        /// Swallows clicks outside the dialog box so the controls underneath stay out of reach.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
        }
    }
}
