/*
 * Tests of the application layer that need no running program, run one at a time because the
 * assembly-wide CollectionBehavior turns off parallel tests. The container test first registers
 * what the Windows connector host supplies: an HTTP provider, a credentials manager that reports
 * no user and a connector that does nothing. It then lets DependencyRegistrar add its services and
 * resolves each registration it added. The role test writes to the shared ApplicationContext
 * singleton and flushes it at the end. The helper test checks the extension methods on Roles and
 * DomainOrigin directly.
 */
using System;
using System.Linq;
using Application;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Application.Rdp;
using Application.Services.Credentials;
using Common.Enums;
using Common.Network;
using Domain.Rdp;
using FenleLio.WindowsConnector.Infrastructure;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenleLio.Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// Every read returns false or null and every write is dropped, so services built on it
        /// find no stored user, installation id or token cache.
        /// </summary>
        private class NoCredentials : ICredentialsManager
        {
            public bool UserCredentialsExists() => false;
            public Domain.Credentials GetUserCredentials() => null;
            public Domain.Credentials GetCredentialsForUser(string userName) => null;
            public void SetUserCredentials(Domain.Credentials credentials) { }
            public void RemoveUserCredentials() { }
            public void SetInstallationId(string id) { }
            public string GetInstallationId() => null;
            public void SetAzureAdTokenCache(byte[] cache) { }
            public byte[] GetAzureAdTokenCache() => null;
        }

        /// <summary>
        /// Completes at once without connecting to anything.
        /// </summary>
        private class NoConnector : IRdpConnectorAdapter
        {
            public System.Threading.Tasks.Task EstablishConnectionAsync(RdpConnectionParameters connectionParameters) => System.Threading.Tasks.Task.CompletedTask;
        }

        [Fact]
        public void DependencyRegistrar_LetsUnityResolveEveryRegisteredService()
        {
            var container = new UnityContainer();
            // What the Windows connector's program hands in beside the registrar.
            var provider = new HttpClientProvider("http://127.0.0.1:1/");
            // The one provider instance is registered twice, under its own type and as
            // ISessionManager, so both resolve to the same object.
            container.RegisterInstance(provider);
            container.RegisterInstance<ISessionManager>(provider);
            container.RegisterInstance<ICredentialsManager>(new NoCredentials());
            container.RegisterInstance<IRdpConnectorAdapter>(new NoConnector());

            DependencyRegistrar.RegisterDependencies(container);

            var registered = container.Registrations
                .Where(registration => registration.MappedToType.Namespace.StartsWith("Application") || registration.MappedToType.Namespace.StartsWith("TG."))
                .ToList();
            // Fourteen is the number of such registrations the registrar is expected to add, so
            // adding or removing one there means changing this count.
            Assert.Equal(14, registered.Count);
            foreach (var registration in registered)
                Assert.IsAssignableFrom(registration.RegisteredType, container.Resolve(registration.RegisteredType));
        }

        [Fact]
        public void ApplicationRole_FollowsRoleAndSpApproval()
        {
            // ApplicationContext is a process-wide singleton, and the Flush at the end leaves it
            // cleared for the other tests.
            var context = ApplicationContext.Instance;
            // ApplicationRole is derived from both UserRole and UserInfo. With approval, mspadmin
            // gives SpAdmin and msptechnician gives TechAdmin. Without approval they give
            // CorpAdmin and CorpTechUser.
            context.UserInfo = new UserInfoDto { SpApplicationWasApproved = true, CanHaveCustomerElements = true };

            context.UserRole = Roles.mspadmin;
            Assert.Equal(ApplicationRoles.SpAdmin, context.ApplicationRole);
            context.UserRole = Roles.msptechnician;
            Assert.Equal(ApplicationRoles.TechAdmin, context.ApplicationRole);
            context.UserRole = Roles.CustomerUser;
            Assert.Equal(ApplicationRoles.CustomerUser, context.ApplicationRole);

            context.UserInfo = new UserInfoDto { SpApplicationWasApproved = false };
            context.UserRole = Roles.mspadmin;
            Assert.Equal(ApplicationRoles.CorpAdmin, context.ApplicationRole);
            context.UserRole = Roles.msptechnician;
            Assert.Equal(ApplicationRoles.CorpTechUser, context.ApplicationRole);
            context.Flush();
        }

        [Fact]
        public void RolesHelper_TellsUserKinds()
        {
            Assert.True(Roles.msptechnician.IsTechRole());
            // A value holding several flags at once still counts as a tech role.
            Assert.True((Roles.mspadmin | Roles.SpTechAdmin).IsTechRole());
            Assert.False(Roles.CustomerAdmin.IsTechRole());

            Assert.True(Roles.PersonalUser.IsPersonalUser());
            Assert.False(Roles.CustomerUser.IsPersonalUser());

            Assert.True(Roles.mspadmin.IsRegisteredAdmin());
            // SpTechAdmin passes IsTechRole above but is not a registered admin.
            Assert.False(Roles.SpTechAdmin.IsRegisteredAdmin());

            // AD_AAD counts as both an Azure user and an on-premise user.
            Assert.True(RolesHelper.IsAzureUser(DomainOrigin.AD_AAD));
            Assert.True(RolesHelper.IsOnPremiseUser(DomainOrigin.AD_AAD));
            Assert.False(RolesHelper.IsAzureUser(DomainOrigin.OnPremise));
        }
    }
}
