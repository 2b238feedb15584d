/*
 * Level description for tasks: two text paragraphs followed by the to-do gradient image.
 */
using FocusBox.Resx;

namespace FocusBox.Controls.Levels
{
    public class TasksLevelControl : LevelDescriptionControl
    {
        public TasksLevelControl()
            : base("tasks_todo_gradient.png", XAMLResources.Levels_Tasks_Part1, XAMLResources.Levels_Tasks_Part2)
        {
        }
    }
}
