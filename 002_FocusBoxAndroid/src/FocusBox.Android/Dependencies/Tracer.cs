/*
 * Sends analytics events to Firebase through MainActivity. Every overload ends in the dictionary
 * one: a single name-value pair becomes a one-entry dictionary, and with no parameters the event
 * is logged without a bundle.
 */
using Android.OS;
using FocusBox.Dependencies;
using System.Collections.Generic;

namespace FocusBox.Droid.Dependencies
{
    public class Tracer : ITracer
    {
        public void TraceCustomEvent(string eventName)
        {
            TraceCustomEvent(eventName, null);
        }

        public void DebugWrite(string message)
        {
        }

        public void TraceCustomEvent(string eventName, string paramName, string value)
        {
            TraceCustomEvent(eventName, new Dictionary<string, string>() { { paramName, value } });
        }

        public void TraceCustomEvent(string eventName, IDictionary<string, string> parameters)
        {
            if(parameters == null)
            {
                MainActivity.FirebaseAnalytics.LogEvent(eventName, null);
                return;
            }
            Bundle b = new Bundle();
            foreach (var item in parameters)
            {
                // Each key is stored under the item-id parameter and its value under the item-name
                // parameter.
                b.PutString(global::Firebase.Analytics.FirebaseAnalytics.Param.ItemId, item.Key);
                b.PutString(global::Firebase.Analytics.FirebaseAnalytics.Param.ItemName, item.Value);
            }
            MainActivity.FirebaseAnalytics.LogEvent(eventName, b);
        }
    }
}
