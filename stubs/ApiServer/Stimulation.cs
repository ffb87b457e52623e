// Stand-in for the vendor's server: stimulation events, the stimulation schedule and the next allowed stimulation, computed from the stored events.
using System.Text.Json.Nodes;

namespace ApiServer;

public partial class Api
{
	// The default plan: 3 intensive weeks of 5 sessions, then maintenance weeks of 2. A day counts as a
	// session once its stimulation adds up to 1500 s.
	const int IntensiveWeeks = 3, IntensivePerWeek = 5, MaintenancePerWeek = 2, PlanWeeks = 8, DaySeconds = 1500;

	record Week(int Index, DateTime Start, DateTime End, int Slots);

	static IEnumerable<StimEvent> Stimulations(User u) => u.Events.Where(e => e.Type is "stimulation" or "stimulation-in-clinic");

	static DateTimeOffset LastStimulation(User u) => Stimulations(u).Select(e => e.DateLogged).DefaultIfEmpty(DateTimeOffset.MinValue).Max();

	static int StimulatedTime(User u) => (int)Stimulations(u).Sum(e => e.Value);

	// Days are the user's own, by the offset of the time zone the app last sent.
	static DateTime Day(User u, DateTimeOffset time) => time.ToOffset(TimeSpan.FromMinutes(u.TzMinutes)).Date;

	static DateTimeOffset DayStart(User u, DateTime day) => new(day, TimeSpan.FromMinutes(u.TzMinutes));

	static HashSet<DateTime> CompletedDays(User u) => Stimulations(u).GroupBy(e => Day(u, e.DateLogged))
		.Where(g => g.Sum(e => e.Value) >= DaySeconds).Select(g => g.Key).ToHashSet();

	static int DoneIn(Week w, HashSet<DateTime> done) => done.Count(d => d >= w.Start && d < w.End);

	// One period for each start of the plan: the first stimulation (before it, the sign-up) and every reset.
	// A period runs until the next one starts; the last one shows at least the plan's weeks and the current one.
	static List<List<Week>> Periods(User u)
	{
		var today = Day(u, Now);
		var first = Stimulations(u).Select(e => Day(u, e.DateLogged)).DefaultIfEmpty(Day(u, u.DateJoined)).Min();
		var starts = u.Resets.Select(r => Day(u, r)).Append(first).Distinct().Order().ToList();
		var periods = new List<List<Week>>();
		for (var p = 0; p < starts.Count; p++)
		{
			DateTime? limit = p + 1 < starts.Count ? starts[p + 1] : null;
			var weeks = new List<Week>();
			for (var i = 0; ; i++)
			{
				var start = starts[p].AddDays(7 * i);
				if (limit != null ? start >= limit : i >= PlanWeeks && start > today)
				{
					break;
				}
				var end = limit < start.AddDays(7) ? limit.Value : start.AddDays(7);
				weeks.Add(new Week(i, start, end, i < IntensiveWeeks ? IntensivePerWeek : MaintenancePerWeek));
			}
			periods.Add(weeks);
		}
		return periods;
	}

	static IEnumerable<string> Slots(Week w, HashSet<DateTime> done, DateTime today)
	{
		var completed = DoneIn(w, done);
		var inWeek = today >= w.Start && today < w.End;
		var daysLeft = today >= w.End ? 0 : (w.End - (inWeek ? today : w.Start)).Days - (inWeek && done.Contains(today) ? 1 : 0);
		for (var j = 0; j < Math.Min(7, Math.Max(w.Slots, completed)); j++)
		{
			yield return j < completed ? "completed"
				: j - completed >= daysLeft ? "missed"
				: j == completed && inWeek && !done.Contains(today) ? "waiting-today"
				: "waiting";
		}
	}

	static int IntensiveDone(User u)
	{
		var done = CompletedDays(u);
		return Periods(u)[^1].Where(w => w.Index < IntensiveWeeks).Sum(w => Math.Min(w.Slots, DoneIn(w, done)));
	}

	// The start of today while a session is still open today; otherwise the next day, or the next week
	// once this week's sessions are done.
	static DateTimeOffset Earliest(User u)
	{
		var today = Day(u, Now);
		var done = CompletedDays(u);
		var week = Periods(u)[^1].FirstOrDefault(w => w.Start <= today && today < w.End);
		if (week != null && DoneIn(week, done) >= week.Slots)
		{
			return DayStart(u, week.End);
		}
		return DayStart(u, done.Contains(today) ? today.AddDays(1) : today);
	}

	// A reset is offered after a week without stimulation. The block types are the app's own names;
	// "disabled" is used while the user is still stimulating.
	static (bool, string) ResetState(User u)
	{
		var last = LastStimulation(u);
		return !Stimulations(u).Any() ? (false, "never-stimulated")
			: u.Resets.Any(r => r > last) ? (false, "not-enough-time-since-reset")
			: Now - last < TimeSpan.FromDays(7) ? (false, "disabled")
			: (true, "");
	}

	IResult StimulationSchedule(User u)
	{
		var today = Day(u, Now);
		var done = CompletedDays(u);
		var (canReset, block) = ResetState(u);
		return Ok(new
		{
			periods = Periods(u).Select(weeks => new
			{
				max_num_intensive_per_week = IntensivePerWeek, max_num_maintenance_per_week = MaintenancePerWeek,
				num_intensive_weeks = IntensiveWeeks,
				weeks = weeks.Select(w => new
				{
					week_start_datetime = DayStart(u, w.Start), week_end_datetime = DayStart(u, w.End).AddSeconds(-1),
					week_index = w.Index, sessions = Slots(w, done, today).Select(status => new { status }),
				}),
			}),
			stimulated_time = StimulatedTime(u),
			can_reset = canReset,
			reset_block_type = block,
		});
	}

	static IResult ResetStimulation(User u)
	{
		if (!ResetState(u).Item1)
		{
			return Error(400, "reset-not-allowed", "The schedule cannot be reset now.");
		}
		u.Resets.Add(Now);
		return Ok(new { });
	}

	static IResult NextStimulation(User u) => Ok(new
	{
		earliest_stimulation = Earliest(u),
		scheduled_stimulation = u.Schedule.Where(i => i.ItemType == "stimulation" && i.DateScheduled > Now && !Completed(u, i))
			.Select(i => (DateTimeOffset?)i.DateScheduled).Max(),
		wizard_type = CompletedDays(u).Count >= 3 ? "short" : "default",
	});

	IResult PutNextStimulation(User u, JsonNode? body)
	{
		if (D(body, "datetime") is not DateTimeOffset when)
		{
			return Error(400, "invalid-value", "A datetime is needed.");
		}
		u.Schedule.RemoveAll(i => i.ItemType == "stimulation" && !Completed(u, i));
		var reminder = content["stimulation_reminder"];
		AddScheduleItem(u, "stimulation", S(reminder, "title"), S(reminder, "text"), when, B(body, "remind") ?? false);
		return Ok(new { });
	}

	static ScheduleItem AddScheduleItem(User u, string type, string? title, string? text, DateTimeOffset when, bool remind)
	{
		var item = new ScheduleItem
		{
			Id = Store.NewId(8), ItemType = type, Title = title ?? "", Text = text ?? "", Remind = remind,
			DateScheduled = when.ToUniversalTime(), DateCreated = Now,
		};
		u.Schedule.Add(item);
		return item;
	}

	// A stimulation item is done by a stimulation on or after its day; a session item by a chat session
	// started after it was made and finished.
	static bool Completed(User u, ScheduleItem item) => item.ItemType == "stimulation"
		? Stimulations(u).Any(e => e.DateLogged >= DayStart(u, Day(u, item.DateScheduled)))
		: u.Sessions.Any(us => us.Status == "finished" && us.DateStarted > item.DateCreated);

	static IResult Schedule(User u) => Ok(new
	{
		schedule_items = u.Schedule.OrderBy(i => i.DateScheduled).Select(i => new
		{
			id = i.Id, item_type = i.ItemType, completed = Completed(u, i), remind = i.Remind, title = i.Title,
			text = i.Text, date_scheduled = i.DateScheduled,
		}),
	});

	// Upserts by event_id and skips malformed entries; always 200, or the app would resend forever.
	static IResult PutEvents(User u, JsonNode? body)
	{
		foreach (var e in body as JsonArray ?? new JsonArray())
		{
			if (S(e, "event_id") is not string id || S(e, "type") is not string type || D(e, "date_logged") is not DateTimeOffset date)
			{
				continue;
			}
			u.Events.RemoveAll(x => x.EventId == id);
			u.Events.Add(new StimEvent
			{
				EventId = id, Type = type, Device = S(e, "device"), DateLogged = date, Value = N(e, "value") ?? 0,
				Data = F(e, "data")?.DeepClone(),
			});
		}
		return Ok(new { });
	}

	static IResult Profile(User u) => Ok(new
	{
		completed_tasks = u.Schedule.Count(i => Completed(u, i)),
		completed_sessions = u.Sessions.Count(us => us.Status == "finished"),
		stimulated_time = StimulatedTime(u),
		madrs_results = u.MadrsResults.OrderBy(r => r.Datetime),
	});
}
