// Stand-in for the DeviceId.Mac package's MacDeviceIdBuilder: the platform serial is this machine's
// machine-id, the system drive serial is the id of the root filesystem.
using DeviceId.Components;

namespace DeviceId.Mac
{
    public class MacDeviceIdBuilder
    {
        private readonly DeviceIdBuilder _baseBuilder;

        public MacDeviceIdBuilder(DeviceIdBuilder baseBuilder)
        {
            _baseBuilder = baseBuilder;
        }

        public MacDeviceIdBuilder AddPlatformSerialNumber()
        {
            _baseBuilder.AddComponent("PlatformSerialNumber",
                new FileContentsDeviceIdComponent(new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }, false));
            return this;
        }

        public MacDeviceIdBuilder AddSystemDriveSerialNumber()
        {
            _baseBuilder.AddComponent("SystemDriveSerialNumber", new RootFileSystemIdComponent());
            return this;
        }
    }
}
