/*
 * MvvmCross setup for the Mac app. InitializePrimary loads settings and logs before the base setup
 * runs, and InitializeFirstChance then fills the IoC container. Most services are registered
 * lazily and built on first resolve. Several objects are shared under two registrations: the
 * HttpClientProvider, Settings and NavigationService. The WindowsHolderService is created up
 * front, and CreateViewPresenter reads that same instance back from the container.
 */
using System;
using System.IO;
using Application;
using Application.CustomerDomain;
using Application.Helpers;
using Application.Machines.Services;
using Application.PublishedApps.Services;
using Application.Rdp;
using Application.Services;
using Application.Services.AzureAd;
using Application.Services.BrandingApi;
using Application.Services.Credentials;
using Application.Services.LoginApi;
using Application.Services.MachinesApi;
using Application.Services.RdpConfigurationApi;
using Application.Shortcut;
using Application.User;
using Common.Network;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Mac.Core;
using MvvmCross.Platforms.Mac.Presenters;
using Presentation.Core;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Services;
using Presentation.Mac.Services.ShortcutServices;

namespace Presentation.Mac
{
    /// <summary>
    /// Reads the settings, starts the logs, and registers the services of every layer, the
    /// presenter and the navigation service.
    /// </summary>
    public class Setup : MvxMacSetup<App>
    {
        /// <summary>
        /// Computed on each access: the per-user application-data folder plus a "FenleLio"
        /// subfolder, holding both the settings and the Logs folder.
        /// </summary>
        private static string AppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenleLio");

        public override void InitializePrimary()
        {
            // Runs before base.InitializePrimary, so AppSettings.BaseUrl is already loaded when
            // InitializeFirstChance reads it.
            AppSettings.SetupSettings(AppDataFolder, AppContext.BaseDirectory);
            LogHelper.SetupLogs(Path.Combine(AppDataFolder, "Logs"), "FenleLio", true);
            base.InitializePrimary();
        }

        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            // The base registrations come first, and the app's services are added after them.
            base.InitializeFirstChance(iocProvider);

            var httpClientProvider = new HttpClientProvider(AppSettings.BaseUrl);
            // One instance is registered under its own type and as ISessionManager, so code
            // resolving either gets the same session state.
            iocProvider.RegisterSingleton(httpClientProvider);
            iocProvider.RegisterSingleton<ISessionManager>(httpClientProvider);

            // Lazy registrations build each service, with its constructor dependencies, on first
            // resolve. Their order among themselves therefore does not matter, provided every
            // dependency is registered before anything resolves.
            iocProvider.LazyConstructAndRegisterSingleton<IApplicationIdService, ApplicationIdService>();
            iocProvider.LazyConstructAndRegisterSingleton<IRdpConfigurationApiService, RdpConfigurationApiService>();
            iocProvider.LazyConstructAndRegisterSingleton<IPublishedAppsService, PublishedAppsService>();
            iocProvider.LazyConstructAndRegisterSingleton<ICustomerDomainService, CustomerDomainService>();
            iocProvider.LazyConstructAndRegisterSingleton<IMachinesService, MachinesService>();
            iocProvider.LazyConstructAndRegisterSingleton<IUserService, UserService>();
            iocProvider.LazyConstructAndRegisterSingleton<IMachinesApiService, MachinesApiService>();
            iocProvider.LazyConstructAndRegisterSingleton<ITrustedDeviceApiService, TrustedDeviceApiService>();
            iocProvider.LazyConstructAndRegisterSingleton<ISetupMfaApiService, SetupMfaApiService>();
            iocProvider.LazyConstructAndRegisterSingleton<IResetMfaApiService, ResetMfaApiService>();
            iocProvider.LazyConstructAndRegisterSingleton<IPasswordManagementApiService, PasswordManagementApiService>();
            iocProvider.LazyConstructAndRegisterSingleton<ILoginApiService, LoginApiService>();
            iocProvider.LazyConstructAndRegisterSingleton<IBrandingApiService, BrandingApiService>();
            iocProvider.LazyConstructAndRegisterSingleton<ITrustedDeviceAuthenticationService, TrustedDeviceAuthenticationService>();
            iocProvider.LazyConstructAndRegisterSingleton<IAzureAdAuthenticationService, AzureAdAuthenticationService>();

            // Registered eagerly as a concrete type because CreateViewPresenter resolves exactly
            // this instance.
            iocProvider.RegisterSingleton(new WindowsHolderService());
            iocProvider.LazyConstructAndRegisterSingleton<IDialogService, MacDialogService>();
            iocProvider.LazyConstructAndRegisterSingleton<IUserDefaultsService, UserDefaultsService>();
            iocProvider.LazyConstructAndRegisterSingleton<IPlatformService, PlatformService>();
            iocProvider.LazyConstructAndRegisterSingleton<IEncryption, EncryptionMac>();
            iocProvider.LazyConstructAndRegisterSingleton<Settings, Settings>();
            // The factory resolves Settings, so ICredentialsManager and Settings yield the same
            // singleton object.
            iocProvider.RegisterSingleton<ICredentialsManager>(() => iocProvider.Resolve<Settings>());
            iocProvider.LazyConstructAndRegisterSingleton<IShortcutCredentialsService, ShortcutCredentialManager>();
            iocProvider.LazyConstructAndRegisterSingleton<IShortcutService, ShortcutFileManagementService>();
            iocProvider.LazyConstructAndRegisterSingleton<ITrustedDeviceService, TrustedDeviceService>();
            iocProvider.LazyConstructAndRegisterSingleton<IEnsureRdpClientService, EnsureRdpClientService>();
            iocProvider.LazyConstructAndRegisterSingleton<IRdpConnectorAdapter, RdpConnectorAdapter>();
            iocProvider.LazyConstructAndRegisterSingleton<IShortcutHandler, ShortcutHandler>();
        }

        protected override IMvxMacViewPresenter CreateViewPresenter()
        {
            // Uses the global IoC provider, which holds the WindowsHolderService registered in
            // InitializeFirstChance.
            return new CustomViewPresenter(ApplicationDelegate, MvvmCross.Mvx.IoCProvider.Resolve<WindowsHolderService>());
        }

        protected override void FillBindingNames(IMvxBindingNameRegistry registry)
        {
            // Makes Text the default bound property of FenleLioTextField, so a binding without For
            // targets Text.
            registry.AddOrOverwrite(typeof(FenleLioTextField), "Text");
        }

        protected override IMvxNavigationService InitializeNavigationService(IMvxIoCProvider iocProvider)
        {
            // Built once, with its dependencies from the container, then registered under both
            // navigation interfaces. Both therefore resolve to the same object that MvvmCross
            // receives as its navigation service.
            var navigationService = iocProvider.IoCConstruct<NavigationService>();
            iocProvider.RegisterSingleton<IMvxNavigationService>(navigationService);
            iocProvider.RegisterSingleton<INavigationService>(navigationService);
            return navigationService;
        }
    }
}
