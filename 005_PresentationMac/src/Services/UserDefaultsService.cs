/*
 * Stores simple preferences in the standard NSUserDefaults. Bool, string, int, double and float
 * values use the matching typed setter, and any other object is stored as a JSON string, which
 * GetValue<T> deserializes back.
 */
using System.Diagnostics.CodeAnalysis;
using Foundation;
using Presentation.Core.Services;
using Newtonsoft.Json;

namespace Presentation.Mac.Services
{
    [SuppressMessage("ReSharper", "ExpressionIsAlwaysNull")]
    public class UserDefaultsService : IUserDefaultsService
	{
        private readonly NSUserDefaults _userDefaults;

		public UserDefaultsService()
		{
			_userDefaults = NSUserDefaults.StandardUserDefaults;
		}

		public void SetValue(string key, object genericValue)
		{
			// A null value is ignored and does not clear the key; RemoveValueForKey does that.
			if (string.IsNullOrWhiteSpace(key) || genericValue is null)
				return;

			switch (genericValue)
			{
				// Basic data types

				case bool booleanValue:
					_userDefaults.SetBool(booleanValue, key);
					return;

				case string stringValue:
					_userDefaults.SetString(stringValue, key);
					return;

				case int intValue:
					_userDefaults.SetInt(intValue, key);
					return;

				case double doubleValue:
					_userDefaults.SetDouble(doubleValue, key);
					return;

				case float floatValue:
					_userDefaults.SetFloat(floatValue, key);
					return;

				// Complex objects

				default:
					var json = JsonConvert.SerializeObject(genericValue);
					_userDefaults.SetString(json, key);
					return;
			}
		}

		public object GetValue(string key)
		{
			if (string.IsNullOrWhiteSpace(key))
				return null;
			
			return _userDefaults.ValueForKey(new NSString(key));
		}

		public T GetValue<T>(string key)
		{
			if (string.IsNullOrWhiteSpace(key))
				return default(T);
			
			var value = _userDefaults.ValueForKey(new NSString(key));
			
			// Strings come back as stored; every other type goes through JSON deserialization of
			// the stored value's text.
			if (value != null && typeof(T) == typeof(string))
				return (T)(object)value.ToString();

			if (value != null)
				return JsonConvert.DeserializeObject<T>(value.ToString());
			
			return default(T);
		}
		
		public void RemoveValueForKey(string key)
		{
            _userDefaults.RemoveObject(key);
		}

		public void Reset()
		{
			// Clears every default stored under this app's bundle identifier, including keys not
			// set through this class, then synchronizes.
			NSUserDefaults.StandardUserDefaults.RemovePersistentDomain(NSBundle.MainBundle.BundleIdentifier);
			NSUserDefaults.StandardUserDefaults.Synchronize();
		}
	}
}
