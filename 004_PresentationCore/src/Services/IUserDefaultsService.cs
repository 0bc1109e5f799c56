/*
 * Key-value store of user settings with untyped and generic reads, removal by key, and a full
 * reset.
 */
namespace Presentation.Core.Services
{
    public interface IUserDefaultsService
    {
        void SetValue(string key, object genericValue);
        object GetValue(string key);
        T GetValue<T>(string key);
        void RemoveValueForKey(string key);
        void Reset();
    }
}
