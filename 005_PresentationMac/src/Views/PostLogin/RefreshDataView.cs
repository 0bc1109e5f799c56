/*
 * Shows the last sync time, a refresh button and an info icon whose hover shows a tooltip box; it
 * is an MvvmCross view loaded from the PostLogin storyboard. ViewDidLoad first styles the outlets
 * in InitializeUi and then binds LastSyncDateTime, ShouldUseInvertedColors and the refresh command
 * to the view model. The two bound properties repaint outlets in their setters, so binding has to
 * come after styling. The hover handlers are attached while the view is on screen and removed when
 * it leaves.
 */
using System;
using AppKit;
using MvvmCross.Binding.BindingContext;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.PostLogin
{
    [MvvmCross.Platforms.Mac.Views.MvxFromStoryboard("PostLogin")]
    [Region("REFRESH_DATA_REGION", SkipNavigation = true)]
    [Foundation.Register("RefreshDataView")]
    public class RefreshDataView : MvvmCross.Platforms.Mac.Views.MvxViewController<RefreshDataViewModel>
    {
        private DateTime _lastSyncDateTime;

        private bool _shouldUseInvertedColors;

        public DateTime LastSyncDateTime
        {
            get => _lastSyncDateTime;
            // Rebuilds the message on every set: a regular 12-point prefix, then the value in
            // semi-bold. The value shows as a two-digit month-day-year and a 12-hour time with
            // seconds and the current culture's AM/PM designator, such as 9:05:03 PM, with no
            // leading zero on the hour. No time zone conversion is applied.
            set
            {
                _lastSyncDateTime = value;

                MessageLabel.AttributedStringValue = new AttributedStringHelper()
                    .Add("Last synced: ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 12))
                    .Add($"{this._lastSyncDateTime:MM-dd-yy} at {this._lastSyncDateTime:h:mm:ss tt}", DesignHelper.Font.CTIBMPlexSans(FontType.SemiBold, 12))
                    .Build();
            }
        }

        public bool ShouldUseInvertedColors
        {
            get => _shouldUseInvertedColors;
            // Picks one of two palettes for the info icon and the refresh button. True uses the
            // secondary color for icon, outline and text; false uses white.
            set
            {
                this._shouldUseInvertedColors = value;

                if (value)
                {
                    this.InfoButton.MainColor = NewColors.Secondary;
                    this.InfoButton.HoverColor = NewColors.Secondary;
                    this.RefreshButtonInvertedDesign();
                }
                else
                {
                    this.InfoButton.MainColor = NSColor.White;
                    this.InfoButton.HoverColor = NSColor.White;
                    this.RefreshButtonDefaultDesign();
                }
            }
        }

        [Foundation.Outlet]
        private CustomImageButton InfoButton { get; set; }

        [Foundation.Outlet]
        private NSTextField MessageLabel { get; set; }

        [Foundation.Outlet]
        private FenleLioButton RefreshButton { get; set; }

        [Foundation.Outlet]
        private NSBox TooltipView { get; set; }

        #region Constructors

        public RefreshDataView(IntPtr handle)
            : base(handle)
        {
        }

        #endregion

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Subscribed on appear and removed on disappear, so each visible period holds one
            // subscription per handler and the tooltip cannot be toggled while the view is off
            // screen.
            this.InfoButton.HoverInAction += this.InfoHoverIn;
            this.InfoButton.HoverOutAction += this.InfoHoverOut;
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            this.InfoButton.HoverInAction -= this.InfoHoverIn;
            this.InfoButton.HoverOutAction -= this.InfoHoverOut;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            this.InitializeUi();
            // Must follow InitializeUi. Applying the bindings runs the property setters, and
            // styling afterwards would overwrite a bound inverted palette with the default one.
            this.InitializeBindings();
        }

        private void InitializeUi()
        {
            this.RefreshButton.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 13);
            this.RefreshButton.BorderWidth = 1;
            // Half the height gives fully rounded ends. The cast truncates, so a button 27 points
            // high gets a radius of 13.
            this.RefreshButton.BorderCorner = (int)(this.RefreshButton.Bounds.Height / 2);
            this.RefreshButton.ImageWidth = 14;
            this.RefreshButton.ImageHeight = 14;
            this.RefreshButton.LeftPadding = 5;
            this.RefreshButton.Image = DesignHelper.Images.Refresh;
            this.RefreshButtonDefaultDesign();

            // The storyboard gives the info button its image; a button made without one gets it
            // here, as every tint starts from it.
            this.InfoButton.Image ??= NewImages.Info;
            this.InfoButton.MainColor = NSColor.White;
            this.InfoButton.HoverColor = NSColor.White;
            this.InfoButton.HoverImage = NewImages.InfoFilled;

            // Stays hidden until the info icon reports a hover in.
            this.TooltipView.Hidden = true;
            // The radius is 4 unless the box is under 4 points in both width and height. The
            // offset below is a quarter of it, so usually 1 point.
            var shadowRadius = Math.Min(4d, Math.Max(this.TooltipView.Frame.Width, this.TooltipView.Frame.Height));
            this.TooltipView.WantsLayer = true;
            this.TooltipView.Layer.ShadowColor = NSColor.Black.CGColor;
            this.TooltipView.Layer.ShadowOffset = new CoreGraphics.CGSize(0, shadowRadius / 4);
            this.TooltipView.Layer.ShadowOpacity = 0.5f;
            this.TooltipView.Layer.ShadowRadius = (float)shadowRadius;
            // The shadow falls outside the layer's bounds, so masking has to stay off or the
            // shadow would be clipped away.
            this.TooltipView.Layer.MasksToBounds = false;

            this.MessageLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 12);
        }

        private void InitializeBindings()
        {
            var set = this.CreateBindingSet<RefreshDataView, RefreshDataViewModel>();

            set.Bind(this)
               .For(t => t.LastSyncDateTime)
               .To(vm => vm.LastSyncDateTime);

            set.Bind(this)
               .For(t => t.ShouldUseInvertedColors)
               .To(vm => vm.ShouldUseInvertedColors);

            set.Bind(this.RefreshButton)
               .For(v => v.Command)
               .To(vm => vm.RefreshDataRequestCommand);

            // Apply starts the bindings and pushes the current view model values into the setters
            // above.
            set.Apply();
        }

        private void InfoHoverIn(object sender, EventArgs e)
        {
            this.TooltipView.Hidden = false;
        }

        private void InfoHoverOut(object sender, EventArgs e)
        {
            this.TooltipView.Hidden = true;
        }

        private void RefreshButtonDefaultDesign()
        {
            // Default palette: white outline and text on a clear background, dimmed to 70% alpha
            // on hover. Pressing fills the button white with dark text.
            this.RefreshButton.BackgroundColor = NSColor.Clear;
            this.RefreshButton.HoveredBackgroundColor = NSColor.Clear;
            this.RefreshButton.PressedBackgroundColor = NSColor.White;

            this.RefreshButton.ForegroundColor = NSColor.White;
            this.RefreshButton.HoveredForegroundColor = NSColor.White.ColorWithAlphaComponent(0.7f);
            this.RefreshButton.PressedForegroundColor = NewColors.Dark;

            this.RefreshButton.BorderColor = NSColor.White;
            this.RefreshButton.HoveredBorderColor = NSColor.White.ColorWithAlphaComponent(0.7f);
            this.RefreshButton.PressedBorderColor = NSColor.White;
        }

        private void RefreshButtonInvertedDesign()
        {
            // Inverted palette: secondary-colored outline and text that turn dark on hover.
            // Pressing fills the button dark with white text.
            this.RefreshButton.BackgroundColor = NSColor.Clear;
            this.RefreshButton.HoveredBackgroundColor = NSColor.Clear;
            this.RefreshButton.PressedBackgroundColor = NewColors.Dark;

            this.RefreshButton.ForegroundColor = NewColors.Secondary;
            this.RefreshButton.HoveredForegroundColor = NewColors.Dark;
            this.RefreshButton.PressedForegroundColor = NSColor.White;

            this.RefreshButton.BorderColor = NewColors.Secondary;
            this.RefreshButton.HoveredBorderColor = NewColors.Dark;
            this.RefreshButton.PressedBorderColor = NewColors.Dark;
        }

        private void ReleaseDesignerOutlets()
        {
            // Disposes each connected outlet and clears its property. The null checks make any
            // later call do nothing.
            if (this.RefreshButton != null)
            {
                this.RefreshButton.Dispose();
                this.RefreshButton = null;
            }

            if (this.InfoButton != null)
            {
                this.InfoButton.Dispose();
                this.InfoButton = null;
            }

            if (this.MessageLabel != null)
            {
                this.MessageLabel.Dispose();
                this.MessageLabel = null;
            }

            if (this.TooltipView != null)
            {
                this.TooltipView.Dispose();
                this.TooltipView = null;
            }
        }
    }
}
