/*
 * Carries an RDP configuration and, optionally, a selected domain to a settings tab; the
 * one-argument constructor leaves SelectedDomain null.
 */
using Application.Dto;
using Domain.Rdp;

namespace Presentation.Core.ViewModels.Parameters
{
    public class SettingsTabParam
    {
        public RdpConfiguration Configuration { get; set; }
        public DomainShortDataDto SelectedDomain { get; set; }

        public SettingsTabParam(RdpConfiguration configuration)
        {
            Configuration = configuration;
        }

        public SettingsTabParam(RdpConfiguration configuration, DomainShortDataDto selectedDomain) : this(configuration)
        {
            SelectedDomain = selectedDomain;
        }
    }
}
