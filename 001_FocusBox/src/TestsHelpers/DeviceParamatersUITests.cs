using FocusBox.Data;
using Plugin.Settings;

namespace FocusBox.TestsHelpers
{
    public static class DeviceParamatersUITests
    {
        public static void ForceSetDeviceId(string deviceId)
        {
            CrossSettings.Current.AddOrUpdateValue(nameof(DeviceParameters.DeviceId), deviceId);
        }
    }
}
