/*
 * Sets up the MvvmCross container for the core layer and names AppStart as the object that chooses
 * the first screen.
 */
using System.Linq;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Application.Services.Credentials;
using NLog;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.Services.Branding;

namespace Presentation.Core
{
    public class App: MvxApplication
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(App).FullName);
        
        public App()
        {
        }

        public override void Initialize()
        {
            // Each creatable type in the app's assembly whose name ends in "Service" is registered
            // under its interfaces and built once, on its first resolve.
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();
            
            FixIssueWithMvxCommand();
            // RegisterType, unlike the lazy singletons above, gives a new instance on every
            // resolve.
            Mvx.IoCProvider.RegisterType<IViewModelContext, ViewModelContext>();
            Mvx.IoCProvider.RegisterType<IBrandingDataProvider, BrandingDataProvider>();
            
            _logger.Info("App initialized");
            
            // AppStart is registered last, after everything its constructor needs is in the
            // container.
            RegisterCustomAppStart<AppStart>();
            
            _logger.Info("AppStart registered");
        }
        
        /// <summary>
        /// We need this code for correct viewModel instantiation from platform specific project
        /// </summary>
        private void FixIssueWithMvxCommand()
        {
            Mvx.IoCProvider.RegisterType<IMvxCommandHelper, MvxStrongCommandHelper>();
        }
    }
}
