/*
 * A Mac view controller loaded from the "Settings" storyboard and tagged for the "SETTINGS_REGION"
 * region, showing display settings as on/off switches. When the view loads, it gives the view a
 * white background and wraps SettingsView in a scroll view. It then binds each of the twelve
 * SwitchView outlets two-way to the matching SettingsDisplayViewModel property.
 */
using System;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Settings;
using AppKit;
using Presentation.Mac.Helpers.Extensions;
using MvvmCross.Binding.BindingContext;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.Settings
{
    [MvxFromStoryboard("Settings")]
    [Region("SETTINGS_REGION", SkipNavigation = true)]
    public partial class SettingsDisplayView : MvxViewController<SettingsDisplayViewModel>
    {
        /// <summary>
        /// Takes the native handle, which is how the storyboard creates this controller; all setup
        /// waits for ViewDidLoad.
        /// </summary>
        public SettingsDisplayView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            // Runs the base setup first, so the outlets and the MvvmCross binding context are
            // ready before the UI and binding steps use them.
            base.ViewDidLoad();
            InitializeUI();
            InitializeBindings();
        }

        #region Initializers

        private void InitializeUI()
        {
            // Setting WantsLayer gives the view a backing layer; without it View.Layer is null and
            // the next line would fail.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            SettingsView.PutViewIntoScrollView();
        }

        private void InitializeBindings()
        {
            // The set only collects bindings; none of them act until Apply is called at the end.
            var set = this.CreateBindingSet<SettingsDisplayView, SettingsDisplayViewModel>();

            // Two-way means flipping the switch writes IsChecked into the view model, and a change
            // raised by the view model moves the switch.
            set.Bind(DynamicSessionResolutionSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.DynamicSessionResolution)
                .TwoWay();

            set.Bind(AllowFontSmoothingSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.AllowFontSmoothing)
                .TwoWay();

            set.Bind(DisableWallpaperSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.DisableWallpaper)
                .TwoWay();

            set.Bind(DisableMenuAndWindowAnimationSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.DisableMenuAndWindowAnimation)
                .TwoWay();

            set.Bind(DisableThemesSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.DisableThemes)
                .TwoWay();

            set.Bind(DisableFullWindowDragSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.DisableFullWindowDrag)
                .TwoWay();

            set.Bind(DisplayConnectionBarSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.DisplayConnectionBar)
                .TwoWay();

            set.Bind(PinConnectionBarWhenInFullScreenModeSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.PinConnectionBarWhenInFullScreenMode)
                .TwoWay();

            set.Bind(AllowDesktopCompositionSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.AllowDesktopComposition)
                .TwoWay();

            set.Bind(ScaleLocalWindowContentSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.ScaleLocalWindowContent)
                .TwoWay();

            set.Bind(DisableCursorSettingSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.DisableCursorSetting)
                .TwoWay();

            set.Bind(EnableDirectXRenderingSwitchView)
                .For(view => view.IsChecked)
                .To(vm => vm.EnableDirectXRendering)
                .TwoWay();

            // Activates every binding declared above, and each switch then takes its state from
            // the view model.
            set.Apply();
        }

        #endregion
    }
}
