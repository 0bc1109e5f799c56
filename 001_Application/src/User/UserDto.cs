/*
 * Minimal user DTO; Map copies UserId and puts the model's UserName into Email.
 */
using System;
using Domain.User;

namespace Application.User
{
	public class UserDto
	{
		public Guid UserId { get; set; }
		public string Email { get; set; }
	}

	public static class UserMap
	{
		public static UserDto Map(this UserModel user)
		{
			return new UserDto
			{
				UserId = user.UserId,
				Email = user.UserName
			};
		}
	}
}
