using FocusBox.Data;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// A timer without breaks that does not run: it shows the flow while it is explained
    /// </summary>
    public class ExampleTimerModelWithoutBreaks : NoPomodoroTimerModel
    {
        public ExampleTimerModelWithoutBreaks(TimerPage page)
        {
            IsTest = true;
            SetPage(page);
            CurrentContext = page.Timer.CurrentContext;
            ChunkLength = Settings.GetChunkLength(TimerState.Focused);
        }
    }
}
