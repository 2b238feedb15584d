/*
 * Holds one shared snapshot of this device's last chunk end time and Dordalia counts. Update
 * replaces every value together and takes DeviceId from DeviceParameters. The property setters are
 * private, so other classes can change the snapshot only through Update.
 */
using System;

namespace FocusBox.Data.PushNotifications
{
    /// <summary>
    /// The activity of this device, sent to the device-activity service.
    /// </summary>
    public class DeviceActivity
    {
        /// <summary>
        /// Created once, so every caller reads and updates the same snapshot.
        /// </summary>
        public static DeviceActivity Instance { get; } = new DeviceActivity();

        public string DeviceId { get; private set; }
        public string PnsHandle { get; private set; }
        public DateTime? LastChunkEndTime { get; private set; }
        public int TotalDordalia { get; private set; }
        public int LastDayDordalia { get; private set; }
        public int WeekOldDordalia { get; private set; }

        public void Update(DateTime? lastChunkEndTime, int totalDordalia, int lastDayDordalia, int weekOldDordalia, string pnsHandle)
        {
            DeviceId = DeviceParameters.DeviceId;
            LastChunkEndTime = lastChunkEndTime;
            TotalDordalia = totalDordalia;
            LastDayDordalia = lastDayDordalia;
            WeekOldDordalia = weekOldDordalia;
            PnsHandle = pnsHandle;
        }
    }
}
