/*
 * Static wrappers that forward screen-view and user-property calls to the platform IFirebase from
 * DependencyService. Each returns before resolving that service during a UI test run, so nothing
 * is sent.
 */
using Xamarin.Forms;

namespace FocusBox.Dependencies
{
    public abstract class Firebase
    {
        public static void SetScreenView(string screenName)
        {
            if (App.IsUITestRun)
                return;

            DependencyService.Get<IFirebase>().SetScreenView(screenName);
        }

        public static void SetScreenView(string screenName, string className)
        {
            if (App.IsUITestRun)
                return;

            DependencyService.Get<IFirebase>().SetScreenView(screenName, className);
        }

        public static void SetUserProperty(string name, string value)
        {
            if (App.IsUITestRun)
                return;

            DependencyService.Get<IFirebase>().SetUserProperty(name, value);
        }
    }
}
