/*
 * Collects log messages, given directly or through a factory, and pushes them together.
 */
using System;

namespace FocusBox.Dependencies
{
    public interface ILogTracer
    {
        void CollectLog(string message);

        void CollectLog(Func<string> logAction);

        void PushCollectedLog();
    }
}
