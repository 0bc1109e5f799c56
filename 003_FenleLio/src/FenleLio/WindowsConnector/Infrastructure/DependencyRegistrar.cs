/*
 * Maps each application service interface to its concrete implementation in a Unity container, so
 * that later resolves of those interfaces build these classes with their constructor dependencies
 * filled from the same container.
 */
using Application;
using Application.CustomerDomain;
using Application.Machines.Services;
using Application.PublishedApps.Services;
using Application.Services.BrandingApi;
using Application.Services.LoginApi;
using Application.Services.MachinesApi;
using Application.Services.RdpConfigurationApi;
using Application.User;
using TG.Connector.Application.Rdp.RdpFile;
using Unity;

namespace FenleLio.WindowsConnector.Infrastructure
{
    public static class DependencyRegistrar
    {
        /// <summary>
        /// Must run before anything resolves these interfaces; RegisterType without a lifetime
        /// manager uses Unity's default transient lifetime, so every resolve creates a new instance
        /// instead of sharing one.
        /// </summary>
        public static void RegisterDependencies(IUnityContainer container)
        {
            container.RegisterType<IApplicationIdService, ApplicationIdService>();
            container.RegisterType<IRdpFileTemplateExtractionService, RdpFileTemplateExtractionService>();
            container.RegisterType<IRdpConfigurationApiService, RdpConfigurationApiService>();
            container.RegisterType<IPublishedAppsService, PublishedAppsService>();
            container.RegisterType<ICustomerDomainService, CustomerDomainService>();
            container.RegisterType<IMachinesService, MachinesService>();
            container.RegisterType<IUserService, UserService>();
            container.RegisterType<IMachinesApiService, MachinesApiService>();
            container.RegisterType<ITrustedDeviceApiService, TrustedDeviceApiService>();
            container.RegisterType<ISetupMfaApiService, SetupMfaApiService>();
            container.RegisterType<IResetMfaApiService, ResetMfaApiService>();
            container.RegisterType<IPasswordManagementApiService, PasswordManagementApiService>();
            // The order of these calls carries no meaning, because each adds an independent
            // interface-to-type mapping.
            container.RegisterType<ILoginApiService, LoginApiService>();
            container.RegisterType<IBrandingApiService, BrandingApiService>();
        }
    }
}
