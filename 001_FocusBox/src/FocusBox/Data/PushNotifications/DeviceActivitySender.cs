using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FocusBox.Data.PushNotifications
{
    /// <summary>
    /// Sends the device activity to the device-activity service (named client "ZbbServiceUrl").
    /// </summary>
    public class DeviceActivitySender
    {
        private const string DeviceActivityUri = "/api/deviceactivity";

        private readonly IHttpClientFactory httpClientFactory;

        public DeviceActivitySender(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Failures of any kind, including a non-success status, are logged and swallowed, so
        /// callers never get an exception from this method.
        /// </summary>
        public async Task Send(DeviceActivity activity)
        {
            try
            {
                var client = httpClientFactory.CreateClient("ZbbServiceUrl");
                var content = new StringContent(JsonConvert.SerializeObject(activity), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(DeviceActivityUri, content);
                // Turns a non-2xx response into an exception so it is logged the same way as
                // network errors.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                (Application.Current as App)?.LogError(ex);
            }
        }
    }
}
