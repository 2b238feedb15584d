/*
 * Tracks the binding to TimerService and forwards notification updates to it. Android sets and
 * clears the binder through the connection callbacks. Each update first polls for about a second
 * for a binding and silently drops the update if none arrives.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace FocusBox.Droid.Dependencies
{
    class TimerServiceConnection : Java.Lang.Object, IServiceConnection
    {
        private const int _connectionCheckingTimeout = 1000;

        public TimerServiceConnection()
        {
            Binder = null;
        }

        public bool IsConnected
        {
            get
            {
                return Binder != null;
            }
        }

        public TimerService.LocalBinder Binder
        {
            get;
            private set;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // Null when the binder is of any other type, which leaves IsConnected false.
            Binder = service as TimerService.LocalBinder;
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            Binder = null;
        }

        public async void UpdateNotification(string stateName, TimeSpan timeLeft)
        {
            bool isConnected = await IsConnectionEstablished(_connectionCheckingTimeout);
            if (!isConnected)
            {
                return;
            }
            
            // The null check is kept because the service can disconnect after the wait ends.
            Binder?.TimerService.UpdateNotification(stateName, timeLeft);
        }

        public async void UpdateNotification(string notificationText)
        {
            bool isConnected = await IsConnectionEstablished(_connectionCheckingTimeout);
            if (!isConnected)
            {
                return;
            }

            Binder?.TimerService.UpdateNotification(notificationText);
        }

        private async Task<bool> IsConnectionEstablished(int millisecondsTimeout)
        {
            int totalDelayMilliseconds = 0;
            int delayTimeSpanMillisecond = 50;
            // Checks every 50 ms. Because the loop runs while the total is at most 1000, a binder
            // that never arrives costs 21 waits, about 1050 ms.
            while (!IsConnected && totalDelayMilliseconds <= millisecondsTimeout)
            {
                totalDelayMilliseconds += delayTimeSpanMillisecond;
                await Task.Delay(delayTimeSpanMillisecond);
            }

            return IsConnected;
        }
    }
}
