using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Application.Models;
using Application.Services.Credentials;
using Application.Services.LoginApi;
using Common.Enums;
using Common.Exceptions;
using Common.Network;
using Domain;
using Domain.User;
using NLog;

namespace Application.User
{
	/// <summary>
	///     User Service covers all operations connected to user flow
	/// </summary>
	public class UserService : IUserService
	{
		private readonly HttpClientProvider _httpClientProvider;
		private readonly ICredentialsManager _credentialsManager;
		private readonly ILoginApiService _loginApiService;
		private readonly ISessionManager _sessionManager;

		public UserService(ILoginApiService loginApiService,
			ICredentialsManager credentialsManager, HttpClientProvider clientProvider, Common.Network.ISessionManager sessionManager)
		{
			_loginApiService = loginApiService;
			_credentialsManager = credentialsManager;
			_sessionManager = sessionManager;
			_httpClientProvider = clientProvider;
		}

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		///     Performs user authorization
		/// </summary>
		/// <param name="model">User model: <c>UserId</c>, <c>UserName</c>, <c>Password</c> and <c>MFA</c></param>
		/// <returns>User model if authorization complete successfully.</returns>
		/// <exception cref="ApiResponseException">Request to API failed</exception>
        /// <exception cref="NotValidUserInputException">Wrong username, password or mfa code.</exception>
		public async Task<UserModel> LoginUserAsync(LoginModel model, CancellationToken cancellationToken = default)
		{
			// Only ApiResponseException is turned into a user-input error; the result checks below
			// throw their own exception types and pass through unchanged.
			try
			{
				var result = await _loginApiService.AuthenticateUserAsync(model.UserName, model.Password,
					model.UserMfa, cancellationToken);
				// Throws before any state is changed, so a rejected sign-in leaves the context and
				// stored credentials untouched.
				HandleAuthenticationResults(result);

				var user = new UserModel
				{
					UserId = model.UserId,
					UserName = model.UserName
				};

				// The role comes from ApplicationContext, so PerformSigninValidationAsync must
				// have run first for this user.
				user.SetRole(ApplicationContext.Instance.UserRole);
				user.LoginUser();

				ApplicationContext.Instance.UserName = model.UserName;
				ApplicationContext.Instance.Password = model.Password;

				// RememberMe overwrites any stored credentials. Otherwise they are dropped only
				// when ShouldDropRememberMe is set and something is actually stored.
				if(model.RememberMe)
				{
					_credentialsManager.SetUserCredentials(new Credentials
					{
						Username = model.UserName,
						Password = model.Password,
						CreatedAt = DateTime.Now
					});
				}
				else if(model.ShouldDropRememberMe && _credentialsManager.UserCredentialsExists())
				{
					_credentialsManager.RemoveUserCredentials();
				}

				ApplicationContext.Instance.UserInfo = await _loginApiService.GetUserInfoAsync(cancellationToken);

				return user;
			}
			catch(ApiResponseException ex)
			{
				throw new NotValidUserInputException("Entered Password or One Time Password is incorrect.", ex);
			}
		}

		/// <summary>
		///     Performs azure ad user authorization on the server
		/// </summary>
		/// <exception cref="RequestException">Request to API failed</exception>
		/// <exception cref="NotValidUserInputException">ArgumentException happens of the server failed to validate user input</exception>
		/// <exception cref="AttemptsLimitExceededException">Thrown when user has exceeded allowed number of login attempts</exception>
		public async Task LoginAzureAdUserAsync(string userName, HybridEncryptedData token,
			CancellationToken cancellationToken = default)
		{
			var authenticationResult = await _loginApiService
				.AzureAdUserAuthenticateAsync(userName, token, cancellationToken);

			// Runs before the context is updated, so a failed Azure AD sign-in leaves the previous
			// user name in place.
			HandleAuthenticationResults(authenticationResult);

			ApplicationContext.Instance.UserName = userName;
            ApplicationContext.Instance.UserInfo = await _loginApiService.GetUserInfoAsync(cancellationToken).ConfigureAwait(false);

            // If we facing with environment when Azure-Id is disabled
            // but saved credentials from normal login are still exists
            // we should drop these credentials to prevent login as Token-Id + Azure Password
            if (_credentialsManager.UserCredentialsExists())
                _credentialsManager.RemoveUserCredentials();
		}

		/// <summary>
		///     Performs sign in validation on the server
		/// </summary>
		/// <exception cref="RequestException">Request to API failed</exception>
		public async Task<SigninValidationResultDto> PerformSigninValidationAsync(string userName)
		{
			var result = await _loginApiService.PerformSignInValidationAsync(userName).ConfigureAwait(false);
			// A null result leaves the context as it was; callers still receive null and must
			// handle it.
			if(result != null)
			{
				ApplicationContext.Instance.UserId = result.UserId;
				ApplicationContext.Instance.UserRole = result.Roles;
				ApplicationContext.Instance.CanHaveTrustedDevice = result.CanHaveTrustedDevice;
				ApplicationContext.Instance.TrustedDeviceExpirationDays = result.TrustedDeviceExpirationDays;
				ApplicationContext.Instance.IsAzureAdStaySignedInEnabled = result.IsAzureAdStaySignedInEnabled;
				ApplicationContext.Instance.IsResetMfaAvailable = result.IsResetMfaAvailable;
				ApplicationContext.Instance.IsRememberMeEnabled = result.IsRememberMeEnabled;
				ApplicationContext.Instance.EmailMask = result.EmailMask;
				ApplicationContext.Instance.PhoneMask = result.PhoneMask;
				ApplicationContext.Instance.MfaType = result.MfaType;
			}

			return result;
		}

		/// <summary>
		///     Triggers Mfa code sending for specific user
		/// </summary>
		/// <exception cref="RequestException">Request to API failed</exception>
		public Task RequestMfaCodeAsync(Guid userId)
		{
			return _loginApiService.RequestMfaCodeAsync(userId);
		}

		public void LogoutUser()
		{
			// Fire-and-forget: a failed logout is only logged. Local state is cleared at once,
			// without waiting for the server.
			_loginApiService.LogoutAsync()
				.ContinueWith(logoutTask =>
				{
					LogHelper.LogWarn(Logger, "Logout", $"Could not logout user. The reason \"{logoutTask.Exception}\"");
				}, TaskContinuationOptions.OnlyOnFaulted);

			ApplicationContext.Instance.Flush();
            _sessionManager.ExpireSession();
		}

		public async Task<SignInResult> PerformSigninValidationWithCheckAsync(string userName)
		{
			var validationResult = await PerformSigninValidationAsync(userName).ConfigureAwait(false);

			var roles = ApplicationContext.Instance.UserRole;
			// Remote users may not sign in through this client, so this is treated as an invalid
			// login address.
			if(roles.HasFlag(Roles.noncorporateuser))
			{
				throw new LoginException("Invalid login email address", new InvalidRoleException(roles));
			}

			return validationResult.MapToSignInResult();
		}

		public async Task<bool> AcceptLicenseAgreementAsync()
		{
			var result = await _httpClientProvider.Client
				.PostAsync("api/Account/UpdateUserEula?eula=true", new StringContent(string.Empty))
				.ConfigureAwait(false);

			return result.IsSuccessStatusCode;
		}

		/// <summary>
		/// Order matters: the attempts-limit flag is checked before Error, so a lockout that also
		/// carries an error message is still reported as a lockout. CanLogin is checked last.
		/// </summary>
		private static void HandleAuthenticationResults(LoginResultDto authenticationResult)
		{
			if(authenticationResult.WrongInputsCountExceeded)
			{
				throw new AttemptsLimitExceededException(
					authenticationResult.Error ?? "The maximum number of unsuccessful attempts exceeded");
			}

			if (!string.IsNullOrEmpty(authenticationResult.Error))
			{
				// Active Directory connection failures are recognised only by this substring of
				// the server message.
				if(authenticationResult.Error.Contains("Unable to connect to Active Directory"))
				{
					throw new UnableToConnectToActiveDirectoryException(authenticationResult.Error);
				}

				throw new NotValidUserInputException(authenticationResult.Error, authenticationResult.LoginErrorType);
			}

			if(!authenticationResult.CanLogin)
			{
				throw new LoginException("Sign-in unsuccessful. Please try again.",
					new AuthenticationException("Login is forbidden"));
			}
		}
	}
}
