/*
 * Shows the inactivity sign-out countdown. On load it styles the caption and the time label, sets
 * the normal colours, then binds the time text and the colour switch to the view model. The colour
 * setter writes to the outlets, so it can only run once they are connected, which is why it is
 * first used in ViewDidLoad.
 */
using System;
using AppKit;
using MvvmCross.Binding.BindingContext;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.PostLogin
{
    [MvvmCross.Platforms.Mac.Views.MvxFromStoryboard("PostLogin")]
    [Region("TIMEOUT_REGION", SkipNavigation = true)]
    [Foundation.Register("TimeoutView")]
    public class TimeoutView : MvvmCross.Platforms.Mac.Views.MvxViewController<TimeoutViewModel>
    {
        private bool _shouldUseInvertedColors;

        /// <summary>
        /// Switches the caption and the countdown together, as the refresh area beside it does.
        /// </summary>
        public bool ShouldUseInvertedColors
        {
            get => _shouldUseInvertedColors;
            set
            {
                this._shouldUseInvertedColors = value;

                // True gives NewColors.Secondary and false gives white, and both labels always get
                // the same colour.
                var color = value ? NewColors.Secondary : NSColor.White;
                this.MessageLabel.TextColor = color;
                this.TimeLabel.TextColor = color;
            }
        }

        [Foundation.Outlet]
        private NSTextField MessageLabel { get; set; }

        [Foundation.Outlet]
        private NSTextField TimeLabel { get; set; }

        #region Constructors

        public TimeoutView(IntPtr handle)
            : base(handle)
        {
        }

        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            this.InitializeUi();
            this.InitializeBindings();
        }

        private void InitializeUi()
        {
            this.MessageLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 12);
            this.MessageLabel.StringValue = "Sign-out after inactivity:";
            this.TimeLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.SemiBold, 12);
            // Applies white to both labels before the bindings exist. The binding below may then
            // replace it with the view model's value.
            this.ShouldUseInvertedColors = false;
        }

        private void InitializeBindings()
        {
            var set = this.CreateBindingSet<TimeoutView, TimeoutViewModel>();

            // The view model counts down on a timer; each new hh:mm:ss text is shown here.
            set.Bind(this.TimeLabel)
               .To(vm => vm.TimeElapsed);

            set.Bind(this)
               .For(t => t.ShouldUseInvertedColors)
               .To(vm => vm.ShouldUseInvertedColors);

            set.Apply();
        }

        /// <summary>
        /// Disposes each outlet that is set and nulls it, so a second call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (this.MessageLabel != null)
            {
                this.MessageLabel.Dispose();
                this.MessageLabel = null;
            }

            if (this.TimeLabel != null)
            {
                this.TimeLabel.Dispose();
                this.TimeLabel = null;
            }
        }
    }
}
