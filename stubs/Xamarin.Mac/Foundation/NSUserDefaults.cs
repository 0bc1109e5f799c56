// Stand-in for Xamarin.Mac: NSUserDefaults. Values are kept per bundle identifier and saved to a JSON file in the
// user's application-data folder (where the real one keeps its plist), so they survive a restart of the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Foundation
{
    public class NSUserDefaults : NSObject
    {
        private readonly object _gate = new object();
        private readonly string _file;
        private Dictionary<string, JsonElement> _values;

        private NSUserDefaults(string domain)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolderOption.Create), "Preferences");
            _file = Path.Combine(folder, domain + ".json");
        }

        private static NSUserDefaults _standard;
        public static NSUserDefaults StandardUserDefaults =>
            _standard ??= new NSUserDefaults(NSBundle.MainBundle.BundleIdentifier);

        private Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, JsonElement>();
                if (File.Exists(_file))
                {
                    try { _values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_file)) ?? _values; }
                    catch (JsonException) { }
                }
                return _values;
            }
        }

        private void Set(string key, object value)
        {
            lock (_gate)
            {
                if (value == null) Values.Remove(key);
                else Values[key] = JsonSerializer.SerializeToElement(value);
                Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonSerializer.Serialize(Values));
        }

        public void SetBool(bool value, string key) => Set(key, value);
        public void SetString(string value, string key) => Set(key, value);
        public void SetInt(nint value, string key) => Set(key, (long)value);
        public void SetDouble(double value, string key) => Set(key, value);
        public void SetFloat(float value, string key) => Set(key, value);
        public void RemoveObject(string key) => Set(key, null);

        public override NSObject ValueForKey(NSString key)
        {
            lock (_gate)
            {
                if (!Values.TryGetValue(key.ToString(), out var e)) return null;
                switch (e.ValueKind)
                {
                    case JsonValueKind.True: return NSNumber.FromBoolean(true);
                    case JsonValueKind.False: return NSNumber.FromBoolean(false);
                    case JsonValueKind.Number: return e.TryGetInt64(out var l) ? NSNumber.FromInt64(l) : NSNumber.FromDouble(e.GetDouble());
                    case JsonValueKind.String: return new NSString(e.GetString());
                    default: return null;
                }
            }
        }

        public override void SetValueForKey(NSObject value, NSString key)
        {
            switch (value)
            {
                case null: Set(key, null); break;
                // A number is kept as a double whatever it held, so a Boolean true is saved as 1
                // and read back by ValueForKey as an integer NSNumber, where the real class keeps
                // the number's kind.
                case NSNumber n: Set(key, n.DoubleValue); break;
                // Other values, such as NSData, are saved as their ToString text, whereas the real
                // class stores property-list objects as they are.
                default: Set(key, value.ToString()); break;
            }
        }


        // Only the standard domain (the bundle identifier) exists here; removing it clears every value.
        public void RemovePersistentDomain(string domainName)
        {
            lock (_gate)
            {
                if (domainName != NSBundle.MainBundle.BundleIdentifier) return;
                Values.Clear();
                Save();
            }
        }

        public bool Synchronize()
        {
            lock (_gate) Save();
            return true;
        }
    }
}
