// Stand-in for the DeviceId.Mac package's OnMac extension; here it always applies its components.
using System;
using DeviceId.Mac;

namespace DeviceId
{
    public static class MacDeviceIdBuilderExtensions
    {
        public static DeviceIdBuilder OnMac(this DeviceIdBuilder builder, Action<MacDeviceIdBuilder> macBuilderConfiguration)
        {
            macBuilderConfiguration?.Invoke(new MacDeviceIdBuilder(builder));
            return builder;
        }
    }
}
