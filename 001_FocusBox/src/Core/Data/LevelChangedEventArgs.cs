/*
 * Carries the level before and after a change, for level-change event handlers.
 */
using FocusBox.Logic;

namespace FocusBox.Data
{
    public class LevelChangedEventArgs
    {
        public Level PreviousLevel
        {
            get;
            set;
        }

        public Level NewLevel
        {
            get;
            set;
        }
    }
}
