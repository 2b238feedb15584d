/*
 * Level description for steps: three labels, the middle one made by joining two resource strings,
 * followed by the step status image.
 */
using FocusBox.Resx;

namespace FocusBox.Controls.Levels
{
    public class StepsLevelControlv2 : LevelDescriptionControl
    {
        public StepsLevelControlv2()
            : base("step_status_gradient.png", XAMLResources.Levels_Steps_v2_Part1, XAMLResources.Levels_Steps_v2_Part2_1 + XAMLResources.Levels_Steps_v2_Part2_2, XAMLResources.Levels_Steps_v2_Part3)
        {
        }
    }
}
