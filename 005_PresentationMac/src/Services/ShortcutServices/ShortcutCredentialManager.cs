/*
 * Keeps a list of remembered credentials in Settings.ShortcutCredentials, matched by user name
 * without regard to case. Each operation reads the whole list from Settings, changes a copy and
 * writes the whole list back. The interface methods are implemented explicitly, so they can only
 * be called through IShortcutCredentialsService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Application;
using Application.Shortcut;
using Domain;
using Presentation.Mac.Services;

namespace Presentation.Mac.Services.ShortcutServices
{
    public class ShortcutCredentialManager : IShortcutCredentialsService
    {
        private readonly Settings _settings;
		public ShortcutCredentialManager(Settings settings)
		{
            _settings = settings;
		}

		bool IShortcutCredentialsService.IsCredentialsValid(Credentials tgCreds, int expirationPeriod)
		{
			if (expirationPeriod == AppConstants.TrustedDeviceNoExpirationValue) return true; // User set period to forever
			// Valid until the same time of day expirationPeriod days after CreatedAt, compared
			// with UtcNow. For example, credentials created on the 1st with a 30-day period pass
			// until the 31st.
			return tgCreds.CreatedAt + TimeSpan.FromDays(expirationPeriod) >= DateTime.UtcNow;
		}

		bool IShortcutCredentialsService.TryDeleteCredentials(string upn)
		{
            if (string.IsNullOrWhiteSpace(upn) || _settings.ShortcutCredentials is null)
            {
	            return false;
            }

            var tgCredsList = _settings.ShortcutCredentials.ToList();
            // The list is written back even when nothing matched, and the result reports whether
            // an entry was removed.
            var success = RemoveFirstExistingItem(tgCredsList, _settings.ShortcutCredentials.FirstOrDefault(x => String.Equals(x.Username, upn, StringComparison.OrdinalIgnoreCase)));
            _settings.ShortcutCredentials = tgCredsList;

            return success;
		}

		bool IShortcutCredentialsService.TryReadCredentials(out Credentials tgCreds, string upn)
		{
            // Set default value
            tgCreds = null;

			if(string.IsNullOrWhiteSpace(upn))
			{
				return false;
			}

			tgCreds = _settings.ShortcutCredentials?.FirstOrDefault(x => String.Equals(x.Username, upn, StringComparison.OrdinalIgnoreCase));
            return tgCreds != null;
        }

        bool IShortcutCredentialsService.TrySaveCredentials(Credentials tgCreds)
        {
	        try
	        {
		        if (_settings.ShortcutCredentials is null)
		        {
			        // The first save creates the list with this single entry.
			        _settings.ShortcutCredentials = new [] { tgCreds };
			        return true;
		        }

		        var tgCredsList = _settings.ShortcutCredentials.ToList();
		        // Drops any entry with the same user name, so saving again replaces it and moves
		        // it to the end of the list.
		        RemoveFirstExistingItem(tgCredsList, tgCreds);
		        tgCredsList.Add(tgCreds);

		        _settings.ShortcutCredentials = tgCredsList;
		        return true;
	        }
	        catch (Exception e)
	        {
		        Console.WriteLine(e);
		        // Any thrown exception is written to the console and reported as false.
		        return false;
	        }
        }

        private bool RemoveFirstExistingItem(ICollection<Credentials> credentialsList, Credentials tgCredentialsToDelete)
        {
            if (tgCredentialsToDelete is null)
                return false;

            var first = credentialsList.FirstOrDefault(x => String.Equals(x.Username, tgCredentialsToDelete.Username, StringComparison.OrdinalIgnoreCase));
            return first != null && credentialsList.Remove(first);
        }
    }
}
