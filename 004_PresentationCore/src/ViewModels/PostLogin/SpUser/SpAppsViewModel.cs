/*
 * Reuses the customer apps view model, with the same dependencies, for SP users and changes only
 * what going back does.
 */
using System.Threading.Tasks;
using Application.PublishedApps.Services;
using Application.Rdp;
using Application.Services;
using Application.Shortcut;
using MvvmCross.Plugin.Messenger;
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.PostLogin.SpUser
{
    public class SpAppsViewModel : CustomerUser.CustomerAppsViewModel
    {
        public SpAppsViewModel(IViewModelContext viewModelContext,
                                 IRdpConnectionService connectionService,
                                 IMvxMessenger messenger,
                                 IPlatformService platformService,
                                 IPublishedAppsService publishedAppsService,
                                 IShortcutService shortcutService)
         : base(viewModelContext, connectionService, messenger, platformService, publishedAppsService, shortcutService)
        {
        }

        /// <summary>
        /// Back closes this view model through the navigation service instead of using the base
        /// class's back handling.
        /// </summary>
        protected override Task OnBack()
        {
            return NavigationService.Close(this);
        }
    }
}
