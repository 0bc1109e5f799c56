/*
 * Its message names the given Roles value as text.
 */
using System;
using Common.Enums;

namespace Common.Exceptions
{
    public class InvalidRoleException : Exception
    {
        public InvalidRoleException(Roles roles) : base($"The role {roles} may not sign in.")
        {
        }
    }
}
