/*
 * Lets the user apply a configuration received through navigation to their own settings, to the
 * selected domains, or to both, and then either saves it or resets it. Prepare seeds the two
 * checkboxes from IsMySettings. Each checkbox setter re-evaluates SaveCommand through CanSave.
 * OnSave collects deferred update calls, target ids and a message template, then runs the reset or
 * the updates and shows one toast built from the template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Application.Dto;
using Application.Services.RdpConfigurationApi;
using MvvmCross.Commands;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.Settings.ApplySettings
{
    public class ApplySettingsViewModel : BaseApplySettingsViewModel
    {
        private string _title;
        private bool _isApplyToMyself;
        private bool _isApplyToSelectedDomains;

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public bool IsApplyToMyself
        {
            get => _isApplyToMyself;
            set
            {
                SetProperty(ref _isApplyToMyself, value);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }
        public bool IsApplyToSelectedDomains
        {
            get => _isApplyToSelectedDomains;
            set
            {
                SetProperty(ref _isApplyToSelectedDomains, value);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public ApplySettingsViewModel(IViewModelContext viewModelContext, IRdpConfigurationApiService rdpConfigurationApiService) : base(viewModelContext, rdpConfigurationApiService)
        {
        }

        protected override Task OnSave()
        {
            return TryInvokeAsync(async () =>
            {
                var message = string.Empty;
                var userIdCollection = new List<Guid>();
                var updateRdpSettingsOperations = new List<Func<Task>>();
                // Domains count only when the flag is set and the index collection is non-null and
                // non-empty, so an empty selection is handled the same as applying to no domain.
                var applyToSelectedDomains = IsApplyToSelectedDomains && SelectedDomainsIndexes != null && SelectedDomainsIndexes.Any();
                if (IsApplyToMyself)
                {
                    updateRdpSettingsOperations.Add(() => RdpConfigurationApiService.UpdateUserRdpConfigurationAsync(NavigationParameters.Configuration));
                    // First() throws if Domains is empty. The first entry supplies the id used for
                    // the user's own settings.
                    userIdCollection.Add(NavigationParameters.Domains.First().UserId);
                    message = "Settings {0}";
                }

                if (applyToSelectedDomains)
                {
                    updateRdpSettingsOperations.Add(() => RdpConfigurationApiService.UpdateDomainsRdpConfigurationAsync(NavigationParameters.Configuration, SelectedDomains));
                    userIdCollection.AddRange(SelectedDomains);
                    message = "Settings {0} for the selected domain";
                }

                // The combined message overrides both single-target templates. For example, both
                // targets with IsReset false gives "Settings saved for myself and selected
                // domains".
                if (IsApplyToMyself && applyToSelectedDomains)
                {
                    message = "Settings {0} for myself and selected domains";
                }

                // On reset the queued update delegates are never invoked. Only the collected ids
                // are sent to the reset call.
                if (NavigationParameters.IsReset)
                {
                    await RdpConfigurationApiService.ResetRdpConfigurationAsync(userIdCollection);
                    message = string.Format(message, "reset");
                }
                else
                {
                    // The chosen updates start together and are awaited as a group. With an empty
                    // list, WhenAll completes at once.
                    await Task.WhenAll(updateRdpSettingsOperations.Select(x => x()));
                    message = string.Format(message, "saved");
                }

                DialogService.ShowToast(message, ToastTypeEnum.Success);
                await OnCancel(true);
            });
        }

        protected override bool CanSave()
        {
            return IsApplyToMyself
                   || (IsApplyToSelectedDomains && SelectedDomainsIndexes != null && SelectedDomainsIndexes.Any());
        }

        public override void Prepare(ApplySettingsParam parameter)
        {
            if (parameter == null)
            {
                return;
            }

            base.Prepare(parameter);
            Title = NavigationParameters.Title;
            // The backing fields are assigned directly, so neither setter runs and no property or
            // CanExecute notification is raised here. The opposite default targets domains when
            // the settings are not the user's own.
            _isApplyToMyself = NavigationParameters.IsMySettings;
            _isApplyToSelectedDomains = !NavigationParameters.IsMySettings;
        }
    }
}
