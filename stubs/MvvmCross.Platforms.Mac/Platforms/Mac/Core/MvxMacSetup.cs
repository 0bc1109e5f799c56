// Stand-in for MvvmCross's Mac setup. InitializePrimary: a new IoC container, logging (ILoggerFactory), the messenger
// and a main-thread dispatcher over the NSApplication main loop. InitializeSecondary: InitializeFirstChance (the app's
// platform services), the presenter (CreateViewPresenter) and the view dispatcher, the view model loader, the binding
// names (FillBindingNames), the navigation service (InitializeNavigationService), then the app (CreateApp, registered
// as IMvxApplication, Initialize()) and InitializeLastChance. A Setup subclass overrides these hooks.
using System.Threading;
using AppKit;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Mac.Presenters;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Mac.Core
{
    public abstract class MvxMacSetup
    {
        private IMvxMacViewPresenter _presenter;

        protected INSApplicationDelegate ApplicationDelegate { get; private set; }

        protected IMvxMacViewPresenter Presenter => _presenter ??= CreateViewPresenter();

        // The main loop's context, for posting to the main thread from any thread.
        protected SynchronizationContext MainThreadContext { get; private set; }

        public virtual void PlatformInitialize(INSApplicationDelegate applicationDelegate)
        {
            ApplicationDelegate = applicationDelegate;
        }

        public virtual void InitializePrimary()
        {
            SynchronizationContext context = null;
            NSApplication.SharedApplication.InvokeOnMainThread(() => context = SynchronizationContext.Current);
            MainThreadContext = context;

            var iocProvider = InitializeIoC();
            iocProvider.RegisterSingleton(CreateLogFactory());
            RegisterDefaultSetupDependencies(iocProvider);
        }

        public virtual void InitializeSecondary()
        {
            var iocProvider = Mvx.IoCProvider;
            InitializeFirstChance(iocProvider);
            InitializeViewDispatcher(iocProvider);
            iocProvider.RegisterSingleton(CreateViewModelLoader(iocProvider));
            InitializeBindingBuilder(iocProvider);
            InitializeNavigationService(iocProvider);

            var app = CreateApp(iocProvider);
            iocProvider.RegisterSingleton(app);
            InitializeApp(app);
            InitializeLastChance(iocProvider);
        }

        protected virtual IMvxIoCProvider InitializeIoC() => MvxIoCProvider.Initialize();

        // By default warnings and errors go to standard error.
        protected virtual ILoggerProvider CreateLogProvider() => new MvxErrorLoggerProvider();

        protected virtual ILoggerFactory CreateLogFactory()
        {
            var factory = new LoggerFactory();
            var provider = CreateLogProvider();
            if (provider != null)
                factory.AddProvider(provider);
            return factory;
        }

        protected virtual void RegisterDefaultSetupDependencies(IMvxIoCProvider iocProvider)
        {
            iocProvider.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            var dispatcher = new MvxMainThreadDispatcher(MainThreadContext);
            iocProvider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(dispatcher);
            iocProvider.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
        }

        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
        }

        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
        }

        protected virtual IMvxMacViewPresenter CreateViewPresenter() => new MvxMacViewPresenter(ApplicationDelegate);

        protected virtual IMvxViewDispatcher CreateViewDispatcher() => new MvxViewDispatcher(Presenter, MainThreadContext);

        // The presenter (IMvxViewPresenter, IMvxMacViewPresenter) and the view dispatcher, which is also the
        // main-thread dispatcher from here on.
        protected virtual void InitializeViewDispatcher(IMvxIoCProvider iocProvider)
        {
            iocProvider.RegisterSingleton<IMvxMacViewCreator>(new MvxMacViewsContainer());
            iocProvider.RegisterSingleton(Presenter);
            iocProvider.RegisterSingleton<IMvxViewPresenter>(Presenter);
            var dispatcher = CreateViewDispatcher();
            iocProvider.RegisterSingleton(dispatcher);
            iocProvider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(dispatcher);
            iocProvider.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
        }

        protected virtual IMvxViewModelLoader CreateViewModelLoader(IMvxIoCProvider iocProvider) => new MvxViewModelLoader(iocProvider);

        protected virtual void InitializeBindingBuilder(IMvxIoCProvider iocProvider)
        {
            var registry = new MvxBindingNameRegistry();
            FillBindingNames(registry);
            iocProvider.RegisterSingleton<IMvxBindingNameRegistry>(registry);
        }

        // Default binding properties of the app's own controls, e.g. registry.AddOrOverwrite(typeof(MyField), "Text").
        protected virtual void FillBindingNames(IMvxBindingNameRegistry registry)
        {
        }

        protected virtual IMvxNavigationService InitializeNavigationService(IMvxIoCProvider iocProvider)
        {
            var navigationService = iocProvider.IoCConstruct<MvxNavigationService>();
            iocProvider.RegisterSingleton<IMvxNavigationService>(navigationService);
            return navigationService;
        }

        protected abstract IMvxApplication CreateApp(IMvxIoCProvider iocProvider);

        protected virtual void InitializeApp(IMvxApplication app) => app.Initialize();
    }

    public class MvxMacSetup<TApplication> : MvxMacSetup
        where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider) => iocProvider.IoCConstruct<TApplication>();
    }
}
