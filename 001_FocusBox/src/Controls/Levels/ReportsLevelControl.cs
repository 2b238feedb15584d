/*
 * Level description for reports: two text paragraphs followed by the statistics gradient image.
 */
using FocusBox.Resx;

namespace FocusBox.Controls.Levels
{
    public class ReportsLevelControl : LevelDescriptionControl
    {
        public ReportsLevelControl()
            : base("reports_statistics_gradient.png", XAMLResources.Levels_Reports_Part1, XAMLResources.Levels_Reports_Part5)
        {
        }
    }
}
