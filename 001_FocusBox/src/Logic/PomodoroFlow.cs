/*
 * Supplies timer state transitions for the flow that includes a break, as one shared instance that
 * overrides the Flow transitions for carousel moves, user finishes and refused awards.
 */
using FocusBox.Data;

namespace FocusBox.Logic
{
    /// <summary>
    /// PomodoroFlow class.
    /// </summary>
    /// <seealso cref="FocusBox.Logic.Flow" />
    public class PomodoroFlow : Flow
    {
        private PomodoroFlow() { }

        /// <summary>
        /// The private constructor leaves this stateless object as the only instance.
        /// </summary>
        public static PomodoroFlow Instance { get; } = new PomodoroFlow();

        /// <summary>
        /// The full carousel cycle is Idle, Focused, Packing, Break, then Idle again; unlisted
        /// states give NotActive.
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
                    return TimerState.Break;
                case TimerState.Break:
                    return TimerState.Idle;
                default:
                    return TimerState.NotActive;
            }
        }

        /// <summary>
        /// Finishing Packing moves on to Break, while finishing Focused skips Packing and Break and
        /// returns to Idle.
        /// </summary>
        public override TimerState GetNextTimerStateForUserFinish(TimerState timerState)
        {
            switch (timerState)
            {
                case TimerState.Idle:
                case TimerState.Break:
                    return TimerState.Focused;
                case TimerState.Packing:
                    return TimerState.Break;
                case TimerState.Focused:
                    return TimerState.Idle;
                default:
                    return TimerState.NotActive;
            }
        }

        /// <summary>
        /// Unlike the non-pomodoro flow, a refused award still leads into Break rather than Idle.
        /// </summary>
        public override TimerState GetNextTimerStateForRefusedAward()
        {
            return TimerState.Break;
        }
    }
}
