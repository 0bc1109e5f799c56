/*
 * Returns a stable per-installation ID: on first use it generates a GUID in "N" format (32 hex
 * digits, no hyphens) and stores it, so later calls return it.
 */
using System;
using Application.Services.Credentials;

namespace Application
{
	public class ApplicationIdService : IApplicationIdService
	{
		private readonly ICredentialsManager _credentialsManager;

		public ApplicationIdService(ICredentialsManager credentialsManager)
		{
			_credentialsManager = credentialsManager;
		}

		string IApplicationIdService.GetApplicationId()
		{
			var installationId = _credentialsManager.GetInstallationId();
			if (string.IsNullOrEmpty(installationId))
			{
				installationId = Guid.NewGuid().ToString("N");
				_credentialsManager.SetInstallationId(installationId);
			}

			return installationId;
		}
	}
}
