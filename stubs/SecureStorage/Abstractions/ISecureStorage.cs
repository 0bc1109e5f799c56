// Stand-in for the SecureStorage plugin's ISecureStorage: the key/value calls the app makes.
namespace Plugin.SecureStorage.Abstractions
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);
        bool SetValue(string key, string value);
        bool DeleteKey(string key);
    }
}
