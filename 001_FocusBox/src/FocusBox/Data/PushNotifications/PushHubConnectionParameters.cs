/*
 * Hub name and connection string read from the pushhub connection response.
 */
namespace FocusBox.Data.PushNotifications
{
    public class PushHubConnectionParameters
    {
        public string NotificationHubName { get; set; }
        public string ConnectionString { get; set; }
    }
}
