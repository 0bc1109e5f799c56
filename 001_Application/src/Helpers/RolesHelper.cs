/*
 * Role checks on the Roles and DomainOrigin flag enums and the ApplicationRoles value. Most are
 * bit tests that differ in kind: some accept any shared flag, some need an exact value, and one
 * needs a subset of TechRoles. CheckIfUserAdminAsync instead reads the current role from the
 * global ApplicationContext. For technician roles it asks the RDP configuration API whether
 * matching customer domains exist.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using Application.Services.RdpConfigurationApi;
using Common.Enums;

namespace Application.Helpers
{
    public static class RolesHelper
    {
        /// <summary>
        /// Combined technician flags used by CanViewCustomerMachines and IsTechRole; this is a
        /// mutable static field.
        /// </summary>
        public static Roles TechRoles = Roles.msptechnician | Roles.MspRelAdmin | Roles.SpTechAdmin;
        
        public static bool IsMspAdmin(Roles roles)
        {
            return roles.HasFlag(Roles.mspadmin);
        }

        public static bool CanNavigateToAppsFromWelcomePage(ApplicationRoles applicationRoles)
        {
            return applicationRoles == ApplicationRoles.CustomerUser ||
                   applicationRoles == ApplicationRoles.Empty ||
                   applicationRoles == ApplicationRoles.SpTechUser ||
                   applicationRoles == ApplicationRoles.CorpAdmin ||
                   applicationRoles == ApplicationRoles.CorpTechUser ||
                   applicationRoles == ApplicationRoles.TechAdmin ||
                   applicationRoles == ApplicationRoles.CustomerAdmin;
        }

        public static bool CanViewCustomerMachines(Roles userRole)
        {
            // HasFlag here asks whether every flag in userRole is also in TechRoles. msptechnician
            // alone passes, msptechnician combined with mspadmin fails, and zero passes.
            return TechRoles.HasFlag(userRole);
        }

        public static bool IsAzureUser(DomainOrigin domainOrigin)
        {
            return domainOrigin.HasFlag(DomainOrigin.Azure);
        }

        public static bool IsOnPremiseUser(DomainOrigin domainOrigin)
        {
            return domainOrigin.HasFlag(DomainOrigin.OnPremise);
        }

        public static bool IsPersonalUser(this Roles role)
        {
            // True when any personal flag is set, even alongside other roles.
            return (role & Roles.PersonalRoles) != 0;
        }

        public static bool IsRegisteredAdmin(this Roles role)
        {
            // Exact comparison, so a value combining either admin flag with another flag returns
            // false.
            return role == Roles.fenlelioadmin || role == Roles.mspadmin;
        }

        public static bool IsTechRole(this Roles role)
        {
            return (role & TechRoles) != 0;
        }

        public static async Task<bool> CheckIfUserAdminAsync(IRdpConfigurationApiService rdpConfigurationApiService,
            Guid? domainId = null, System.Threading.CancellationToken cancellationToken = default)
        {
            var appRole = ApplicationContext.Instance.ApplicationRole;

            // These application roles count as admins outright, with no API call and whatever
            // domainId holds.
            if (appRole == ApplicationRoles.SpAdmin ||
                appRole == ApplicationRoles.CorpAdmin ||
                appRole == ApplicationRoles.CorpTechAdmin ||
                appRole == ApplicationRoles.SpTechAdmin ||
                appRole == ApplicationRoles.SpAdminNotActivated ||
                appRole == ApplicationRoles.CustomerAdmin)
            {
                return true;
            }
            
            if (appRole == ApplicationRoles.TechAdmin ||
                appRole == ApplicationRoles.SpTechUser ||
                appRole == ApplicationRoles.CorpTechUser)
            {
                try
                {
                    // With no domainId, any returned customer domain counts; otherwise one must
                    // match it. Any failure, cancellation included, yields false instead of an
                    // exception.
                    return (await rdpConfigurationApiService.GetCustomerDomainsAsync(cancellationToken)
                            .ConfigureAwait(false))
                        .Any(t => !domainId.HasValue || t.DomainId == domainId.Value);
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }
    }
}
