/*
 * Popover menu with Save and Save As link-style buttons. Each button's MvxCommand raises the
 * matching public event and then closes Popover. The owner therefore assigns Popover and
 * subscribes to OnSaveButton and OnSaveAsButton.
 */
using System;
using CoreFoundation;
using Foundation;
using AppKit;
using MvvmCross.Commands;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Views.Settings
{
    [Register("SettingSaveMenuView")]
    public class SettingSaveMenuView : NSViewController
    {
        /// <summary>
        /// Raised before the popover closes; with no subscribers a click only closes it.
        /// </summary>
        public event EventHandler OnSaveAsButton;
        public event EventHandler OnSaveButton;

        /// <summary>
        /// This must be set before either button is clicked, since both handlers call Close on it
        /// without a null check.
        /// </summary>
        public NSPopover Popover { get; set; }

        [Outlet]
        private FenleLioButton SaveAsButton { get; set; }

        [Outlet]
        private FenleLioButton SaveButton { get; set; }

        public SettingSaveMenuView(IntPtr handle) : base(handle) { }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Commands are assigned here because the button outlets are connected only once the
            // view has loaded.
            SaveButton.Command = new MvxCommand(SaveButtonActivated);
            SaveAsButton.Command = new MvxCommand(SaveAsButtonActivated);

            View.WantsLayer = true;
            View.Layer.BackgroundColor = DesignHelper.Colors.White.CGColor;

            DesignHelper.SetLinkButtonStyle(SaveButton);
            DesignHelper.SetLinkButtonStyle(SaveAsButton);

            // Chained assignments give both buttons the same 16pt font and left alignment after
            // the link style is applied.
            SaveButton.FontSize = SaveAsButton.FontSize = 16f;
            SaveButton.TextAlignment = SaveAsButton.TextAlignment = NSTextAlignment.Left;
        }

        void SaveAsButtonActivated()
        {
            OnSaveAsButton?.Invoke(this, EventArgs.Empty);
            Popover.Close();
        }

        void SaveButtonActivated()
        {
            OnSaveButton?.Invoke(this, EventArgs.Empty);
            Popover.Close();
        }

        private void ReleaseDesignerOutlets()
        {
            if (SaveButton != null)
            {
                SaveButton.Dispose();
                SaveButton = null;
            }

            if (SaveAsButton != null)
            {
                SaveAsButton.Dispose();
                SaveAsButton = null;
            }
        }
    }
}
