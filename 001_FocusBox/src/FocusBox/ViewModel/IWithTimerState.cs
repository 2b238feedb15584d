/*
 * Interface for types that expose a read-only timer state.
 */
using FocusBox.Data;

namespace FocusBox.ViewModel
{
    public interface IWithTimerState
    {
        TimerState TimerState { get; }
    }
}
