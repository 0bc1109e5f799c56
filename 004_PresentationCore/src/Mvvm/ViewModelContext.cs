/*
 * Immutable bundle of the logger factory, navigation service and dialog service, handed to view
 * models as a single constructor dependency. The values are stored as passed and exposed only
 * through get-only properties.
 */
using Microsoft.Extensions.Logging;
using Presentation.Core.Services;

namespace Presentation.Core.Mvvm
{
    public class ViewModelContext : IViewModelContext
    {
        public ILoggerFactory LoggerFactory { get; }
        public INavigationService NavigationService { get; }

        public IDialogService DialogService { get; }

        public ViewModelContext(ILoggerFactory loggerFactory,
                                INavigationService navigationService,
                                IDialogService dialogService)
        {
            LoggerFactory = loggerFactory;
            NavigationService = navigationService;
            DialogService = dialogService;
        }
    }
}
