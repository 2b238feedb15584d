/*
 * Blocking wrappers around Xamarin.Essentials SecureStorage: Get and Set run the async call on a
 * thread-pool task and block on Result or Wait, so failures surface wrapped in AggregateException.
 * Remove is already synchronous.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace FocusBox.Dependencies
{
    public class SyncSecureStorage
    {
        public static string Get(string key)
        {
            var task = Task.Run(async () =>
            {
                return await SecureStorage.GetAsync(key);
            });

            return task.Result;
        }

        public static void Set(string key, string value)
        {
            var task = Task.Run(async () =>
            {
                await SecureStorage.SetAsync(key, value);
            });

            task.Wait();
        }

        public static void Remove(string key)
        {
            SecureStorage.Remove(key);
        }
    }
}
