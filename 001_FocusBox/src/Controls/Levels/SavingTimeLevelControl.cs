/*
 * Level description with four text paragraphs and no image; the null image source makes the base
 * class skip adding one.
 */
using FocusBox.Resx;

namespace FocusBox.Controls.Levels
{
    public class SavingTimeLevelControl : LevelDescriptionControl
    {
        public SavingTimeLevelControl()
            : base(null, XAMLResources.Help_MainConcept, XAMLResources.Help_TimeBox_Part2, XAMLResources.Help_IdleTime_Part2, XAMLResources.Help_IdleTime_Part4)
        {
        }
    }
}
