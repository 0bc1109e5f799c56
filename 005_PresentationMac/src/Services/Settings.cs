/*
 * Each typed property reads or writes through ReadValue and WriteValue on every access with no
 * caching, so every get decrypts and deserializes again. Values are stored as JSON encrypted with
 * the default key of IEncryption, under the name preceded by the current prefix. ReadValue also
 * moves values saved under the older prefix to the current name. The ICredentialsManager methods
 * are thin wrappers over the UserCredentials, InstallationId and token cache properties.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System;
using Application.Services;
using Application.Services.Credentials;
using Domain;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using Plugin.SecureStorage.Abstractions;

namespace Presentation.Mac.Services
{
    /// <summary>
    /// The saved values of the app, kept encrypted in secure storage; it is also the store of the
    /// remembered user's credentials.
    /// </summary>
    public class Settings : ICredentialsManager
    {
        private const string PREFIX = "FenleLio Native Connector";
		private const string PREFIX_NEW = "FenleLio";
		
		private readonly IEncryption _encryption;
		
		/// <summary>
		/// Checked on every access; where secure storage is not supported, any read or write
		/// throws.
		/// </summary>
		private ISecureStorage SecureStorage =>
			!CrossSecureStorage.Supported
				? throw new global::ObjCRuntime.RuntimeException("Secure storage is not implemented.")
				: CrossSecureStorage.Current;

		public static string UserCredentialsKey => "Credentials";
        public Credentials UserCredentials
        {
            get => ReadValue<Credentials>(UserCredentialsKey);
            set => WriteValue(value, UserCredentialsKey);
        }
        
        public static string InstallationIdKey => "InstallationId";
        public string InstallationId
        {
	        get => ReadValue<string>(InstallationIdKey);
	        set => WriteValue(value, InstallationIdKey);
        }
        
        public static string ShortcutCredentialsKey => "ShortcutCredentials";
        public IEnumerable<Credentials> ShortcutCredentials
        {
	        get => ReadValue<IEnumerable<Credentials>>(ShortcutCredentialsKey);
	        set => WriteValue(value, ShortcutCredentialsKey);
        }

        public static string AzureAdTokenCacheKey => "AzureAdTokenCache";
        public byte[] AzureAdTokenCache
        {
	        get => ReadValue<byte[]>(AzureAdTokenCacheKey);
	        set => WriteValue(value, AzureAdTokenCacheKey);
        }

        public Settings(IEncryption encryption)
        {
	        _encryption = encryption;
        }
        
        private string GetKeyWithPrefix(string keyName)
        {
	        return $"{PREFIX_NEW} {keyName}";
        }
        
		private void WriteValue<T>(T value, string keyName = null)
		{
			var json = JsonConvert.SerializeObject(value);

			// A null value serializes to the JSON text null, which is stored and reads back as
			// null instead of deleting the entry.
			SecureStorage.SetValue(GetKeyWithPrefix(keyName ?? typeof(T).Name), _encryption.EncryptString(json));
		}

		private T ReadValue<T>(string keyName = null, T defaultValue = default(T))
        {
	        var jsonWithOldPrefix = SecureStorage.GetValue($"{PREFIX} {(keyName ?? typeof(T).Name)}");
	        var jsonWithNewPrefix = SecureStorage.GetValue(GetKeyWithPrefix(keyName ?? typeof(T).Name));

	        // An entry under both prefixes means the move has already happened, so the old entry
	        // is deleted.
	        if (!string.IsNullOrWhiteSpace(jsonWithOldPrefix) && !string.IsNullOrWhiteSpace(jsonWithNewPrefix))
	        {
		        DeleteOldKey(keyName ?? typeof(T).Name);
	        }

	        // When only the old entry exists, its encrypted text is copied as is to the new name,
	        // and the old entry stays until a later read finds both. For example, the first read
	        // of Credentials copies the entry and the second read deletes the old one.
	        if (!string.IsNullOrWhiteSpace(jsonWithOldPrefix) && string.IsNullOrWhiteSpace(jsonWithNewPrefix))
	        {
		        SecureStorage.SetValue(GetKeyWithPrefix(keyName ?? typeof(T).Name), jsonWithOldPrefix);
		        jsonWithNewPrefix = jsonWithOldPrefix;
	        }
	        
	        // Decrypts with the default key and deserializes. A missing or blank entry gives
	        // defaultValue, which every property here leaves as default(T).
	        if (!string.IsNullOrWhiteSpace(jsonWithNewPrefix))
		        return JsonConvert.DeserializeObject<T>(_encryption.DecryptString(jsonWithNewPrefix));

	        return defaultValue;
        }
		
		public bool UserCredentialsExists() => UserCredentials != null;

		public Credentials GetUserCredentials() => UserCredentials;

		/// <summary>
		/// The remembered credentials when they belong to that user, else null.
		/// </summary>
		public Credentials GetCredentialsForUser(string userName) =>
			string.Equals(UserCredentials?.Username, userName, StringComparison.OrdinalIgnoreCase) ? UserCredentials : null;

		public void SetUserCredentials(Credentials credentials) => UserCredentials = credentials;

		/// <summary>
		/// Removes only the current-prefix entry, so a value still stored under the old prefix
		/// would be copied back by the next read.
		/// </summary>
		public void RemoveUserCredentials() => RemoveValue(UserCredentialsKey);

		public void SetInstallationId(string id) => InstallationId = id;

		public string GetInstallationId() => InstallationId;

		public void SetAzureAdTokenCache(byte[] cache) => AzureAdTokenCache = cache;

		public byte[] GetAzureAdTokenCache() => AzureAdTokenCache;

		public void RemoveValue(string name)
		{
			// Builds the same name as GetKeyWithPrefix.
			SecureStorage.DeleteKey(PREFIX_NEW + " " + name);
		}

        private void DeleteOldKey(string name)
        {
	        SecureStorage.DeleteKey($"{PREFIX} {name}");
        }
    }
}
