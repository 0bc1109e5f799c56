/*
 * Settings row that shows a title and an optional subtitle, built from the "SettingsLabelView"
 * nib. Title and SubTitle are exported and browsable, so they can be set from Interface Builder. A
 * property may be set before the outlets are connected. The setters then only store the value, and
 * Initialize applies the stored text and fonts once both labels exist.
 */
using AppKit;
using Foundation;
using Presentation.Mac.Helpers;
using System;

namespace Presentation.Mac.Controls
{    
    [Register("SettingsLabelView")]
    public class SettingsLabelView : FenleLioBaseControl
    {
        private string _title;
        private string _subTitle;

        private bool _enabled;

        public SettingsLabelView(IntPtr intPtr) : base(intPtr)
        {

        }

        [Export("initWithCoder:")]
        public SettingsLabelView(NSCoder coder) : base(coder)
        {

        }

        protected override void Initialize()
        {
            // Fonts, colours and text wait until both label outlets are connected.
            if (TitleLabel == null || SubTitleLabel == null) return;

            TitleLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 16);
            SubTitleLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 13);

            TitleLabel.TextColor = DesignHelper.Colors.DarkText;
            SubTitleLabel.TextColor = DesignHelper.Colors.Placeholder;

            SetTitle();
            SetSubTitle();
        }

        protected override void InitializeView()
        {
            // Loading the nib with this instance as owner connects the outlets, including View,
            // which is then sized to fill this control and added to it.
            NSBundle.MainBundle.LoadNibNamed("SettingsLabelView", this, out var objects);

            View.Frame = Bounds;
            View.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            AddSubview(View);
        }

        [Export("Title")]
        [System.ComponentModel.Browsable(true)]
        public string Title
        {
            get { return _title;}
            set
            {
                _title = value;
                SetTitle();
            }
        }

        [Export("SubTitle")]
        [System.ComponentModel.Browsable(true)]
        public string SubTitle
        {
            get => _subTitle;
            set
            {
                _subTitle = value;
                SetSubTitle();
            }
        }

        private void SetTitle()
        {
            if (TitleLabel == null) return;
            CheckSubTitle();
            // A null title is shown as empty text.
            TitleLabel.StringValue = Title ?? string.Empty;
        }

        private void SetSubTitle()
        {
            if (SubTitleLabel == null) return;
            CheckSubTitle();
            SubTitleLabel.StringValue = SubTitle ?? string.Empty;
        }

        private void CheckSubTitle()
        {
            if (SubTitleLabel == null || TitleLabel == null) return;
            // With a blank subtitle the constraint constant is 0; otherwise it is minus half the
            // title height, e.g. a 20-high title gives -10.
            HorizontalLayoutConstraint.Constant = string.IsNullOrWhiteSpace(SubTitle) ? 0 : -TitleLabel.Bounds.Height / 2;
        }

        protected override void SetEnabled()
        {
            // A disabled row is drawn at 65% opacity.
            AlphaValue = Enabled ? 1 : 0.65f; 
        }

        [Outlet]
        private NSLayoutConstraint HorizontalLayoutConstraint { get; set; }

        [Outlet]
        private NSTextField SubTitleLabel { get; set; }

        [Outlet]
        private NSTextField TitleLabel { get; set; }

        [Outlet]
        private SettingsLabelView View { get; set; }

        /// <summary>
        /// Disposes each connected outlet and nulls it, skipping any that are not set.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (SubTitleLabel != null)
            {
                SubTitleLabel.Dispose();
                SubTitleLabel = null;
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

            if (HorizontalLayoutConstraint != null)
            {
                HorizontalLayoutConstraint.Dispose();
                HorizontalLayoutConstraint = null;
            }
        }
    }
}
