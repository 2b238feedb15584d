/*
 * A calendar event model type declared with no members.
 */
namespace FocusBox.Data
{
    public class CalendarEventModel
    {
    }
}
