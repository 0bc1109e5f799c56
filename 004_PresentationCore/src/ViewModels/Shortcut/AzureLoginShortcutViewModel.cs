/*
 * Shows an Azure AD login step while a shortcut file is processed. Prepare stores the shared
 * shortcut context and the username, and appearing raises a branding interaction when branding is
 * active. The login command authenticates that username and, on success, marks the context as
 * logged in and closes with a successful result carrying the same context.
 */
using System.Threading.Tasks;
using Application.Context;
using Application.Models;
using Application.Services.AzureAd;
using Application.Shortcut;
using Domain.Shortcut;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.Shortcut
{
    public class AzureLoginShortcutViewModel : BaseViewModel<ExtendedShortcutProcessorContext, ShortcutViewModelResult>
    {
        private readonly IAzureAdAuthenticationService _azureAdAuthenticationService;
        
        private ExtendedShortcutProcessorContext _context;
        
        public string Login { get; private set; }
        public MvxInteraction<BrandingModel> ShouldUpdateUiInteraction { get; }

        public IMvxCommand AzureLoginCommand { get; }

        public AzureLoginShortcutViewModel(IViewModelContext viewModelContext,
                                   IAzureAdAuthenticationService azureAdAuthenticationService)
            : base(viewModelContext)
        {
            _azureAdAuthenticationService = azureAdAuthenticationService;
            ShouldUpdateUiInteraction = new MvxInteraction<BrandingModel>();
            AzureLoginCommand = new MvxAsyncCommand(AzureLoginAction);
        }
        
        private async Task AzureLoginAction()
        {
            try
            {
                // Uses the base token, which is cancelled when the view disappears. Any exception,
                // cancellation included, is caught with no action, so the view stays open and no
                // result is returned.
                await _azureAdAuthenticationService.AuthenticateAsync(_context.ShortcutData.Username, CancellationTokenSource.Token);
                _context.IsLoginPassed = true;
                await NavigationService.Close(this,
                    new ShortcutViewModelResult(true,  _context));
            }
            catch (System.Exception)
            {
                
            }
            
        }

        public override void Prepare(ExtendedShortcutProcessorContext context)
        {
            _context = context;
            
            Login = context.ShortcutData.Username;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Prepare must have run before the view appears, because _context is read here.
            if (_context.BrandingInfo.IsActive)
            {
                ShouldUpdateUiInteraction.Raise(_context.BrandingInfo);
            }
        }
    }
}
