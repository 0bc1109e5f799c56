using System;

namespace Domain
{
    /// <summary>
    /// A saved sign-in: the user's login, password and the one-time code that went with it.
    /// </summary>
    public class Credentials
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Mfa { get; set; }

        public DateTime CreatedAt { get; set; }
    }
}
