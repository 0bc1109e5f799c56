/*
 * Holds the signed-in user's id and name; role and login state change only through SetRole and
 * LoginUser, and nothing here sets IsLoggedIn back to false.
 */
using System;
using Common.Enums;

namespace Domain.User
{
    /// <summary>
    /// The signed-in user.
    /// </summary>
    public class UserModel
    {
        public Guid UserId { get; set; }

        public string UserName { get; set; }

        public Roles Role { get; private set; }

        public bool IsLoggedIn { get; private set; }

        public void SetRole(Roles role)
        {
            Role = role;
        }

        public void LoginUser()
        {
            IsLoggedIn = true;
        }
    }
}
