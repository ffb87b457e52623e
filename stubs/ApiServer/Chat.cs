// Stand-in for the vendor's server: the treatment program, chat sessions and archive, driven by content.json and each user's answers.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public partial class Api
{
	JsonArray Scripts => content["sessions"]!.AsArray();

	JsonObject? Script(string? id) => Scripts.FirstOrDefault(s => S(s, "id") == id)?.AsObject();

	List<JsonObject> ScriptMessages(string id) => Script(id)!["messages"]!.AsArray().Select(m => m!.AsObject()).ToList();

	object UserSessionJson(UserSession us)
	{
		var script = Script(us.SessionId)!;
		var index = Scripts.IndexOf(script);
		var session = new
		{
			id = us.SessionId, key = us.SessionId, type = "chat", title = S(script, "title"), index,
			background_image_url = S(script, "background_image_url"), color = S(script, "color"),
		};
		return new
		{
			id = us.Id, session, status = us.Status, index, stimulation_started = false,
			date_started = us.DateStarted, date_stopped = us.DateStopped,
		};
	}

	// A program item from a content entry, with every field the app reads.
	static object Item(JsonNode source, string type, string sessionType = "", bool dismissible = false,
		object? userSession = null, DateTimeOffset? scheduled = null, object? meta = null) => new
	{
		id = S(source, "id"), type, session_type = sessionType, title = S(source, "title") ?? "",
		description = S(source, "description") ?? "", background_image_url = S(source, "background_image_url") ?? "",
		is_dismissible = dismissible, always_enabled = B(source, "always_enabled") == true, duration = I(source, "duration") ?? 0,
		duration_hint = S(source, "duration_hint") ?? "", icon = (string?)null, user_session = userSession,
		color = S(source, "color"), date_scheduled = scheduled, meta,
	};

	IResult ProgramOverview(User u)
	{
		var scripts = Scripts.Select(s => s!.AsObject()).ToList();
		var finished = scripts.Select(s => u.Sessions.LastOrDefault(us => us.SessionId == S(s, "id") && us.Status == "finished")).ToList();
		var next = finished.IndexOf(null);
		var nextDate = u.Schedule.Where(i => i.ItemType == "session" && !Completed(u, i)).Select(i => (DateTimeOffset?)i.DateScheduled).Min();
		var sessions = scripts.Select((s, i) => Item(s, "chat-session", "chat", false,
			finished[i] == null ? null : UserSessionJson(finished[i]!), i == next ? nextDate : null)).ToList();
		var mandatory = Enumerable.Range(0, scripts.Count).FirstOrDefault(i => B(scripts[i], "mandatory") == true && finished[i] == null, -1);

		var items = content["items"]!;
		var recommended = new List<object>();
		if (mandatory < 0 && next >= 0)
		{
			recommended.Add(sessions[next]);
		}
		void Recommend(string type, bool dismissible = false, object? meta = null)
		{
			if (!u.Dismissed.ContainsKey(type))
			{
				recommended.Add(Item(items[type]!, type, "", dismissible, null, null, meta));
			}
		}
		if (!u.PrivacyApproved)
		{
			Recommend("privacy-policy");
		}
		if (!Stimulations(u).Any())
		{
			Recommend("intro-to-stimulation");
		}
		if (u.MadrsResults.All(r => r.Datetime < Now.AddDays(-7)))
		{
			Recommend("madrs-questionnaire", meta: new { order_num = u.MadrsResults.Count + 1, ask_for_promoter_score = u.PromoterScores.Count == 0 });
		}
		if (u.Flownauts == null)
		{
			Recommend("invite-flownauts", true);
		}

		var madrs = u.MadrsResults.OrderBy(r => r.Datetime).ToList();
		var activation = new Dictionary<string, object?>
		{
			["current"] = IntensiveDone(u),
			["total"] = IntensiveWeeks * IntensivePerWeek,
			// Per cent by which the score fell from the first result to the latest.
			["madrs-improvement"] = madrs.Count >= 2 && madrs[0].TotalScore > 0
				? Math.Round(100.0 * (madrs[0].TotalScore - madrs[^1].TotalScore) / madrs[0].TotalScore, 1) : 0,
			["feeling-response"] = F(u.Features.GetValueOrDefault("activation-completed-feeling"), "value"),
		};
		var alerts = new List<object>();
		if (ResetState(u).Item1 && !(u.Dismissed.TryGetValue("stimulation-reset-available-alert", out var dismissed) && dismissed > LastStimulation(u)))
		{
			alerts.Add(Item(items["stimulation-reset-available-alert"]!, "stimulation-reset-available-alert"));
		}

		var course = content["course"];
		return Ok(new
		{
			courses = new[]
			{
				new
				{
					id = S(course, "id"), key = S(course, "key"), title = S(course, "title"), description = S(course, "description"),
					enabled = B(course, "enabled"), locked = B(course, "locked"), sessions, color = S(course, "color"),
					background_image_url = S(course, "background_image_url"), thumbnail_image_url = S(course, "thumbnail_image_url"),
					completed_index = (next < 0 ? scripts.Count : next) - 1,
				},
			},
			mandatory_item = mandatory < 0 ? null : sessions[mandatory],
			recommended_items = recommended,
			stimulation_items = new[] { Item(items["activation-progress"]!, "activation-progress", meta: activation) },
			alert_items = alerts,
			// The vendor's own rule for asking is not known: a setting of the server decides (default no).
			ask_to_rate_app = cli["ask-to-rate"] == "true",
			has_clinic_invitation = u.Clinics.Any(c => c.Status == "pending"),
			earliest_stimulation = Earliest(u),
			web_browsing_permission = "allow-app-in-background",
		});
	}

	IResult Archive(User u) => Ok(new
	{
		sessions = u.Sessions.Where(us => us.Status == "finished").OrderByDescending(us => us.DateStopped)
			.Select(us => Item(Script(us.SessionId)!, "chat-session", "chat", false, UserSessionJson(us))),
		videos = content["videos"],
	});

	static string? Resumable(User u, string sessionId) =>
		u.Sessions.LastOrDefault(us => us.SessionId == sessionId && us.Status != "finished")?.Id;

	static IResult WithSession(User u, string id, Func<UserSession, IResult> action) =>
		u.Sessions.FirstOrDefault(us => us.Id == id) is UserSession us ? action(us) : Error(404, "not-found", "No such user session.");

	IResult CreateSession(User u, JsonNode? body)
	{
		var sessionId = S(body, "session_id");
		if (Script(sessionId) == null)
		{
			return Error(404, "not-found", "No such session.");
		}
		var us = new UserSession { Id = Store.NewId(12), SessionId = sessionId!, DateStarted = Now };
		u.Sessions.Add(us);
		var messages = Deliver(u, us, 0);
		return Ok(new { user_session = UserSessionJson(us), messages });
	}

	IResult GetSession(UserSession us) => Ok(new { user_session = UserSessionJson(us), messages = us.Messages.Select(Shown) });

	IResult SetStatus(UserSession us, JsonNode? body)
	{
		var status = S(body, "status");
		if (us.Status != "finished" && status is "stopped" or "running")
		{
			us.Status = status;
		}
		return Ok(new { user_session = UserSessionJson(us) });
	}

	// Sends the script on from the given message up to and including the first that needs an answer;
	// when none does, the session is finished.
	List<JsonObject> Deliver(User u, UserSession us, int from)
	{
		var script = ScriptMessages(us.SessionId);
		var batch = new List<JsonObject>();
		for (var i = from; i < script.Count; i++)
		{
			var message = Render(u, script[i]);
			us.Messages.Add(new Delivered { Message = Rebased(message, baseUrl, "{base}") });
			batch.Add((JsonObject)message.DeepClone());
			if (NeedsResponse(message))
			{
				return batch;
			}
		}
		us.Status = "finished";
		us.DateStopped = Now;
		return batch;
	}

	static bool NeedsResponse(JsonNode message) =>
		(S(message, "response_type") ?? "default-options") != "default-options" || F(message, "options") is JsonArray { Count: > 0 };

	// The message as the app gets it: no server-only keys, and a results message carries the user's results.
	static JsonObject Render(User u, JsonObject source)
	{
		var message = (JsonObject)source.DeepClone();
		message.Remove("schedule");
		message["text"] ??= "";
		message["type"] ??= "text";
		message["options"] ??= new JsonArray();
		foreach (var option in message["options"]!.AsArray())
		{
			option!.AsObject().Remove("goto");
		}
		if (S(message, "activity_type") == "madrs-feedback")
		{
			var results = u.MadrsResults.OrderBy(r => r.Datetime).ToList();
			message["text"] = S(message, "text")!.Replace("{score}", $"{results.LastOrDefault()?.TotalScore}");
			message["activity_state"] = new JsonObject { ["madrs_results"] = JsonSerializer.SerializeToNode(results, Store.Json) };
		}
		return message;
	}

	// A stored message keeps "{base}" in place of this run's address, so that each run serves it with its own.
	static JsonObject Rebased(JsonNode message, string from, string to) =>
		JsonNode.Parse(message.ToJsonString().Replace(from, to))!.AsObject();

	JsonObject Shown(Delivered d)
	{
		var message = Rebased(d.Message, "{base}", baseUrl);
		if (d.Keys is { Length: > 0 })
		{
			message["response_options"] = new JsonArray(d.Keys
				.Select(k => message["options"]!.AsArray().FirstOrDefault(o => S(o, "key") == k)?.DeepClone()).ToArray());
		}
		if (d.Value != null)
		{
			message["response_value"] = d.Value.DeepClone();
		}
		return message;
	}

	IResult Respond(User u, UserSession us, string messageId, string[]? keys, JsonNode? body)
	{
		var index = us.Messages.FindIndex(d => S(d.Message, "id") == messageId);
		if (us.Status == "finished" || index < 0 || !NeedsResponse(us.Messages[index].Message))
		{
			return Error(400, "not-answerable", "This message takes no answer now.");
		}
		var message = us.Messages[index].Message;
		keys = keys?.Where(k => k != "").ToArray() ?? [];
		var chosen = keys.Select(k => message["options"]!.AsArray().FirstOrDefault(o => S(o, "key") == k)).ToList();
		var min = Math.Max(I(message, "min_num_responses") ?? 1, 1);
		var max = I(message, "max_num_responses") ?? -1;
		var valid = !chosen.Contains(null) && S(message, "response_type") switch
		{
			"free-text" => S(body, "free_text") != null,
			"datetime" => D(body, "datetime") != null,
			"multiple-choice" => chosen.Count >= min && (max < 0 || chosen.Count <= max),
			_ => chosen.Count == 1,
		};
		if (!valid || (S(message, "activity_type") == "madrs" && Scores(body) == null))
		{
			return Error(400, "invalid-response", "The answer does not fit the message.");
		}

		// Answering again (a retry, or an earlier message) drops what came after it first.
		Truncate(u, us, index);
		var delivered = us.Messages[index];
		delivered.Keys = keys;
		delivered.Value = body?.DeepClone();
		var script = ScriptMessages(us.SessionId);
		var at = script.FindIndex(m => S(m, "id") == messageId);
		if (S(message, "activity_type") == "madrs")
		{
			delivered.Made = AddMadrs(u, body)!.Id;
		}
		if (F(script[at], "schedule") is JsonNode plan && D(body, "datetime") is DateTimeOffset when)
		{
			delivered.Made = AddScheduleItem(u, S(plan, "item_type")!, S(plan, "title"), S(plan, "text"), when, true).Id;
		}
		var jump = keys.Length == 1 ? S(F(script[at], "options")?.AsArray().FirstOrDefault(o => S(o, "key") == keys[0]), "goto") : null;
		var next = jump == null ? at + 1 : script.FindIndex(m => S(m, "id") == jump);
		return Ok(new { messages = Deliver(u, us, next) });
	}

	IResult Reset(User u, UserSession us, string messageId)
	{
		var index = us.Messages.FindIndex(d => S(d.Message, "id") == messageId);
		if (us.Status == "finished" || index < 0)
		{
			return Error(400, "not-resettable", "This message cannot be reset.");
		}
		Truncate(u, us, index);
		return Ok(new { message = Rebased(us.Messages[index].Message, "{base}", baseUrl) });
	}

	// Removes the answer of the message at index and every later message, with what their answers made.
	static void Truncate(User u, UserSession us, int index)
	{
		foreach (var made in us.Messages.Skip(index).Select(d => d.Made).OfType<string>())
		{
			u.Schedule.RemoveAll(i => i.Id == made);
			u.MadrsResults.RemoveAll(r => r.Id == made);
		}
		us.Messages.RemoveRange(index + 1, us.Messages.Count - index - 1);
		var kept = us.Messages[index];
		kept.Keys = null;
		kept.Value = null;
		kept.Made = null;
		us.Status = "running";
		us.DateStopped = null;
	}
}
