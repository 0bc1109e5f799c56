/*
 * Names the empty-page variant to show when a post-login view has nothing to display. None is
 * member zero, so a default EmptyPageType is None. Every other member names a specific cause of
 * the empty state.
 */
namespace Presentation.Core.ViewModels.PostLogin
{
    public enum EmptyPageType
    {
        None,
        NoApps,
        NoAppsAssignmentsOnWeb,
        NoDomainApps,
        NoAppsAssigned,
        NoWorkSpaceCustomerUser,
        NoWorkSpaceCustomerAdmin,
        NoSentryCustomerAdmin,
        NoDesktopsPersonalUser,
        NoDesktopsBusinessUser,
        NoMyDomainsSpAdminUser,
        NoCustomerDomainsSpAdminUser,
        NoSentrySpAdminUser,
        NoComputersAssigned,
        NoDomainDesktopsAndUsers,
        NoDomainDesktops,
        Generic,
        NoLicensPackageFound,
    }
}
