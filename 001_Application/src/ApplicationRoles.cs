/*
 * Names the user roles the application works with: service-provider, customer, corporate and
 * personal roles, plus Empty and ReadOnly entries.
 */
namespace Application
{
    public enum ApplicationRoles
    {
        SpAdmin,
        SpAdminNotActivated,
        SpTechAdmin,
        TechAdmin,
        SpTechUser,
        CustomerAdmin,
        CustomerUser,
        CorpAdmin,
        CorpTechAdmin,
        CorpTechUser,
        PersonalUser,
        FreePersonalUser,
        Empty,
        ReadOnly
    }
}
