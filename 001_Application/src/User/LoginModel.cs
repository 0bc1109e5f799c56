/*
 * Login input; ShouldDropRememberMe defaults to true, so login without remember-me clears saved
 * credentials.
 */
using System;

namespace Application.User
{
	public class LoginModel
	{
		public Guid UserId { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string UserMfa { get; set; }
		public bool RememberMe { get; set; }
		public bool ShouldDropRememberMe { get; set; } = true;
	}
}
