/*
 * Authenticates a user with the server as coming from a trusted device, and accepts two formats of
 * the local device ID. AuthenticateDeviceAsync first tries the ID stored with the shortcut. Only
 * if the server reports an untrusted device does it compare that ID with the current and
 * compatible local IDs and retry, upgrading the server-side ID when the compatible one still
 * works. AuthenticateWithIdAsync sends the credentials and device ID encrypted, turns server
 * errors into exceptions, and on success writes the username and user info into the shared
 * ApplicationContext. The Azure variant only compares the device ID stored on the server.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Application.Services.AzureAd;
using Application.Services.LoginApi;
using Common.Exceptions;
using Domain;
using Domain.Shortcut;
using NLog;

namespace Application.Shortcut
{
	public class TrustedDeviceAuthenticationService : ITrustedDeviceAuthenticationService
	{
		private static readonly Logger Logger = LogManager.GetLogger("TrustedDeviceAuthentication");
		private readonly ITrustedDeviceApiService _trustedDeviceApiService;
		private readonly ILoginApiService _loginApiService;
		private readonly ITrustedDeviceService _trustedDeviceService;

		public TrustedDeviceAuthenticationService
		(
			ITrustedDeviceApiService trustedDeviceApiService,
			ITrustedDeviceService trustedDeviceService,
			ILoginApiService loginApiService
		)
		{
			_trustedDeviceApiService = trustedDeviceApiService;
			_trustedDeviceService = trustedDeviceService;
			_loginApiService = loginApiService;
		}

		async Task<AuthenticationResult> ITrustedDeviceAuthenticationService.AuthenticateDeviceAsync(
			Credentials creds,
			string deviceId,
			CancellationToken cancellationToken)
		{
			var currentDeviceId = GetCurrentDeviceId();
			var authResult = await AuthenticateWithIdAsync(creds, deviceId, cancellationToken).ConfigureAwait(false);
			// Any other result, including Ok, returns unchanged; server errors surface as
			// exceptions, not as results.
			if (authResult == AuthenticationResult.UntrustedDevice)
			{
				// The shortcut holds the compatible-style ID, so a retry with the current Id
				// decides the result.
				if (_trustedDeviceService.AreIdsEqual(deviceId, currentDeviceId.IdCompat))
				{
					Logger.Info("The shortcut is using an old style TrustedDeviceId");

					authResult = await AuthenticateWithIdAsync(creds, currentDeviceId.Id, cancellationToken)
						.ConfigureAwait(false);
				}
				else if (_trustedDeviceService.AreIdsEqual(deviceId, currentDeviceId.Id))
				{
					// The shortcut holds the current Id but the server rejected it, so the
					// compatible ID is tried to see whether the server still stores the old style.
					var compatIdAuthResult = await AuthenticateWithIdAsync(creds, currentDeviceId.IdCompat, cancellationToken)
						.ConfigureAwait(false);

					if (compatIdAuthResult != AuthenticationResult.UntrustedDevice)
					{
						LogHelper.LogInfo(Logger, "AuthenticateDevice",
							"You have the deprecated style of TrustedDeviceId. Trying to upgrade");

						if (await TryUpgradeDeviceId(currentDeviceId.Id))
						{
							LogHelper.LogInfo(Logger, "AuthenticateDevice",
								"TrustedDeviceId is successfully upgraded");

							// Only a successful upgrade replaces the result; if the upgrade fails,
							// the method still returns UntrustedDevice.
							authResult = compatIdAuthResult;
						}
						else
						{
							LogHelper.LogError(Logger, "AuthenticateDevice", "Unable to upgrade TrustedDeviceId");
						}
					}
				}
				else
				{
					LogHelper.LogError(Logger, "AuthenticateDevice", "TrustedDeviceId does not match the current device ID");
				}
			}

			return authResult;
		}

		async Task<AuthenticationResult> ITrustedDeviceAuthenticationService.AuthenticateDeviceForAzureUserAsync(
			string deviceId,
			CancellationToken cancellationToken)
		{
			var trustedDeviceIdResponse = await _trustedDeviceApiService
				.GetTrustedDeviceIdAsync(cancellationToken);

			// A null response gives null here, which matches only a null deviceId.
			if (trustedDeviceIdResponse?.DeviceId != deviceId)
			{
				return AuthenticationResult.UntrustedDevice;
			}

			return AuthenticationResult.Ok;
		}

		private async Task<bool> TryUpgradeDeviceId(string id)
		{
			return await _trustedDeviceApiService.SetTrustedDeviceIdAsync(id).ConfigureAwait(false);
		}

		private async Task<AuthenticationResult> AuthenticateWithIdAsync(
			Credentials creds,
			string deviceId,
			CancellationToken cancellationToken = default)
		{
			try
			{
				// Password, MFA code and device ID travel as one encrypted string joined by _tgp_.
				var encryptedData = HybridEncryptionService
					.EncryptData($"{creds.Password}_tgp_{creds.Mfa}_tgp_{deviceId}");

				var result = await _trustedDeviceApiService
					.AuthenticateUserWithTrustedDeviceAsync(creds.Username, encryptedData, cancellationToken)
					.ConfigureAwait(false);

				// Checked before HandleAuthenticationResults so that a wrong device ID becomes a
				// result the caller can retry, not an exception.
				if (result.IsIncorrectTrustedDeviceId)
				{
					LogHelper.LogError(Logger, "AuthenticateWithId", result.Error);
					return AuthenticationResult.UntrustedDevice;
				}

				HandleAuthenticationResults(result);

				ApplicationContext.Instance.UserName = creds.Username;
				ApplicationContext.Instance.UserInfo = await _loginApiService.GetUserInfoAsync(cancellationToken)
					.ConfigureAwait(false);

				return AuthenticationResult.Ok;
			}
			catch (TaskCanceledException tce)
			{
				// A cancellation or timeout is reported as an AD connection failure, an exception
				// type that ShortcutProcessor maps to UnableToConnectToAD.
				throw new UnableToConnectToActiveDirectoryException("Unable to connect to AD", tce);
			}
			catch (Exception ex)
			{
				LogHelper.LogError(Logger, nameof(AuthenticateWithIdAsync), ex);

				throw;
			}
		}

		private DeviceId GetCurrentDeviceId()
		{
			return new DeviceId
			{
				Id = _trustedDeviceService.GetId(),
				IdCompat = _trustedDeviceService.GetIdCompatible()
			};
		}

		private static void HandleAuthenticationResults(LoginResultDto authenticationResult)
		{
			// Order matters: the attempts limit is checked first, then the AD connection text,
			// then any other error.
			if(authenticationResult.WrongInputsCountExceeded)
			{
				throw new AttemptsLimitExceededException(
					authenticationResult.Error ?? "The maximum number of unsuccessful attempts exceeded");
			}

			if(!string.IsNullOrEmpty(authenticationResult.Error))
			{
				if(authenticationResult.Error.Contains("Unable to connect to Active Directory"))
				{
					throw new UnableToConnectToActiveDirectoryException(authenticationResult.Error);
				}

				throw new NotValidUserInputException(authenticationResult.Error, authenticationResult.LoginErrorType);
			}
		}

		private class DeviceId
		{
			public string Id { get; set; }
			public string IdCompat { get; set; }
		}
	}
}
