/*
 * Overwrites the persisted device id setting, stored under the DeviceParameters.DeviceId property
 * name.
 */
using FocusBox.Data;
using Plugin.Settings;

namespace FocusBox.TestsHelpers
{
    public static class DeviceParametersUITests
    {
        public static void ForceSetDeviceId(string deviceId)
        {
            CrossSettings.Current.AddOrUpdateValue(nameof(DeviceParameters.DeviceId), deviceId);
        }
    }
}
