/*
 * Display tab: every property is a straight pass-through to one field of the shared configuration,
 * assigning the value first and then raising the change, which the base class publishes with the
 * whole configuration. No property depends on another and no value is converted.
 */
namespace Presentation.Core.ViewModels.Settings
{
    using MvvmCross.Plugin.Messenger;
    using Presentation.Core.Mvvm;

    public class SettingsDisplayViewModel : BaseSettingsTabViewModel
    {
        public SettingsDisplayViewModel(IViewModelContext viewModelContext, IMvxMessenger messenger)
            : base(viewModelContext, messenger)
        {
        }

        #region Session

        /// <summary>
        /// The regions only group the properties; the bound names often differ from the
        /// configuration fields, as with this one and IsDynamicResolution.
        /// </summary>
        public bool DynamicSessionResolution
        {
            get => Configuration.IsDynamicResolution;
            set
            {
                Configuration.IsDynamicResolution = value;
                RaisePropertyChanged(() => DynamicSessionResolution);
            }
        }

        #endregion

        #region Experience

        public bool AllowFontSmoothing
        {
            // Stored in IsHighQualityFonts; the lambda names the view-model property, so the
            // change notice carries the binding name, not the field name.
            get => Configuration.IsHighQualityFonts;
            set
            {
                Configuration.IsHighQualityFonts = value;
                RaisePropertyChanged(() => AllowFontSmoothing);
            }
        }

        public bool DisableWallpaper
        {
            // The Disable properties keep their polarity: true is stored as true, meaning the
            // feature is off.
            get => Configuration.DisableWallpaper;
            set
            {
                Configuration.DisableWallpaper = value;
                RaisePropertyChanged(() => DisableWallpaper);
            }
        }

        public bool DisableMenuAndWindowAnimation
        {
            // Wraps DisableMenuAnimation; the single flag covers both menu and window animation.
            get => Configuration.DisableMenuAnimation;
            set
            {
                Configuration.DisableMenuAnimation = value;
                RaisePropertyChanged(() => DisableMenuAndWindowAnimation);
            }
        }

        public bool DisableThemes
        {
            get => Configuration.DisableThemes;
            set
            {
                Configuration.DisableThemes = value;
                RaisePropertyChanged(() => DisableThemes);
            }
        }

        public bool DisableFullWindowDrag
        {
            get => Configuration.DisableFullWindowDrag;
            set
            {
                Configuration.DisableFullWindowDrag = value;
                RaisePropertyChanged(() => DisableFullWindowDrag);
            }
        }

        #endregion

        #region Connection Bar

        public bool DisplayConnectionBar
        {
            // This flag and the pin flag below are stored independently; turning the bar off does
            // not clear the pin setting.
            get => Configuration.IsConnectionBarVisible;
            set
            {
                Configuration.IsConnectionBarVisible = value;
                RaisePropertyChanged(() => DisplayConnectionBar);
            }
        }

        public bool PinConnectionBarWhenInFullScreenMode
        {
            get => Configuration.IsConnectionBarPinned;
            set
            {
                Configuration.IsConnectionBarPinned = value;
                RaisePropertyChanged(() => PinConnectionBarWhenInFullScreenMode);
            }
        }

        #endregion

        #region Desktop Background

        public bool AllowDesktopComposition
        {
            // Both desktop-background flags are independent booleans, and neither setter touches
            // the other.
            get => Configuration.IsDesktopComposition;
            set
            {
                Configuration.IsDesktopComposition = value;
                RaisePropertyChanged(() => AllowDesktopComposition);
            }
        }

        public bool ScaleLocalWindowContent
        {
            get => Configuration.IsWindowContentScaled;
            set
            {
                Configuration.IsWindowContentScaled = value;
                RaisePropertyChanged(() => ScaleLocalWindowContent);
            }
        }

        #endregion

        #region Client Cursor

        public bool DisableCursorSetting
        {
            // The property name is singular while the configuration field is
            // DisableCursorSettings.
            get => Configuration.DisableCursorSettings;
            set
            {
                Configuration.DisableCursorSettings = value;
                RaisePropertyChanged(() => DisableCursorSetting);
            }
        }

        #endregion

        #region DirectX rendering

        public bool EnableDirectXRendering
        {
            // Stored in IsDirectXRendering with no check of other display settings.
            get => Configuration.IsDirectXRendering;
            set
            {
                Configuration.IsDirectXRendering = value;
                RaisePropertyChanged(() => EnableDirectXRendering);
            }
        }

        #endregion
    }
}
