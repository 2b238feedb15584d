/*
 * Fetches the hub connection parameters for a level through a named HttpClient, deserializes the
 * JSON, and hands the result to the platform registrator, which reports success in
 * IsDeviceRegistered.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using FocusBox.Dependencies;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FocusBox.Data.PushNotifications
{
    /// <summary>
    /// Registers this device at the notification hub that the device-activity service names for the user's level.
    /// </summary>
    public class PushHubCenterRegistrator
    {
        /// <summary>
        /// Relative path, resolved against the named client's base address; for example, levelOrder
        /// 2 becomes levelOrder=2.
        /// </summary>
        private const string ConnectionParametersUri = "/api/pushhub/connection?levelOrder={0}";

        public bool IsDeviceRegistered { get; private set; }

        public async Task RegisterDevice(int levelOrder)
        {
            try
            {
                var client = Startup.ServiceProvider.GetService<IHttpClientFactory>().CreateClient("ZbbServiceUrl");
                var json = await client.GetStringAsync(string.Format(ConnectionParametersUri, levelOrder));
                var connectionParameters = JsonConvert.DeserializeObject<PushHubConnectionParameters>(json);
                // A null result, as from a literal null body, leaves IsDeviceRegistered unchanged.
                // Any exception does the same and is only logged.
                if (connectionParameters == null)
                {
                    return;
                }

                IsDeviceRegistered = await DependencyService.Get<IPushServiceRegistrator>().RegisterAtPushHubCenter(connectionParameters);
            }
            catch (Exception ex)
            {
                (Application.Current as App)?.LogError(ex);
            }
        }
    }
}
