/*
 * Backs the user profile region. It shows the signed-in user's name, display name and photo,
 * applies inverted branding colors, and offers sign-out and settings commands. Sign-out goes
 * through the login manager, and settings opens the settings shell.
 */
using Application;
using Application.Context;
using Application.Models;
using Application.PublishedApps.Models;
using MvvmCross.Commands;
using Presentation.Core.Services;
using Presentation.Core.Services.Branding;
using System.Threading.Tasks;
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.PostLogin
{
    public class UserProfileViewModel : BaseViewModel, IRegion
    {
        private readonly IBrandingDataProvider _brandingDataProvider;
        private readonly ILoginManagerService _loginManagerService;

        private bool _shouldUseInvertedColors;

        public UserProfileViewModel(IViewModelContext viewModelContext,
            IBrandingDataProvider brandingDataProvider,
            ILoginManagerService loginManagerService) : base(viewModelContext)
        {
            _brandingDataProvider = brandingDataProvider;
            _loginManagerService = loginManagerService;
            // User values are read from ApplicationContext once here; these are plain
            // auto-properties with no change notification, so later changes to the context are not
            // shown.
            UserName = ApplicationContext.Instance.UserName;
            Title = ApplicationContext.Instance.UserInfo.DisplayName;
            Photo = ApplicationContext.Instance.UserInfo.Photo;
            SingOutCommand = new MvxAsyncCommand(OnSingOutAsync);
            SettingsCommand = new MvxCommand(OnSettingsAsync);
        }

        public bool ShouldUseInvertedColors
        {
            get { return _shouldUseInvertedColors; }
            set { SetProperty(ref _shouldUseInvertedColors, value); }
        }

        public string Title { get; set; }

        public string UserName { get; set; }

        public byte[] Photo { get; set; }

        public IMvxCommand SingOutCommand { get; }

        public IMvxCommand SettingsCommand { get; }

        public bool IsPersonalUser
        {
            // Read on each access, so it reflects the current ApplicationRole.
            get { return ApplicationContext.Instance.ApplicationRole == ApplicationRoles.PersonalUser; }
        }

        /// <summary>
        /// MvxCommand takes a synchronous action, so this handler is async void and the command
        /// does not await the navigation.
        /// </summary>
        private async void OnSettingsAsync()
        {
            await NavigationService.Navigate<Settings.SettingsShellViewModel>();
        }

        private async Task OnSingOutAsync()
        {
            await _loginManagerService.LogOut(this);
        }

        public override async Task Initialize()
        {
            var branding = await _brandingDataProvider.GetBranding();

            // Inverted colors are applied only when branding is active and asks for them.
            if (branding.IsActive && branding.UseInvertedColorScheme)
            {
                ShouldUseInvertedColors = true;
            }
        }
    }
}
