/*
 * Supplies timer state transitions for the flow without a break, as one shared instance that
 * overrides the Flow transitions for carousel moves, user finishes and refused awards.
 */
using FocusBox.Data;

namespace FocusBox.Logic
{
    /// <summary>
    /// Non-pomodoro flow class.
    /// </summary>
    /// <seealso cref="FocusBox.Logic.Flow" />
    public class NonPomodoroFlow : Flow
    {
        private NonPomodoroFlow() { }

        /// <summary>
        /// The private constructor leaves this stateless object as the only instance.
        /// </summary>
        public static NonPomodoroFlow Instance { get; } = new NonPomodoroFlow();

        /// <summary>
        /// The carousel cycle is Idle, Focused, Packing, then Idle again. Break is never produced
        /// here and leads straight to Idle, and unlisted states give NotActive.
        /// </summary>
        public override TimerState GetNextTimerStateForCarousel(TimerState timerState)
        {
            switch (timerState)
            {
                case TimerState.Idle:
                    return TimerState.Focused;
                case TimerState.Focused:
                    return TimerState.Packing;
                case TimerState.Packing:
                case TimerState.Break:
                    return TimerState.Idle;
                default:
                    return TimerState.NotActive;
            }
        }

        /// <summary>
        /// Finishing Focused or Packing returns to Idle, while Idle or Break start a new Focused
        /// period.
        /// </summary>
        public override TimerState GetNextTimerStateForUserFinish(TimerState timerState)
        {
            switch (timerState)
            {
                case TimerState.Idle:
                case TimerState.Break:
                    return TimerState.Focused;
                case TimerState.Focused:
                case TimerState.Packing:
                    return TimerState.Idle;
                default:
                    return TimerState.NotActive;
            }
        }

        /// <summary>
        /// A refused award drops back to Idle because this flow has no Break step.
        /// </summary>
        public override TimerState GetNextTimerStateForRefusedAward()
        {
            return TimerState.Idle;
        }
    }
}
