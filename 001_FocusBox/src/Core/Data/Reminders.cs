/*
 * Lists reminder types; Focused returns all except When_Chunk_Finished, rebuilt on each access.
 */
using System;
using System.Linq;

namespace FocusBox.Data
{
    public static class Reminders
    {
        public static ReminderType[] All => (ReminderType[])Enum.GetValues(typeof(ReminderType));
        public static ReminderType[] Focused => All.Where(x => x != ReminderType.When_Chunk_Finished).ToArray();
    }
}
