// Stand-in for Plugin.DeviceInfo (not served here): IDeviceInfo, the members the app reads.
namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string DeviceName { get; }
    }
}
