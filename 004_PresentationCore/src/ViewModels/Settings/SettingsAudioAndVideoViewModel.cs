/*
 * Audio and video tab: each property reads and writes one field of the shared configuration and
 * raises its change, which the base class publishes. The two option lists give the picker texts,
 * and the index properties translate between picker positions and enum values.
 */
namespace Presentation.Core.ViewModels.Settings
{
    using System.Collections.Generic;
    using Domain.Rdp;
    using MvvmCross.Plugin.Messenger;
    using Presentation.Core.Helpers.Extensions;
    using Presentation.Core.Mvvm;

    public class SettingsAudioAndVideoViewModel : BaseSettingsTabViewModel
    {
        public SettingsAudioAndVideoViewModel(IViewModelContext viewModelContext, IMvxMessenger messenger)
            : base(viewModelContext, messenger)
        {
        }

        public List<string> SharedAudioOptions => EnumExtensions.GetDescriptions<SharedAudio>();

        public List<string> RedirectedVideoCompressionOptions => EnumExtensions.GetDescriptions<RedirectedVideoCompression>();

        public bool IsAudioCaptured
        {
            get => Configuration.IsAudioCaptured;
            set
            {
                // The value is written to the configuration before the change is raised, so the
                // published configuration already holds it.
                Configuration.IsAudioCaptured = value;
                RaisePropertyChanged(() => IsAudioCaptured);
            }
        }

        public int SharedAudioIndex
        {
            // Picker positions are one lower than the enum values: a stored SharedAudio of 2 shows
            // as index 1, and choosing index 0 stores value 1.
            get => (int)Configuration.SharedAudio - 1;
            set
            {
                Configuration.SharedAudio = (SharedAudio)(value + 1);
                RaisePropertyChanged(() => SharedAudioIndex);
            }
        }

        public bool IsRedirectedVideoEncoded
        {
            get => Configuration.IsRedirectedVideoEncoded;
            set
            {
                Configuration.IsRedirectedVideoEncoded = value;
                RaisePropertyChanged(() => IsRedirectedVideoEncoded);
            }
        }

        public int RedirectedVideoCompressionIndex
        {
            // Unlike SharedAudioIndex, this maps with no offset: index 0 stores enum value 0.
            get => (int)Configuration.RedirectedVideoCompression;
            set
            {
                Configuration.RedirectedVideoCompression = (RedirectedVideoCompression)value;
                RaisePropertyChanged(() => RedirectedVideoCompressionIndex);
            }
        }

        public bool IsVideoPlaybackMode
        {
            get => Configuration.IsVideoPlaybackMode;
            set
            {
                Configuration.IsVideoPlaybackMode = value;
                RaisePropertyChanged(() => IsVideoPlaybackMode);
            }
        }
    }
}
