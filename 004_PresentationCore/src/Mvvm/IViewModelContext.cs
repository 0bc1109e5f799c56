/*
 * Bundles the logger factory, navigation service and dialog service that a view model needs into
 * one dependency.
 */
using Microsoft.Extensions.Logging;
using Presentation.Core.Services;

namespace Presentation.Core.Mvvm
{
    public interface IViewModelContext
    {
        ILoggerFactory LoggerFactory { get; }
        INavigationService NavigationService { get; }
        IDialogService DialogService { get; }
    }
}
