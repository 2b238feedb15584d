using System;
using FocusBox.Data;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// Snapshot of the running timer from which a chunk is created
    /// </summary>
    public class ChunkData
    {
        public ChunkData(ITimerModel timer, DateTime endTime)
            : this(timer, endTime, timer.TimerState)
        {
        }

        public ChunkData(ITimerModel timer, DateTime endTime, TimerState timerState)
        {
            ContextModel = timer.CurrentContext;
            ContextId = ContextModel.Id;
            TodoItemId = ContextModel.CurrentTodoItem?.Id;
            StepId = ContextModel.CurrentStep?.Id;
            StartTime = timer.StartTime;
            EndTime = endTime;
            TimerState = timerState;
            PlusFiveCount = timer.PlusFiveCount;
            PlusFiveLengthMinutes = timer.PlusFiveLengthMinutes;
            // Time left is the planned end (start plus chunk length) minus the end time, clamped
            // at zero. For example, start 10:00 with length 25 min and end 10:20 gives 5 min,
            // while end 10:30 gives zero.
            var timeLeft = timer.StartTime + timer.ChunkLength - endTime;
            TimerLeftTime = timeLeft > TimeSpan.Zero ? timeLeft : TimeSpan.Zero;
        }

        public ContextModel ContextModel { get; }

        public string ContextId { get; }

        public string TodoItemId { get; }

        public string StepId { get; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimerState TimerState { get; }

        public int PlusFiveCount { get; }

        public int PlusFiveLengthMinutes { get; }

        /// <summary>
        /// Time that was still left of the chunk at its end
        /// </summary>
        public TimeSpan TimerLeftTime { get; }
    }
}
