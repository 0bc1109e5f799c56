/*
 * Bit-flag user roles: each single role is a distinct power of two, and the composite members are
 * unions of them, so role sets combine with | and test with &.
 */
using System;

namespace Common.Enums
{
    [Flags]
    public enum Roles
    {
        none = 0,
        fenlelioadmin = 1,
        mspadmin = 2,
        SpTechAdmin = 4,
        SpUser = 8,
        msptechnician = 16,
        spadminnotactivated = 32,
        noncorporateuser = 64,
        CustomerAdmin = 128,
        CustomerUser = 256,
        PersonalUser = 512,
        FreePersonalUser = 1024,
        MspRelAdmin = 2048,

        NotValidRoles = spadminnotactivated | noncorporateuser,
        AdminRoles = mspadmin | SpTechAdmin | msptechnician | spadminnotactivated | CustomerAdmin,
        PersonalRoles = PersonalUser | FreePersonalUser,
        CustomerRoles = CustomerAdmin | CustomerUser,

        NoFiltersRoles = msptechnician | CustomerRoles | PersonalRoles,
        OnPremisesRoles = SpTechAdmin | msptechnician | CustomerAdmin | CustomerUser,

        /// <summary>
        /// 511 is the sum of the flags 1 through 256, so it excludes PersonalUser, FreePersonalUser
        /// and MspRelAdmin.
        /// </summary>
        AllRoles = 511,
    }

}
