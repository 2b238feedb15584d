/*
 * Registers with the native push service, whose handle is PnsHandle, and with a hub described by
 * connection parameters, reporting success.
 */
using System.Threading.Tasks;
using FocusBox.Data.PushNotifications;

namespace FocusBox.Dependencies
{
    public interface IPushServiceRegistrator
    {
        string PnsHandle { get; }

        Task RegisterAtNativePushNotificator();

        Task<bool> RegisterAtPushHubCenter(PushHubConnectionParameters connectionParameters);
    }
}
