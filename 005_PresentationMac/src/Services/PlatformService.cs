/*
 * Opens links in the default browser and builds the version string shown to users.
 */
using System;
using AppKit;
using Application;
using Application.Services;
using Foundation;

namespace Presentation.Mac.Services
{
    public class PlatformService : IPlatformService
    {
        public void OpenURL(string url)
        {
	        var normalizedUrl = NormalizeUrl(url);
	        var workspace = NSWorkspace.SharedWorkspace;
	        
	        // This will open default browser
			workspace.OpenURL(new NSUrl(normalizedUrl), NSWorkspaceLaunchOptions.Default, new NSDictionary(), out var error);
        }
        
        public string GetVersion()
        {
            var version = new Version(((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"]).ToString());
            return AppSettings.Environment == AppEnvironment.Production ? version.ToString(3) : $"{version} {AppSettings.Environment}";
        }
        
        private string NormalizeUrl(string url)
        {
	        return url.StartsWith("https://") || url.StartsWith("http://") ? url : "https://" + url;
        }
    }
}
