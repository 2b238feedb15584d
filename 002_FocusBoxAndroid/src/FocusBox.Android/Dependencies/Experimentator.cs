/*
 * Answers experiment questions from the remote config values that MainActivity fetches, and passes
 * conversion events on to the app's tracing.
 */
using FocusBox.Dependencies;

namespace FocusBox.Droid.Dependencies
{
    public class Experimentator : IExperimentator
    {
        public void InitExperiment()
        {
            MainActivity.FetchRemoteConfig();
        }

        public bool IsPomodoroEnabled()
        {
            string pomodoroEnabledStr = MainActivity.GetStringValue("pomodoroTimer");
            // "2" is taken as the default value and is only logged; any value other than "1" turns
            // the pomodoro timer off.
            if(string.Equals(pomodoroEnabledStr, "2"))
            {
                App.TraceCustomEvent("GotDefaultForPomodoroExperiment");
            }
            return pomodoroEnabledStr == "1";
        }

        public void TraceActivation()
        {
        }

        public void TraceConversion(string eventName)
        {
            App.TraceCustomEvent(eventName);
        }
    }
}
