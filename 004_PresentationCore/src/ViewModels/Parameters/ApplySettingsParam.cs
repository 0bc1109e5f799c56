/*
 * Bundles the data passed when navigating to apply settings: the saved settings state, the domains
 * with an RDP configuration, and flags for reset and own-settings mode.
 */
using Application.Dto;
using Domain.Rdp;

namespace Presentation.Core.ViewModels.Parameters
{    
    public class ApplySettingsParam
    {
        public SettingsSavedStateModel SavedState { get; set; }
        public string Title { get; set; }
        public System.Collections.Generic.List<DomainShortDataDto> Domains { get; set; }
        public RdpConfiguration Configuration { get; set; }
        public bool IsReset { get; set; }
        public bool IsMySettings { get; set; }
        public int InitialStateValue { get; set; }
    }
}
