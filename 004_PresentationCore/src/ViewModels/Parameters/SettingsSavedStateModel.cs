/*
 * Keeps a settings screen's state between visits: the hash of the original configuration for
 * detecting edits, the chosen domain and tab, and each domain's RDP configuration.
 */
using System;
using System.Collections.Generic;
using Application.Dto;
using Domain.Rdp;
using MvvmCross.ViewModels;

namespace Presentation.Core.ViewModels.Parameters
{
    public class SettingsSavedStateModel
    {
        public int OriginalRdpConfigurationHash { get; set; }
        public bool IsUserAdmin { get; set; }
        public bool WasChanged { get; set; }
        public int SelectedDomainIndex { get; set; }
        public Type ActiveTab { get; set; }
        /// <summary>
        /// Lookups depend on DomainShortDataDto's equality, since it is the key type.
        /// </summary>
        public Dictionary<DomainShortDataDto, RdpConfiguration> DomainConfigurationCollection { get; set; }
    }
}
