/*
 * Simulates a test moving between two devices by swapping the contents of the given DeviceState
 * with two snapshots held in static properties. ResumeOnSecondDevice saves the current state as
 * the first device and loads the second, creating it and pushing remote metadata on its first
 * call. ResumeOnFirstDevice saves the current state back as the second device and restores the
 * first. The snapshots last across calls, so ResumeOnSecondDevice must run first and the two calls
 * must alternate.
 */
using System;
using System.Threading.Tasks;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.ViewModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FocusBox.TestsHelpers
{
    public static class DeviceStateUITestsExtensions
    {
        /// <summary>
        /// These snapshots outlive each call, and each switch copies into them rather than
        /// replacing them.
        /// </summary>
        private static DeviceState FirstDeviceState { get; set; }
        private  static DeviceState SecondDeviceState { get; set; }

        private static AppData AppData => (Application.Current as App)?.AppData;

        public static async Task ResumeOnSecondDevice(this DeviceState currentDeviceState)
        {
            // On the first call SecondDeviceState is null, so this comparison is false and the
            // switch goes ahead.
            if (currentDeviceState.DeviceId.Equals(SecondDeviceState?.DeviceId, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("Second device is already current. Check your test.");
            }

            if(FirstDeviceState == null)
            {
                FirstDeviceState = new DeviceState();
            }
            DeviceStateFullCopy(currentDeviceState, FirstDeviceState);
            
            // The second device is made only once: named after the first with "-Second", dated a
            // day back, given the first device's last timer start and chunk length, and pushed as
            // remote metadata. Later calls only point the stored device id at it.
            if (SecondDeviceState == null)
            {
                SecondDeviceState = await AppData.CreateNewDeviceState();
                SecondDeviceState.DisplayName = FirstDeviceState.DisplayName + "-Second";
                SecondDeviceState.UpdateTime = DateTime.Now.AddDays(-1);
                SecondDeviceState.LastTimerStartTime = FirstDeviceState.LastTimerStartTime;
                SecondDeviceState.LastChunkLength = FirstDeviceState.LastChunkLength;
                await AppData.PushRemoteMetaData();
            }
            else
            {
                DeviceParametersUITests.ForceSetDeviceId(SecondDeviceState.Id);
            }
            
            DeviceStateFullCopy(SecondDeviceState, currentDeviceState);
            var json = JsonConvert.SerializeObject(SecondDeviceState, Formatting.Indented);
            AppData.RegisterSessionEvent("SecondDevice: " + json);
            json = JsonConvert.SerializeObject(currentDeviceState, Formatting.Indented);
            AppData.RegisterSessionEvent("App.AppData.DeviceState changed to: " + json);
            json = JsonConvert.SerializeObject(FirstDeviceState, Formatting.Indented);
            AppData.RegisterSessionEvent("FirstDevice: " + json);
        }

        /// <summary>
        /// Copies the identity fields here and the remaining state through
        /// SetPropertiesFromOtherDeviceState, writing into the destination object in place so
        /// anything holding that reference sees the new values.
        /// </summary>
        private static void DeviceStateFullCopy(DeviceState sourceDevice, DeviceState destinationDevice)
        {
            destinationDevice.Id = sourceDevice.Id;
            destinationDevice.DeviceId = sourceDevice.DeviceId;
            destinationDevice.DisplayName = sourceDevice.DisplayName;
            destinationDevice.UpdateTime = sourceDevice.UpdateTime;

            destinationDevice.SetPropertiesFromOtherDeviceState(sourceDevice);
        }

        public static void ResumeOnFirstDevice(this DeviceState currentDeviceState)
        {
            if (FirstDeviceState == null || SecondDeviceState == null)
            {
                throw new Exception("First or/and Second Devices are null. Call ResumeOnSecondDevice before ResumeOnFirstDevice.");
            }

            if (currentDeviceState.DeviceId.Equals(FirstDeviceState.DeviceId))
            {
                throw new Exception("First device is already current. Check your test.");
            }
            // Keeps the state built up while on the second device before the first device's
            // snapshot is restored.
            DeviceStateFullCopy(currentDeviceState, SecondDeviceState);
            DeviceStateFullCopy(FirstDeviceState, currentDeviceState);
            DeviceParametersUITests.ForceSetDeviceId(FirstDeviceState.Id);
            var json = JsonConvert.SerializeObject(SecondDeviceState, Formatting.Indented);
            AppData.RegisterSessionEvent("SecondDevice: " + json);
            json = JsonConvert.SerializeObject(currentDeviceState, Formatting.Indented);
            AppData.RegisterSessionEvent("App.AppData.DeviceState: " + json);
            json = JsonConvert.SerializeObject(FirstDeviceState, Formatting.Indented);
            AppData.RegisterSessionEvent("FirstDevice: " + json);
        }
    }
}
