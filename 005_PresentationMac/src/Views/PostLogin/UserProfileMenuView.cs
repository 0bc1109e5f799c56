using System;
using AppKit;
using Foundation;
using MvvmCross.Commands;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Views.PostLogin
{
    /// <summary>
    /// Pop-up menu under the user picture: the user's name and e-mail, then Settings and Sign out.
    /// The owner sets Popover before showing it; a button runs its command and closes the popover.
    /// Values set before the view has loaded are applied when it loads.
    /// </summary>
    [Register("UserProfileMenuView")]
    public class UserProfileMenuView : NSViewController
    {
        private string _title;
        private string _userName;
        private bool _hideSettings;

        public NSPopover Popover { get; set; }

        public IMvxCommand SingOutCommand { get; set; }

        public IMvxCommand SettingsCommand { get; set; }

        /// <summary>
        /// The user's display name, shown in bold at the top.
        /// </summary>
        public override string Title
        {
            get => _title;
            set
            {
                _title = value;
                if (TitleLabel != null)
                    TitleLabel.StringValue = value ?? string.Empty;
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                if (UserNameLabel != null)
                    UserNameLabel.StringValue = value ?? string.Empty;
            }
        }

        public bool HideSettings
        {
            get => _hideSettings;
            set
            {
                _hideSettings = value;
                if (SettingsButton != null)
                    SettingsButton.Hidden = value;
            }
        }

        [Outlet]
        private NSTextField TitleLabel { get; set; }

        [Outlet]
        private NSTextField UserNameLabel { get; set; }

        [Outlet]
        private FenleLioButton SettingsButton { get; set; }

        [Outlet]
        private FenleLioButton SignOutButton { get; set; }

        public UserProfileMenuView(IntPtr handle) : base(handle) { }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            View.WantsLayer = true;
            View.Layer.BackgroundColor = DesignHelper.Colors.White.CGColor;

            TitleLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.SemiBold, 16);
            TitleLabel.TextColor = DesignHelper.Colors.DarkText;
            TitleLabel.StringValue = _title ?? string.Empty;

            UserNameLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 14);
            UserNameLabel.TextColor = DesignHelper.Colors.Placeholder;
            UserNameLabel.StringValue = _userName ?? string.Empty;

            SetMenuButtonStyle(SettingsButton, DesignHelper.Images.Settings);
            SetMenuButtonStyle(SignOutButton, DesignHelper.Images.Logout);
            SettingsButton.Hidden = _hideSettings;

            SettingsButton.Command = new MvxCommand(() => OnButton(SettingsCommand));
            SignOutButton.Command = new MvxCommand(() => OnButton(SingOutCommand));
        }

        private static void SetMenuButtonStyle(FenleLioButton button, NSImage image)
        {
            DesignHelper.SetLinkButtonStyle(button);
            button.ForegroundColor = DesignHelper.Colors.DarkText;
            button.Image = image;
            button.FontSize = 16f;
            button.TextAlignment = NSTextAlignment.Left;
        }

        /// <summary>
        /// The command runs first, then the popover closes, as in the settings save menu.
        /// </summary>
        private void OnButton(IMvxCommand command)
        {
            command?.Execute();
            Popover?.Close();
        }
    }
}
