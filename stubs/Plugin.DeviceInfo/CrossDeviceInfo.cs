// Stand-in for Plugin.DeviceInfo (not served here): CrossDeviceInfo; the device is this machine.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static bool IsSupported => true;

        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();

        class DeviceInfoImplementation : IDeviceInfo
        {
            public string DeviceName => Environment.MachineName;
        }
    }
}
