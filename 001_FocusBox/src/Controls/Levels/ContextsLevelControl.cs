/*
 * Level description for contexts: one text paragraph followed by the contexts gradient image.
 */
using FocusBox.Resx;

namespace FocusBox.Controls.Levels
{
    public class ContextsLevelControl : LevelDescriptionControl
    {
        public ContextsLevelControl()
            : base("contexts_gradient.png", XAMLResources.Levels_Contexts_Part1)
        {
        }
    }
}
