// Stand-in for the SecureStorage plugin's CrossSecureStorage entry point; it hands out the file-backed store.
using Plugin.SecureStorage.Abstractions;

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static bool Supported => true;

        public static ISecureStorage Current { get; } = new FileSecureStorage();
    }
}
