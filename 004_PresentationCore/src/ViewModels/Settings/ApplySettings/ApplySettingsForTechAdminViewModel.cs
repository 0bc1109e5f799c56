/*
 * Saves the configuration from the navigation parameters to the selected domains, then shows a
 * success toast and calls OnCancel(true). Saving is allowed once at least one domain index is
 * selected.
 */
using MvvmCross.Commands;
using Presentation.Core.Mvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using Application.Services.RdpConfigurationApi;
using Presentation.Core.Services;

namespace Presentation.Core.ViewModels.Settings.ApplySettings
{
    public class ApplySettingsForTechAdminViewModel : BaseApplySettingsViewModel
    {
        private static readonly string DialogMessage = "Settings saved for the selected domain";

        /// <summary>
        /// The field is enabled only when there is more than one domain option. With zero or one
        /// option it stays disabled.
        /// </summary>
        public bool ShouldEnableField => DomainsOptions.Count > 1;

        public ApplySettingsForTechAdminViewModel(IViewModelContext viewModelContext, IRdpConfigurationApiService rdpConfigurationApiService) : base(viewModelContext, rdpConfigurationApiService)
        {
        }

        protected override async Task OnSave()
        {
            await RdpConfigurationApiService.UpdateDomainsRdpConfigurationAsync(NavigationParameters.Configuration, SelectedDomains);
            DialogService.ShowToast(DialogMessage, ToastTypeEnum.Success);
            await OnCancel(true);
        }

        protected override bool CanSave()
        {
            return SelectedDomainsIndexes.Any();
        }
    }
}
