/*
 * Traces custom events with no, one or several string parameters, and writes debug output.
 */
using System.Collections.Generic;

namespace FocusBox.Dependencies
{
    public interface ITracer
    {
        void TraceCustomEvent(string eventName);

        void TraceCustomEvent(string eventName, string paramName, string value);

        void TraceCustomEvent(string eventName, IDictionary<string, string> parameters);

        void DebugWrite(string message);
    }
}
