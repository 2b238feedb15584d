/*
 * Registers the device's Firebase token with Azure Notification Hubs. The token is read from
 * IStorage through PnsHandle; without internet access or a token, nothing is registered and false
 * is returned. The NotificationHubs SDK is started on the UI thread with a listener. On a worker
 * thread, the older NotificationHub client then clears earlier registrations for the token and
 * registers it again. Only that second step sets the returned value.
 */
using System;
using Android.OS;
using FocusBox.Data.PushNotifications;
using FocusBox.Dependencies;
using WindowsAzure.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using FocusBox.Data;
using WindowsAzure.Messaging.NotificationHubs;
using INotificationListener = WindowsAzure.Messaging.NotificationHubs.INotificationListener;
using Android.Runtime;

namespace FocusBox.Droid.Dependencies
{
    public class PushServiceRegistrator : IPushServiceRegistrator
    {
        private WindowsAzure.Messaging.NotificationHub notificationHub { get; set; }

        public async Task<bool> RegisterAtPushHubCenter(PushHubConnectionParameters connectionParameters)
        {
            // Set inside the worker lambda; the method reads it only after that task has been
            // awaited.
            bool isRegistrationSuccessful = false;
            if (Connectivity.NetworkAccess != NetworkAccess.Internet ||
                string.IsNullOrEmpty(PnsHandle)) { return false; }

            // Posted to the UI thread without waiting, so the method carries on at once and errors
            // here are only logged.
            Platform.CurrentActivity.RunOnUiThread(() =>
            {
                try
                {
                    WindowsAzure.Messaging.NotificationHubs.NotificationHub.Start(MainActivity.Instance.Application, connectionParameters.NotificationHubName, connectionParameters.ConnectionString);
                    WindowsAzure.Messaging.NotificationHubs.NotificationHub.SetListener(new AzureListener());
                }
                catch (Exception ex)
                {
                    (global::Xamarin.Forms.Application.Current as App).LogError(ex);
                }
            });

            await Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(1);
                    notificationHub = new WindowsAzure.Messaging.NotificationHub(connectionParameters.NotificationHubName, connectionParameters.ConnectionString, Platform.CurrentActivity);
                    // Removing existing registrations for this handle first stops repeated calls
                    // from piling up registrations for the same device.
                    notificationHub.UnregisterAll(PnsHandle);
                    var registrationResult = notificationHub.Register(PnsHandle);
                    var id = registrationResult.RegistrationId;

                    Android.Util.Log.Debug("FirebasePushMessagingService", "Successful registration of ID " + id);

                    isRegistrationSuccessful = true;
                }
                catch (Exception ex)
                {
                    (global::Xamarin.Forms.Application.Current as App).LogError(ex);
                }
            });

            return isRegistrationSuccessful;
        }

        public async Task RegisterAtNativePushNotificator()
        {
        }

        /// <summary>
        /// Read from storage on every access, so a token refreshed there is used by the next call.
        /// </summary>
        public string PnsHandle => Startup.ServiceProvider.GetService<IStorage>().FcmToken;

        public class AzureListener : Java.Lang.Object, INotificationListener
        {
            public void OnPushNotificationReceived(Android.Content.Context context, INotificationMessage message)
            {
                (global::Xamarin.Forms.Application.Current as App).LogError(
                    new AzureNotificationReceiveFromStub("OnPushNotificationReceived stub receive push. Check pushes reveving for app."));
            }
        }
    }
}
