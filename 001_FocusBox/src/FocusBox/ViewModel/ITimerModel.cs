/*
 * Declares what a timer view model offers its page. It covers the running state and context, the
 * start time, chunk length and time left, the plus-five and missed-packing counters, and the two
 * actions shown. Its calls start a chunk or a user break, reset, handle a completed chunk, pause
 * and resume the tick, and pick the next state. A model is bound to its page through SetPage, and
 * the example timer models call it before they read the context from page.Timer.
 */
using System;
using FocusBox.Data;

namespace FocusBox.ViewModel
{
    public interface ITimerModel
    {
        TimerState TimerState { get; set; }

        ContextModel CurrentContext { get; set; }

        DateTime StartTime { get; }

        TimeSpan ChunkLength { get; }

        TimeSpan TimeLeft { get; }

        bool StepTooLong { get; }

        string ExplainText { get; }

        DateTime LastFocusedTimerStart { get; set; }

        bool IsUserBreak { get; set; }

        int PlusFiveCount { get; set; }

        int PlusFiveLengthMinutes { get; }

        int MissedPackingCounter { get; set; }

        bool IsTimerMute { get; }

        TimerPage Page { get; }

        TimerAction FirstAction { get; }

        TimerAction SecondAction { get; }

        bool CompactModeAvailable { get; set; }

        bool ShouldExplainFlow { get; set; }

        bool ShouldNotExplainFlow { get; }

        double FocusedOvertimeMinutesLength { get; }

        SettingsModel Settings { get; }

        void SetPage(TimerPage page);

        /// <summary>
        /// TimerStartTime may lie in the past: the resume code restarts AppData.Timer at the start
        /// time its replay reached, with no overridden length and isStartByUser false.
        /// </summary>
        void StartTimer(TimerState TimerState, DateTime TimerStartTime, double? overriddenChunkLengthMinutes = null, bool isStartByUser = true);

        void StartUserBreak(double breakLength);

        void Reset();

        void HandleChunkComplete();

        void SuspendTick();

        void ResumeTick();

        /// <summary>
        /// These three next-state queries match the abstract ones of Flow, whose subclasses set the
        /// state order.
        /// </summary>
        TimerState GetNextTimerStateForCarousel(TimerState timerState);

        TimerState GetNextTimerStateForUserFinish(TimerState timerState);

        TimerState GetNextTimerStateForRefusedAward();
    }
}
