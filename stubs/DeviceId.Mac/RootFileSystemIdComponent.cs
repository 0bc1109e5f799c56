// Stand-in for the DeviceId.Mac package's system drive serial: the UUID of the device mounted at "/"
// (from /dev/disk/by-uuid), else that device's major:minor number from /proc/self/mountinfo.
using System;
using System.IO;

namespace DeviceId.Mac
{
    internal class RootFileSystemIdComponent : IDeviceIdComponent
    {
        private const string ByUuidFolder = "/dev/disk/by-uuid";

        public string GetValue()
        {
            string deviceNumber = null;
            string source = null;
            try
            {
                foreach (var line in File.ReadAllLines("/proc/self/mountinfo"))
                {
                    var fields = line.Split(' ');
                    if (fields.Length < 5 || fields[4] != "/")
                        continue;
                    var separator = Array.IndexOf(fields, "-");
                    deviceNumber = fields[2];
                    source = separator >= 0 && separator + 2 < fields.Length ? fields[separator + 2] : null;
                }
            }
            catch (IOException)
            {
                // macOS has no /proc, so there the read throws FileNotFoundException, an
                // IOException, and this stub gives null, unlike the package's Mac component.
                return null;
            }

            return UuidOf(source) ?? deviceNumber;
        }

        private static string UuidOf(string source)
        {
            if (source == null || !source.StartsWith("/dev/") || !Directory.Exists(ByUuidFolder))
                return null;
            var device = new FileInfo(source).ResolveLinkTarget(true)?.FullName ?? source;
            foreach (var link in new DirectoryInfo(ByUuidFolder).GetFiles())
            {
                var target = link.ResolveLinkTarget(true);
                if (target != null && target.FullName == device)
                    return link.Name;
            }
            return null;
        }
    }
}
