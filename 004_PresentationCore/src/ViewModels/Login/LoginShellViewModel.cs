/*
 * Hosts the login shell: Initialize loads branding data, and NavigateAndUpdateUi hands that
 * branding to the view through an interaction before starting sign-in and the navigation that
 * follows it. If branding cannot be loaded, the shell is replaced by the modal login carrying the
 * error message, and the exception is rethrown. The branding-item command opens a link only when
 * it matches one of the branding's contact links, and it logs any failure instead of throwing.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Application.Models;
using Application.Services;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.Services.Branding;

namespace Presentation.Core.ViewModels.Login
{
    public class LoginShellViewModel : BaseViewModel
    {
        private readonly ILoginManagerService _loginManagerService;
        private readonly IBrandingDataProvider _brandingDataProvider;
        private readonly IPlatformService _platformService;

        /// <summary>
        /// Null until Initialize loads it; both the click command and NavigateAndUpdateUi read it.
        /// </summary>
        private BrandingModel _brandingModel;

        public ICommand BrandingItemClickCommand { get; }

        /// <summary>
        /// Lets the view receive the branding model and update its appearance when navigation
        /// starts.
        /// </summary>
        public MvxInteraction<BrandingModel> ShouldUpdateUiInteraction { get; } = new MvxInteraction<BrandingModel>();

        public LoginShellViewModel(IViewModelContext viewModelContext,
                                   ILoginManagerService loginManagerService,
                                   IBrandingDataProvider brandingDataProvider,
                                   IPlatformService platformService)
            : base(viewModelContext)
        {
            _loginManagerService = loginManagerService;
            _brandingDataProvider = brandingDataProvider;
            _platformService = platformService;
            BrandingItemClickCommand = new MvxCommand<string>(BrandingItemClickExecute);
            Log.LogInformation("Initialized");
        }

        private void BrandingItemClickExecute(string url)
        {
            try
            {
                // Only a URL equal to one of the five contact links is opened, e.g. a string
                // matching Website opens and any other string is ignored; a null branding model or
                // ContactInformation throws and is only logged.
                if (url == _brandingModel.ContactInformation.Website ||
                    url == _brandingModel.ContactInformation.FacebookLink ||
                    url == _brandingModel.ContactInformation.TwitterLink ||
                    url == _brandingModel.ContactInformation.YoutubeLink ||
                    url == _brandingModel.ContactInformation.LinkedinLink)
                {
                    // Needed because an empty or null url can equal an unset contact link and pass
                    // the match above.
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        _platformService.OpenURL(url);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, string.Empty);
            }
        }

        /// <summary>
        ///     Make raising interaction and start navigation flow.
        /// </summary>
        public async Task NavigateAndUpdateUi()
        {
            // Raised before sign-in so the view applies the branding first; it passes whatever
            // Initialize stored, null if nothing was loaded.
            ShouldUpdateUiInteraction.Raise(_brandingModel);
            await TryInvokeAsync(() => _loginManagerService.SigninAndProcessNavigation());
        }

        /// <summary>
        /// Loads the branding when the view model is initialized.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                _brandingModel = await _brandingDataProvider.GetBranding();
            }
            catch (Exception e)
            {
                // Closes this shell and opens the modal login, showing the load error's message as
                // an error.
                await NavigationService.NavigateAndCloseCurrent<ModalLoginViewModel, ModalLoginParameterModel>(this, new ModalLoginParameterModel
                {
                    Message = e.Message,
                    MessageType = ToastTypeEnum.Error,
                });
                // Rethrown after navigating, so the caller of Initialize still sees the failure.
                throw;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            Log.LogInformation("Appeared");
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            Log.LogInformation("Disappeared");
        }
    }
}
