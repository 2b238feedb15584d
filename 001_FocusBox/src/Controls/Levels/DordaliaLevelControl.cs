/*
 * Level description with four text paragraphs and no image; the null image source makes the base
 * class skip adding one.
 */
using FocusBox.Resx;

namespace FocusBox.Controls.Levels
{
    public class DordaliaLevelControl : LevelDescriptionControl
    {
        public DordaliaLevelControl()
            : base(null, XAMLResources.Help_MainConcept, XAMLResources.Help_Dordalia_Part2, XAMLResources.Help_Dordalia_Part3, XAMLResources.Help_Dordalia_Part4)
        {
        }
    }
}
