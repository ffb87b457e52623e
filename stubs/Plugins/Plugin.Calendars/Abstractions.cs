// Stand-in for Plugin.Calendars.Abstractions: the calendar and event types and the calls the app makes.
namespace Plugin.Calendars.Abstractions
{
    public interface ICalendars
    {
        Task<IList<Calendar>> GetCalendarsAsync();

        Task<IList<CalendarEvent>> GetEventsAsync(Calendar calendar, DateTime start, DateTime end);

        Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent);
    }

    public class Calendar
    {
        public string ExternalID { get; set; }

        public string Name { get; set; }

        public bool CanEditEvents { get; set; }
    }

    /// <summary>
    /// Unlike Plugin.Calendars' event, this stub's has no ExternalID, AllDay or Location.
    /// </summary>
    public class CalendarEvent
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}
