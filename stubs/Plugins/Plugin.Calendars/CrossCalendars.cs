// Stand-in for Plugin.Calendars: the phone's calendars and their events, kept in a file in the data folder.
using Plugin.Calendars.Abstractions;
using Stubs;

namespace Plugin.Calendars
{
    public static class CrossCalendars
    {
        public static ICalendars Current { get; } = new StoredCalendars();

        private class StoredCalendars : ICalendars
        {
            private const string FileName = "calendars.json";

            /// <summary>
            /// Events by the ExternalID of their calendar.
            /// </summary>
            private class Store
            {
                public List<Calendar> Calendars { get; set; }

                public Dictionary<string, List<CalendarEvent>> Events { get; set; } = new Dictionary<string, List<CalendarEvent>>();
            }

            /// <summary>
            /// A phone starts with one calendar of its own, primary and editable, with ExternalID "1".
            /// </summary>
            private Store Load()
            {
                var store = DataFolder.Load<Store>(FileName);
                store.Calendars ??= new List<Calendar> { new Calendar { ExternalID = "1", Name = "Calendar", CanEditEvents = true } };
                return store;
            }

            public Task<IList<Calendar>> GetCalendarsAsync()
            {
                lock (this)
                    return Task.FromResult<IList<Calendar>>(Load().Calendars);
            }

            /// <summary>
            /// The events of the calendar that overlap start to end.
            /// </summary>
            public Task<IList<CalendarEvent>> GetEventsAsync(Calendar calendar, DateTime start, DateTime end)
            {
                lock (this)
                {
                    var events = Load().Events.GetValueOrDefault(calendar.ExternalID) ?? new List<CalendarEvent>();
                    return Task.FromResult<IList<CalendarEvent>>(events.Where(e => e.Start <= end && e.End >= start).ToList());
                }
            }

            /// <summary>
            /// The app hands in only new events, so each is added.
            /// </summary>
            public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent)
            {
                lock (this)
                {
                    var store = Load();
                    if (!store.Calendars.Any(c => c.ExternalID == calendar.ExternalID && c.CanEditEvents))
                        return Task.FromException(new ArgumentException($"Calendar {calendar.ExternalID} takes no events."));

                    if (!store.Events.TryGetValue(calendar.ExternalID, out var events))
                        store.Events[calendar.ExternalID] = events = new List<CalendarEvent>();
                    events.Add(calendarEvent);
                    DataFolder.Save(FileName, store);
                }
                return Task.CompletedTask;
            }
        }
    }
}
