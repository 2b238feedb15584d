using FocusBox.Data;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// A pomodoro timer that does not run: it shows the flow while it is explained
    /// </summary>
    public class ExampleTimerModel : PomodoroTimerModel
    {
        public ExampleTimerModel(TimerPage page)
        {
            IsTest = true;
            SetPage(page);
            CurrentContext = page.Timer.CurrentContext;
            ChunkLength = Settings.GetChunkLength(TimerState.Focused);
        }
    }
}
