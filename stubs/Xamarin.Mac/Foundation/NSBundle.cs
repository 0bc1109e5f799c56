// Stand-in for Xamarin.Mac: NSBundle. The main bundle is the program's folder: its Info.plist (if one lies beside the
// program) gives InfoDictionary, otherwise the entry assembly's name and version do. Nibs are not files here: loading
// one fills the owner's [Outlet]s (see NibLoader).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Foundation
{
    public class NSBundle : NSObject
    {
        private NSDictionary _info;

        private NSBundle(string path) { BundlePath = path; }

        public static NSBundle MainBundle { get; } = new NSBundle(AppContext.BaseDirectory);

        public string BundlePath { get; }
        public string BundleIdentifier => InfoDictionary["CFBundleIdentifier"]?.ToString();

        public NSDictionary InfoDictionary => _info ??= ReadInfo();


        public bool LoadNibNamed(string nibName, NSObject owner, out NSArray topLevelObjects)
        {
            // The nib name is ignored and true is always returned here; Xamarin.Mac loads that nib
            // and returns false when it cannot.
            topLevelObjects = new NSArray(AppKit.NibLoader.LoadNib(owner));
            return true;
        }

        private NSDictionary ReadInfo()
        {
            var info = new NSMutableDictionary();
            var plist = Path.Combine(BundlePath, "Info.plist");
            if (File.Exists(plist))
            {
                var dict = XDocument.Load(plist).Root?.Element("dict");
                var nodes = dict?.Elements().ToList() ?? new System.Collections.Generic.List<XElement>();
                for (var i = 0; i + 1 < nodes.Count; i += 2)
                {
                    if (nodes[i].Name != "key") continue;
                    var value = nodes[i + 1];
                    // Only true, false and string values are read here, unlike the real bundle;
                    // other types give null, which drops the key.
                    info[(NSObject)new NSString(nodes[i].Value)] = value.Name == "true" ? NSNumber.FromBoolean(true)
                        : value.Name == "false" ? NSNumber.FromBoolean(false)
                        : value.Name == "string" ? new NSString(value.Value)
                        : null;
                }
            }
            var entry = Assembly.GetEntryAssembly()?.GetName();
            if (info["CFBundleIdentifier"] == null)
                info[(NSObject)new NSString("CFBundleIdentifier")] = new NSString(entry?.Name ?? "app");
            if (info["CFBundleName"] == null)
                info[(NSObject)new NSString("CFBundleName")] = new NSString(entry?.Name ?? "app");
            if (info["CFBundleShortVersionString"] == null)
                info[(NSObject)new NSString("CFBundleShortVersionString")] = new NSString((entry?.Version ?? new Version(1, 0, 0)).ToString(3));
            return info;
        }
    }
}
