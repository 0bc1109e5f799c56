// Stand-in for Xamarin.Mac: NSWorkspace. Opening an http(s) address acts as the user's browser (a GET that follows
// redirects, in the background, as the browser loads the page while the app goes on); any other address is written
// to the log, standing in for the application that would open it. The system's going to sleep is posted to the
// workspace's notification center (UserInput.SystemSleep).
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Foundation;

namespace AppKit
{
    public class NSWorkspace : NSObject
    {
        // Redirects are followed here, as a browser follows them, also from https to http (which
        // HttpClient's own redirects refuse), e.g. to an app's loopback address.
        private static readonly HttpClient Browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public static NSString WillSleepNotification { get; } = new NSString("NSWorkspaceWillSleepNotification");

        /// <summary>
        /// The workspace's own notification center (not the default one), where the system's
        /// sleep and wake notices are posted.
        /// </summary>
        public NSNotificationCenter NotificationCenter { get; } = new NSNotificationCenter();

        /// <summary>
        /// The application that opens the address: this stand-in's browser for http(s), its log
        /// for any other scheme (as OpenURL does); null for an address that is not absolute.
        /// </summary>
        public NSUrl UrlForApplication(NSUrl url)
        {
            if (!Uri.TryCreate(url?.AbsoluteString, UriKind.Absolute, out var uri))
                return null;
            var handler = uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ? "browser" : "workspace-log";
            return new NSUrl($"file:///stand-in/{handler}.app");
        }

        public bool OpenUrl(NSUrl url) => OpenURL(url, NSWorkspaceLaunchOptions.Default, null, out _);

        public bool OpenURL(NSUrl url, NSWorkspaceLaunchOptions options, NSDictionary configuration, out NSError error)
        {
            error = null;
            var address = url?.AbsoluteString;
            if (string.IsNullOrEmpty(address) || !Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                error = new NSError(new NSString("NSCocoaErrorDomain"), 262);
                return false;
            }
            if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            {
                Console.Out.WriteLine($"[browser] open: {address}");
                Task.Run(async () =>
                {
                    try
                    {
                        var response = await Browser.GetAsync(uri);
                        for (var hops = 0; hops < 20 && (int)response.StatusCode is >= 300 and < 400 && response.Headers.Location != null; hops++)
                        {
                            var next = new Uri(response.RequestMessage!.RequestUri!, response.Headers.Location);
                            response.Dispose();
                            response = await Browser.GetAsync(next);
                        }
                        using (response)
                            Console.Out.WriteLine($"[browser] loaded: {response.RequestMessage?.RequestUri} ({(int)response.StatusCode})");
                    }
                    catch (Exception e)
                    {
                        Console.Out.WriteLine($"[browser] failed: {address} ({e.GetBaseException().Message})");
                    }
                });
                return true;
            }
            Console.Out.WriteLine($"[workspace] open: {address}");
            return true;
        }
    }

    [Flags]
    public enum NSWorkspaceLaunchOptions : ulong
    {
        Print = 2,
        InhibitingBackgroundOnly = 0x80,
        WithoutAddingToRecents = 0x100,
        WithoutActivation = 0x200,
        Async = 0x10000,
        Default = Async,
        NewInstance = 0x80000,
        Hide = 0x100000,
        HideOthers = 0x200000,
    }
}
