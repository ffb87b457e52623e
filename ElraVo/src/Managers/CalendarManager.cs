/*
 * Copies uncompleted schedule items into the device's default calendar as 30-minute events. Items
 * that already have a matching event are skipped, so repeated updates do not duplicate entries.
 */
using ElraVo.Api;
using ElraVo.Models;
using System;
using System.Threading.Tasks;
using ElraVo.Api.V2;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;

namespace ElraVo.Managers
{
	public class CalendarManager
	{
		/// <summary>
		/// Returns without changes when there is no editable default calendar, no schedule or no
		/// schedule items.
		/// </summary>
		public async Task UpdateCalendar(ScheduleResponseModel schedule)
		{
			var defaultCalendar = await this.FindDefaultCalendar();

			if (defaultCalendar == null || schedule == null || schedule.ScheduleItems == null)
			{
				return;
			}

			foreach (var scheduleItem in schedule.ScheduleItems)
			{
				// An item at 10:00 becomes an event from 10:00 to 10:30 named after the item's
				// Title, with its Text as the description.
				if (!scheduleItem.Completed && !await this.IsEventInCalendar(defaultCalendar, scheduleItem))
				{
					var calendarEvent = new CalendarEvent()
					{
						Name = scheduleItem.Title,
						Description = scheduleItem.Text,
						Start = scheduleItem.LocalDateScheduled.DateTime,
						End = scheduleItem.LocalDateScheduled.DateTime + TimeSpan.FromMinutes(30),
					};

					await CrossCalendars.Current.AddOrUpdateEventAsync(defaultCalendar, calendarEvent);
				}
			}
		}
        
		/// <summary>
		/// Searches one minute either side of the scheduled time and matches on both name and
		/// description. An item whose title or text has changed is therefore added again as a new
		/// event.
		/// </summary>
		private async Task<bool> IsEventInCalendar(Plugin.Calendars.Abstractions.Calendar calendar, ScheduleItemModel scheduleItem)
		{
			var events = await CrossCalendars.Current.GetEventsAsync(calendar,
				start: scheduleItem.LocalDateScheduled.DateTime - TimeSpan.FromMinutes(1),
				end: scheduleItem.LocalDateScheduled.DateTime + TimeSpan.FromMinutes(1));

			foreach (var calendarEvent in events)
			{
				if (calendarEvent.Name == scheduleItem.Title && calendarEvent.Description == scheduleItem.Text)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The default calendar id comes from the platform's INativeCalendar service. A calendar
		/// that matches the id but cannot be edited yields null.
		/// </summary>
		private async Task<Plugin.Calendars.Abstractions.Calendar> FindDefaultCalendar()
		{
			string defaultCalendarId = "";
			defaultCalendarId = Xamarin.Forms.DependencyService.Get<INativeCalendar>().DefaultCalendarId;

			var allCalendarsList = await CrossCalendars.Current.GetCalendarsAsync();
			foreach(var calendar in allCalendarsList)
			{
				if (calendar.ExternalID == defaultCalendarId)
				{
					if (calendar.CanEditEvents)
					{
						return calendar;
					}
				}
			}
			return null;
		}
	}
}
