using FocusBox.Data;

namespace FocusBox.Logic
{
    /// <summary>
    /// Timer flow: the state order and the rules shared by all flows.
    /// </summary>
    public abstract class Flow
    {
        protected Flow() { }

        public abstract TimerState GetNextTimerStateForCarousel(TimerState timerState);

        public abstract TimerState GetNextTimerStateForUserFinish(TimerState timerState);

        public abstract TimerState GetNextTimerStateForRefusedAward();

        /// <summary>
        /// The chunk created when the state runs out: a packing timeout breaks the box,
        /// an idle timeout makes a trash box, the other states create none.
        /// </summary>
        public static ChunkType? GetCompletedChunkTypeForTimeout(TimerState timerState)
        {
            switch (timerState)
            {
                case TimerState.Packing:
                    return ChunkType.Distracted;
                case TimerState.Idle:
                    return ChunkType.Idle;
                default:
                    return null;
            }
        }

        public static TimerState GetNextTimerStateForTimeout(TimerState timerState)
        {
            switch (timerState)
            {
                case TimerState.Focused:
                    return TimerState.Packing;
                case TimerState.Packing:
                case TimerState.Break:
                case TimerState.Idle:
                    return TimerState.Idle;
                default:
                    return TimerState.NotActive;
            }
        }

        /// <summary>
        /// A focused chunk made for a step that is still open earns the step a bonus.
        /// </summary>
        public static bool ShouldAwardStepBonus(Chunk completedChunk, Step step)
        {
            return completedChunk.ChunkType == ChunkType.Focused && !step.IsCompleted;
        }

        /// <summary>
        /// The step bonus is half of the chunk's Dordalia.
        /// </summary>
        public static int CalculateStepDordalia(int chunkDordalia)
        {
            return chunkDordalia / 2;
        }
    }
}
