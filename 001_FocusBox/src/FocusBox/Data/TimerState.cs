/*
 * Timer phases; NotSet shares zero with NotActive, so both name one value.
 */
namespace FocusBox.Data
{
    public enum TimerState
    {
        NotActive = 0,
        NotSet = NotActive,
        Idle,
        Focused,
        Packing,
        Break
    }
}
