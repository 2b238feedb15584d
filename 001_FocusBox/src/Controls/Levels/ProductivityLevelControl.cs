/*
 * Level description for productivity: the two resource parts are joined into one label, placed
 * above the bad-day gradient image.
 */
using FocusBox.Resx;

namespace FocusBox.Controls.Levels
{
    public class ProductivityLevelControl : LevelDescriptionControl
    {
        public ProductivityLevelControl()
            : base("bad_day_gradient.png", XAMLResources.Levels_Productivity_Part1_1 + XAMLResources.Levels_Productivity_Part1_2)
        {
        }
    }
}
