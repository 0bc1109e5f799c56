/*
 * Backs the general settings tab of a remote desktop connection, reading and writing screen mode,
 * resolution, video quality, keyboard redirection, bitmap caching and auto-reconnect on the shared
 * Configuration from the base tab view model. Combo-box indexes are turned into enum values in the
 * property setters. Users can enter a custom width and height, which are validated, stored on
 * Configuration and shown as one extra last entry in the resolution list. Prepare must run before
 * that list reflects a stored custom size. The view's appear and disappear calls attach and detach
 * the handlers that refresh the apply command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Application;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Domain.Rdp;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Presentation.Core.Helpers.Extensions;
using Presentation.Core.Mvvm;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.Services;

namespace Presentation.Core.ViewModels.Settings
{
    public class SettingsGeneralViewModel : BaseSettingsTabViewModel
    {
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Reads Configuration on each access, so it reflects the last stored size; with
        /// DesktopHeight 1080 and DesktopWidth 1920 it yields "1080 x 1920 (custom)".
        /// </summary>
        private string CustomScreenResolutionString => $"{Configuration.DesktopHeight} x {Configuration.DesktopWidth} (custom)";

        public SettingsGeneralViewModel(IViewModelContext viewModelContext, IMvxMessenger messenger)
            : base(viewModelContext, messenger)
        {
            _dialogService = viewModelContext.DialogService;

            // The last Dimension value stands for the custom size, whose entry is added only once
            // a size is set.
            var dimensions = EnumExtensions.GetDescriptions<Dimension>();
            ScreenResolutionOptions = dimensions.GetRange(0, dimensions.Count - 1);

            CustomScreenWidth = new ValidatableObject<string>(string.Empty, ScreenResolutionRules());
            CustomScreenHeight = new ValidatableObject<string>(string.Empty, ScreenResolutionRules());
            CollapseUiInteraction = new MvxInteraction();
            ApplyCustomResolutionCommand = new MvxCommand(OnApplyCustomResolution, ApplyCustomResolutionCanExecute);
            CancelCustomResolutionCommand = new MvxCommand(ResetEditCustomResolutionMode);
        }

        /// <summary>
        /// Builds a fresh rule array per call, so the width and height objects each get their own
        /// rule instances.
        /// </summary>
        private static IValidationRule<string>[] ScreenResolutionRules() => new IValidationRule<string>[]
        {
            new RegexValidation("[0-9]+") { ValidationMessage = "Numbers only" },
            new MinLengthValidation(AppConstants.SCREEN_RESOLUTION_MIN_LENGTH),
            new MaxLengthValidation(AppConstants.SCREEN_RESOLUTION_MAX_LENGTH)
        };

        /// <summary>
        /// The getter subtracts 1 from the enum value and the setter adds it back, so list index 0
        /// maps to ScreenMode value 1.
        /// </summary>
        public int SelectedScreenModeIndex
        {
            get => (int) Configuration.ScreenMode - 1;
            set
            {
                Configuration.ScreenMode = (ScreenMode) value + 1;
                RaisePropertyChanged(() => SelectedScreenModeIndex);
                // IsScreenResolutionPopupEnabled is derived from ScreenMode and has no setter, so
                // it must be raised here for the view to refresh it.
                RaisePropertyChanged(() => IsScreenResolutionPopupEnabled);
            }
        }

        public int SelectedScreenResolutionIndex
        {
            get => (int) Configuration.Dimension - 1;
            set
            {
                Configuration.Dimension = (Dimension) value + 1;
                RaisePropertyChanged(() => SelectedScreenResolutionIndex);
            }
        }

        public int SelectedVideoQualityIndex
        {
            get => (int) Configuration.Quality - 1;
            set
            {
                Configuration.Quality = (Quality) value + 1;
                RaisePropertyChanged(() => SelectedVideoQualityIndex);
            }
        }

        /// <summary>
        /// Unlike the other index properties there is no offset here: list index 0 maps directly to
        /// KeyboardHook value 0.
        /// </summary>
        public int SelectedKeyboardRedirectionIndex
        {
            get => (int) Configuration.KeyboardHook;
            set
            {
                Configuration.KeyboardHook = (KeyboardHook) value;
                RaisePropertyChanged(() => SelectedKeyboardRedirectionIndex);
            }
        }

        public bool IsCacheBitmap
        {
            get => Configuration.IsBitmapCaching;
            set
            {
                Configuration.IsBitmapCaching = value;
                RaisePropertyChanged(() => IsCacheBitmap);
            }
        }

        public bool IsAutoReconnectSwitch
        {
            get => Configuration.IsAutoReconnectionEnabled;
            set
            {
                Configuration.IsAutoReconnectionEnabled = value;
                RaisePropertyChanged(() => IsAutoReconnectSwitch);
            }
        }

        public List<string> ScreenModeOptions => EnumExtensions.GetDescriptions<ScreenMode>();

        public List<string> VideoQualityOptions => EnumExtensions.GetDescriptions<Quality>();

        public List<string> KeyboardRedirectionOptions => EnumExtensions.GetDescriptions<KeyboardHook>();

        public bool IsScreenResolutionPopupEnabled => Configuration.ScreenMode != ScreenMode.Workspace &&
                                                      Configuration.ScreenMode != ScreenMode.FullScreenWorkspace;

        public List<string> ScreenResolutionOptions { get; }

        public ValidatableObject<string> CustomScreenWidth { get; }

        public ValidatableObject<string> CustomScreenHeight { get; }

        public MvxInteraction CollapseUiInteraction { get; }

        public IMvxCommand ApplyCustomResolutionCommand { get; }

        public IMvxCommand CancelCustomResolutionCommand { get; }

        /// <summary>
        /// A null Value turns the lifted comparison into false, so the command stays disabled until
        /// both fields hold at least one character; the full rules are checked only on apply.
        /// </summary>
        private bool ApplyCustomResolutionCanExecute()
        {
            return CustomScreenHeight.Value?.Length >= 1 && CustomScreenWidth.Value?.Length >= 1;
        }

        /// <summary>
        /// Both fields are validated before either is checked, so each one gets its error state set
        /// even when the other fails.
        /// </summary>
        private void OnApplyCustomResolution()
        {
            CustomScreenWidth.Validate();
            CustomScreenHeight.Validate();

            if (!CustomScreenWidth.IsValid || !CustomScreenHeight.IsValid)
            {
                return;
            }

            Configuration.DesktopHeight = Convert.ToInt32(CustomScreenHeight.Value);
            Configuration.DesktopWidth = Convert.ToInt32(CustomScreenWidth.Value);

            // ScreenResolutionOptions holds one entry per Dimension value but Custom, plus one
            // custom entry at the end once a size is set. When the counts match, a custom entry is
            // already present, so it is removed first. This keeps at most one custom entry, and
            // that entry stays last.
            if (EnumExtensions.GetDescriptions<Dimension>().Count == ScreenResolutionOptions.Count)
            {
                ScreenResolutionOptions.RemoveAt(ScreenResolutionOptions.Count - 1);
            }

            ScreenResolutionOptions.Add(CustomScreenResolutionString);
            // With 5 Dimension descriptions, the list now holds 4 presets plus the custom entry,
            // so the index is 4 and the setter stores (Dimension)5.
            SelectedScreenResolutionIndex = ScreenResolutionOptions.Count - 1;
            RaisePropertyChanged(() => ScreenResolutionOptions);

            // Runs after the values are read and stored, because clearing empties the fields the
            // stored size came from.
            ResetEditCustomResolutionMode();

            _dialogService.ShowAlert("Success", "Custom resolution settings have been set.", "Ok");
        }

        /// <summary>
        /// Also used directly by the cancel command, so cancelling collapses the editor and
        /// discards typed values without touching Configuration.
        /// </summary>
        private void ResetEditCustomResolutionMode()
        {
            CollapseUiInteraction.Raise();

            CustomScreenWidth.Clear();
            CustomScreenHeight.Clear();
        }

        private void ScreenResolutionValueChanged(object sender, PropertyChangedEventArgs args)
        {
            // nameof yields just "Value", so this matches a Value change on either the width or
            // the height object, since both are subscribed to this handler.
            if (args.PropertyName == nameof(CustomScreenHeight.Value))
            {
                ApplyCustomResolutionCommand.RaiseCanExecuteChanged();
            }
        }

        public override void Prepare(SettingsTabParam parameter)
        {
            // With no configuration the base Prepare is skipped too, leaving Configuration unset
            // and the list without a custom entry.
            if (parameter.Configuration == null)
            {
                return;
            }

            base.Prepare(parameter);

            // A zero in either dimension means no custom size is stored, so only the preset
            // entries are offered.
            if (Configuration.DesktopHeight != 0 && Configuration.DesktopWidth != 0)
            {
                ScreenResolutionOptions.Add(CustomScreenResolutionString);
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Subscribed here and removed in ViewDisappearing, so each appearance adds exactly one
            // handler and a hidden view does not keep refreshing the command.
            CustomScreenHeight.PropertyChanged += ScreenResolutionValueChanged;
            CustomScreenWidth.PropertyChanged += ScreenResolutionValueChanged;
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            CustomScreenHeight.PropertyChanged -= ScreenResolutionValueChanged;
            CustomScreenWidth.PropertyChanged -= ScreenResolutionValueChanged;
        }
    }
}
