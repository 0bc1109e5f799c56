/*
 * Settings panel for audio and video options, loaded from the Settings storyboard and bound to
 * SettingsAudioAndVideoViewModel through MvvmCross. On load it styles two combo-box text fields
 * and builds one binding set. Each field gets its option list through a conversion and its
 * selected index two-way, and three switches are bound two-way to boolean view-model properties.
 * Static hover handlers are attached to both fields in ViewDidAppear and detached in
 * ViewDidDisappear.
 */
using System;
using AppKit;
using CoreFoundation;
using Foundation;
using Presentation.Core.ViewModels.Settings;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;
using MvvmCross.Platforms.Mac.Views;

namespace Presentation.Mac.Views.Settings
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name so the storyboard
    /// named in MvxFromStoryboard can instantiate it; Region places it in SETTINGS_REGION with
    /// SkipNavigation set.
    /// </summary>
    [Region("SETTINGS_REGION", SkipNavigation = true)]
    [MvxFromStoryboard("Settings")]
    [Register("SettingsAudioAndVideoView")]
    public class SettingsAudioAndVideoView : MvxViewController<SettingsAudioAndVideoViewModel>
    {
        /// <summary>
        /// Outlets are connected from the storyboard when the view loads, so they are usable from
        /// ViewDidLoad onward.
        /// </summary>
        [Outlet]
        private FenleLioTextField AudioPlaybackTextField { get; set; }

        [Outlet]
        private SwitchView EncodeRedirectedVideoCaptureSwitchView { get; set; }

        [Outlet]
        private SwitchView MicrophoneRedirectionSwitchView { get; set; }

        [Outlet]
        private FenleLioTextField VideoCaptureEncodingQualityTextField { get; set; }

        [Outlet]
        private SwitchView VideoPlaybackModeSwitchView { get; set; }

        /// <summary>
        /// Shows a light blue 2pt border on the hovered field's FocusedView; events from anything
        /// other than a FenleLioTextField are ignored.
        /// </summary>
        private static void OnMouseEntered(object sender, EventArgs e)
        {
            var hover = sender as FenleLioTextField;
            if (hover == null) return;
            hover.FocusedView.Layer.BorderColor = DesignHelper.Colors.LightBlue.CGColor;
            hover.FocusedView.Layer.BorderWidth = 2f;
        }

        /// <summary>
        /// Only the border color is cleared and the width stays at 2pt, so entering and leaving a
        /// field just toggles the border's color.
        /// </summary>
        private static void OnMouseExited(object sender, EventArgs e)
        {
            var hover = sender as FenleLioTextField;
            if (hover == null) return;
            hover.FocusedView.Layer.BorderColor = NSColor.Clear.CGColor;
            hover.FocusedView.Layer.BorderWidth = 2f;
        }

        /// <summary>
        /// Handle constructor used when the storyboard creates the native controller.
        /// </summary>
        public SettingsAudioAndVideoView(IntPtr handle) : base(handle) { }

        /// <summary>
        /// The handlers are static methods, so ViewDidDisappear removes the same delegates it adds
        /// here, and repeated appear and disappear cycles never stack duplicate subscriptions.
        /// </summary>
        public override void ViewDidAppear()
        {
            AudioPlaybackTextField.OnMouseEntered += OnMouseEntered;
            AudioPlaybackTextField.OnMouseExited += OnMouseExited;
            VideoCaptureEncodingQualityTextField.OnMouseEntered += OnMouseEntered;
            VideoCaptureEncodingQualityTextField.OnMouseExited += OnMouseExited;
            base.ViewDidAppear();
        }

        public override void ViewDidDisappear()
        {
            AudioPlaybackTextField.OnMouseEntered -= OnMouseEntered;
            AudioPlaybackTextField.OnMouseExited -= OnMouseExited;
            VideoCaptureEncodingQualityTextField.OnMouseEntered -= OnMouseEntered;
            VideoCaptureEncodingQualityTextField.OnMouseExited -= OnMouseExited;
            base.ViewDidDisappear();
        }

        public override void ViewDidLoad()
        {
            // UI setup runs before the bindings, so both fields are already ComboBox2 with clear
            // borders when the binding set first pushes options and indices into them.
            base.ViewDidLoad();
            InitializeUi();
            InitializeBindings();
        }

        private void InitializeUi()
        {
            // WantsLayer makes the view layer-backed, which View.Layer needs before its background
            // color can be set.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;

            AudioPlaybackTextField.Type = FenleLioTextFieldType.ComboBox2;
            AudioPlaybackTextField.BorderColor = NSColor.Clear;
            // Copying TextColor into InactiveTextColor keeps the text the same color while the
            // field is inactive.
            AudioPlaybackTextField.InactiveTextColor = AudioPlaybackTextField.TextColor;

            VideoCaptureEncodingQualityTextField.Type = FenleLioTextFieldType.ComboBox2;
            VideoCaptureEncodingQualityTextField.BorderColor = NSColor.Clear;
            VideoCaptureEncodingQualityTextField.InactiveTextColor = VideoCaptureEncodingQualityTextField.TextColor;
        }

        private void InitializeBindings()
        {
            var set = CreateBindingSet();

            // FenleLioComboBoxPopupViewConversion turns each option collection into the
            // ComboBoxPopupView that the field shows.
            set.Bind(AudioPlaybackTextField)
               .For(view => view.ComboBoxPopupView)
               .To(vm => vm.SharedAudioOptions)
               .WithConversion<FenleLioComboBoxPopupViewConversion>();

            set.Bind(VideoCaptureEncodingQualityTextField)
               .For(view => view.ComboBoxPopupView)
               .To(vm => vm.RedirectedVideoCompressionOptions)
               .WithConversion<FenleLioComboBoxPopupViewConversion>();

            // Two-way index bindings write the user's choice back to the view model, and index
            // changes in the view model move the shown selection.
            set.Bind(AudioPlaybackTextField)
               .For(view => view.SelectedIndex)
               .To(vm => vm.SharedAudioIndex)
               .TwoWay();

            set.Bind(VideoCaptureEncodingQualityTextField)
               .For(view => view.SelectedIndex)
               .To(vm => vm.RedirectedVideoCompressionIndex)
               .TwoWay();

            set.Bind(MicrophoneRedirectionSwitchView)
               .For(view => view.IsChecked)
               .To(vm => vm.IsAudioCaptured)
               .TwoWay();

            set.Bind(EncodeRedirectedVideoCaptureSwitchView)
               .For(view => view.IsChecked)
               .To(vm => vm.IsRedirectedVideoEncoded)
               .TwoWay();

            set.Bind(VideoPlaybackModeSwitchView)
               .For(view => view.IsChecked)
               .To(vm => vm.IsVideoPlaybackMode)
               .TwoWay();

            // None of the declared bindings take effect until Apply runs.
            set.Apply();
        }

        /// <summary>
        /// Disposes each outlet and sets it to null, and the null checks make a second call do
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (MicrophoneRedirectionSwitchView != null)
            {
                MicrophoneRedirectionSwitchView.Dispose();
                MicrophoneRedirectionSwitchView = null;
            }

            if (AudioPlaybackTextField != null)
            {
                AudioPlaybackTextField.Dispose();
                AudioPlaybackTextField = null;
            }

            if (EncodeRedirectedVideoCaptureSwitchView != null)
            {
                EncodeRedirectedVideoCaptureSwitchView.Dispose();
                EncodeRedirectedVideoCaptureSwitchView = null;
            }

            if (VideoCaptureEncodingQualityTextField != null)
            {
                VideoCaptureEncodingQualityTextField.Dispose();
                VideoCaptureEncodingQualityTextField = null;
            }

            if (VideoPlaybackModeSwitchView != null)
            {
                VideoPlaybackModeSwitchView.Dispose();
                VideoPlaybackModeSwitchView = null;
            }
        }
    }
}
