/*
 * Declares calendar operations for an implementing class: syncing calendars with the app database,
 * deleting groups of events, and returning event models for a named calendar.
 */
using FocusBox.Data;
using System.Collections.Generic;

namespace FocusBox.DependencyServices
{
    public interface CalendarInterface
    {
        void SyncCalendarsToAppDatabase();
        void SynchronizeLocalCalendarDatabaseWithDeviceCalendars();
        void DeleteAllFocusBoxCalendarEvents();
        void DeleteMicrosoftExchangeCalendarEvents();
        List<CalendarEventModel> GetCalendarEventModelsByCalendarName(string calendarName);
    }
}
