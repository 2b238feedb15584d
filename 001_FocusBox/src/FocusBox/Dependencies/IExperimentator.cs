/*
 * Experiment setup, the Pomodoro check, and activation and conversion tracing.
 */
namespace FocusBox.Dependencies
{
    public interface IExperimentator
    {
        void InitExperiment();

        bool IsPomodoroEnabled();

        void TraceActivation();

        void TraceConversion(string eventName);
    }
}
