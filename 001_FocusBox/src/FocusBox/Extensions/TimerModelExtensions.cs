/*
 * Copies the counters saved in a DeviceState onto a timer model, and raises the missed-packing
 * counter when the pending state change adds a distracted chunk.
 */
using FocusBox.Data;
using FocusBox.Helpers;
using FocusBox.ViewModel;
using System.Linq;

namespace FocusBox.Extensions
{
    /// <summary>
    /// Расширения для модели таймера
    /// </summary>
    public static class TimerModelExtensions
    {
        /// <summary>
        /// Применить состояние устройства и изменение состояния таймера
        /// </summary>
        /// <param name="timerModel"></param>
        /// <param name="deviceState"></param>
        /// <param name="timerStateChange"></param>
        public static void ApplyStateChange(this ITimerModel timerModel, DeviceState deviceState, ResumeManager.TimerStateChange timerStateChange)
        {
            // Only a Pomodoro timer model has a short-break streak. Other models get just the
            // shared counters.
            if (timerModel is PomodoroTimerModel pomodoroTimerModel)
            {
                pomodoroTimerModel.ShortBreakStreak = deviceState.ShortBreakStreak;
            }
            timerModel.PlusFiveCount = deviceState.PlusFiveCount;
            timerModel.IsUserBreak = deviceState.IsUserBreak;

            // Adds one, however many distracted chunks the change contains.
            if (timerStateChange.ChunksToAdd.Any(c => c.ChunkType == ChunkType.Distracted))
            {
                timerModel.MissedPackingCounter++;
            }
        }
    }
}
