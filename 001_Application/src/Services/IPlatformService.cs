/*
 * Declares opening a URL and returning the version as a string.
 */
namespace Application.Services
{
    public interface IPlatformService
    {
        void OpenURL(string url);

        string GetVersion();
    }
}
