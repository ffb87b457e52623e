// Stand-in for the vendor's server: the app's api/v2 REST API on 127.0.0.1, every answer computed from its own state.
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using ApiServer;

var cli = new ConfigurationBuilder().AddCommandLine(args).Build();
var port = int.Parse(cli["port"] ?? Environment.GetEnvironmentVariable("ELRAVO_API_PORT") ?? "5080", CultureInfo.InvariantCulture);
if (port == 0)
{
	// Port 0 picks a free port; it is printed below so that a caller can read it.
	var probe = new TcpListener(IPAddress.Loopback, 0);
	probe.Start();
	port = ((IPEndPoint)probe.LocalEndpoint).Port;
	probe.Stop();
}
var baseUrl = $"http://127.0.0.1:{port}/";
var dataDir = Environment.GetEnvironmentVariable("ELRAVO_DATA")
	?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".elravo");
Directory.CreateDirectory(dataDir);
var dataFile = Path.Combine(dataDir, "apiserver.json");

var contentText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content.json")).Replace("{base}", baseUrl);
var content = JsonNode.Parse(contentText, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!.AsObject();
var api = new Api(Store.Load(dataFile), content, baseUrl, cli);
api.Seed();

var builder = WebApplication.CreateSlimBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
var app = builder.Build();
app.Map("/api/v2/{**rest}", (Func<HttpContext, Task<IResult>>)api.Handle);
app.MapGet("/app/confirm_email/{token}", api.ConfirmEmail);
app.MapGet("/app/reset_password/{token}", api.ResetPasswordForm);
app.MapPost("/app/reset_password/{token}", api.ResetPasswordSubmit);
app.MapGet("/app/sign_up/privacy/{lang}", api.PrivacyPage);
// Every picture the content names is this one-pixel placeholder.
app.MapGet("/media/{name}", () => Results.Bytes(Convert.FromBase64String(
	"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="), "image/png"));
await app.StartAsync();
Console.WriteLine($"[apiserver] listening on {baseUrl} (the app's MainApiUrl); data in {dataFile}");
await app.WaitForShutdownAsync();

namespace ApiServer
{
	public partial class Api(Store store, JsonObject content, string baseUrl, IConfiguration cli)
	{
		static readonly Regex EmailPattern = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		readonly byte[] firmwareZip = FirmwareZip(S(content["firmware"], "version")!);

		static DateTimeOffset Now => DateTimeOffset.UtcNow;

		public async Task<IResult> Handle(HttpContext context)
		{
			var request = context.Request;
			var path = request.Path.Value ?? "";
			path = path[Math.Min("/api/v2/".Length, path.Length)..];
			var segments = (path.EndsWith('/') ? path[..^1] : path).Split('/');
			JsonNode? body = null;
			var text = await new StreamReader(request.Body).ReadToEndAsync();
			var badJson = false;
			try
			{
				body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
			}
			catch (JsonException)
			{
				badJson = true;
			}
			var token = request.Headers.Authorization.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
			lock (store)
			{
				var result = badJson && segments[0] != "events"
					? Error(400, "invalid-json", "The body is not JSON.")
					: Route(request.Method, segments, body, request.Query, token);
				store.Save();
				return result;
			}
		}

		IResult Route(string method, string[] s, JsonNode? body, IQueryCollection query, string? token)
		{
			var route = method + " " + string.Join('/', s);
			switch (route)
			{
				case "POST auth": return Auth(body);
				case "POST register": return Register(body);
				case "POST reset_password": return ResetPassword(body);
			}
			if (method == "GET" && s is ["firmware", "files", var file] && file == S(content["firmware"], "version") + ".zip")
			{
				return Results.Bytes(firmwareZip, "application/zip");
			}
			var user = store.ByToken(token);
			if (user == null)
			{
				return Error(401, "not-authenticated", "Invalid token.");
			}
			if (TzMinutes(query["timezone"].FirstOrDefault() ?? S(body, "timezone")) is int tz)
			{
				user.TzMinutes = tz;
			}
			switch (route)
			{
				case "GET user": return Ok(UserJson(user));
				case "POST agreements": return Agreements(user, body);
				case "POST resend_confirmation_email": return ResendConfirmation(user);
				case "POST user/delete": return DeleteUser(user, body);
				case "POST user/feature": return SetFeature(user, body);
				case "POST app_instance": return AppInstance(user, body);
				case "GET program": return ProgramOverview(user);
				case "GET archive": return Archive(user);
				case "POST treatment_session": return CreateSession(user, body);
				case "GET schedule": return Schedule(user);
				case "GET next_stimulation": return NextStimulation(user);
				case "PUT next_stimulation": return PutNextStimulation(user, body);
				case "GET stimulation-schedule/v2": return StimulationSchedule(user);
				case "POST reset-stimulation": return ResetStimulation(user);
				case "PUT events": return PutEvents(user, body);
				case "GET profile": return Profile(user);
				case "POST form/madrs": return PostMadrs(user, body);
				case "POST form/promoter_score": return PromoterScore(user, body);
				case "POST overview/dismiss": return Dismiss(user, body);
				case "GET clinic/patient": return Ok(new { clinic_connections = user.Clinics.Select(ClinicConnectionJson) });
				case "POST clinic/patient": return SetClinicConnection(user, body);
				case "GET clinic/clinician": return ClinicianConnections(user);
				case "GET flownauts/user": return Ok(new { accepted = user.Flownauts == true });
				case "POST flownauts/user":
					user.Flownauts = B(body, "accept") ?? false;
					return Ok(new { });
				case "GET firmware/recovery": return Ok(new { firmware_update = Firmware() });
				case "POST license/register_owner": return RegisterLicenseOwner(user);
				case "POST license/resend_activation_code": return Ok(new { });
				case "GET license/main": return Ok(new { license = new { key = (string?)null, plan = (object?)null }, seats = new { members = Array.Empty<object>(), num_available = 0 } });
				case "POST license/member/invite":
				case "POST license/member/remove":
					return Error(403, "no-license", "The caller holds no licence.");
				case "POST license/member/invite/respond":
					return Error(403, "no-invitation", "There is no invitation to answer.",
						new { action = B(body, "is_accepted") == true ? "accept" : "decline", license = (object?)null });
			}
			return s switch
			{
				["stimulation", "init", _] when method == "GET" => Error(403, "stimulation-blocked", "No licence.",
					new { block_type = "no-license", is_subscription = (bool?)null, fix_url = (string?)null }),
				["treatment_session", "resumable", var sid] when method == "GET" => Ok(new { session_id = Resumable(user, sid) }),
				["treatment_session", var id] when method == "GET" => WithSession(user, id, us => GetSession(us)),
				["treatment_session", var id, "status"] when method == "PUT" => WithSession(user, id, us => SetStatus(us, body)),
				["treatment_session", var id, var mid, "response", .. var keys] when method == "PUT" && keys.Length <= 1 =>
					WithSession(user, id, us => Respond(user, us, mid, keys.FirstOrDefault()?.Split(','), body)),
				["treatment_session", var id, var mid, "reset"] when method == "POST" => WithSession(user, id, us => Reset(user, us, mid)),
				_ => Error(404, "not-found", $"No endpoint {route}."),
			};
		}

		// Puts the content's seed accounts into a new store, once.
		public void Seed()
		{
			var seed = content["seed"]!;
			if (store.Seeded)
			{
				return;
			}
			foreach (var entry in seed["users"]!.AsArray())
			{
				var user = store.AddUser(S(entry, "email")!, S(seed, "password")!);
				user.IsEmailConfirmed = B(entry, "confirmed") == true;
				user.PrivacyApproved = B(entry, "privacy") == true;
				user.TermsOfUseApproved = B(entry, "terms") == true;
				user.ClinicianOf = S(entry, "clinician_of");
				if (S(entry, "invited_to") is string clinic)
				{
					user.Clinics.Add(new ClinicConnection { ClinicId = clinic, DateCreated = Now.AddDays(-2) });
				}
				foreach (var past in F(entry, "madrs") as JsonArray ?? new JsonArray())
				{
					AddMadrs(user, past)!.Datetime = Now.AddDays(-(I(past, "days_ago") ?? 0));
				}
			}
			store.Seeded = true;
			store.Save();
		}

		// Accounts

		static object UserJson(User u) => new
		{
			id = u.Id, email = u.Email, privacy_approved = u.PrivacyApproved, terms_of_use_approved = u.TermsOfUseApproved,
			is_email_confirmed = u.IsEmailConfirmed, stimulation_mode = u.StimulationMode,
		};

		IResult Auth(JsonNode? body)
		{
			var user = store.ByEmail(S(body, "username"));
			if (user == null || !Store.Verify(S(body, "password") ?? "", user.PasswordHash))
			{
				return Error(400, "invalid-credentials", "Unable to log in with the given e-mail and password.");
			}
			user.Token ??= Store.NewToken();
			return Ok(new { user = UserJson(user), token = user.Token });
		}

		string? PasswordError(string password) =>
			password.Length < 8 ? "too-short-password"
			: content["common_passwords"]!.AsArray().Any(p => (string?)p == password.ToLowerInvariant()) ? "too-common-password"
			: null;

		IResult Register(JsonNode? body)
		{
			var email = S(body, "email")?.Trim().ToLowerInvariant() ?? "";
			var code = EmailPattern.IsMatch(email) ? PasswordError(S(body, "password") ?? "") : "invalid-email";
			if (code != null)
			{
				return Error(400, "invalid-value", "The e-mail or password is not accepted.",
					new { value_key = code == "invalid-email" ? "email" : "password", error_code = code });
			}
			if (store.ByEmail(email) != null)
			{
				return Error(409, "email-taken", "An account with this e-mail address exists.");
			}
			if (content["blocked_domains"]!.AsArray().Any(d => (string?)d == email.Split('@')[1]))
			{
				return Error(403, "email-blacklisted", "Sign-up is closed for this address.");
			}
			SendConfirmation(store.AddUser(email, S(body, "password")!));
			return Json(201, new { email });
		}

		void SendConfirmation(User user) =>
			Console.WriteLine($"[mail] to={user.Email} confirm={baseUrl}app/confirm_email/{user.ConfirmToken}");

		public IResult ConfirmEmail(string token)
		{
			lock (store)
			{
				var user = store.Users.FirstOrDefault(u => u.ConfirmToken == token);
				if (user == null)
				{
					return Page(404, "Unknown link", "This confirmation link is not valid.");
				}
				user.IsEmailConfirmed = true;
				store.Save();
				return Page(200, "Address confirmed", $"{user.Email} is confirmed. You can go back to the app.");
			}
		}

		IResult ResendConfirmation(User user)
		{
			if (!user.IsEmailConfirmed)
			{
				SendConfirmation(user);
			}
			return Ok(new { });
		}

		IResult ResetPassword(JsonNode? body)
		{
			// Always 200, so that the answer tells nobody which addresses have accounts.
			if (store.ByEmail(S(body, "email")) is User user)
			{
				user.ResetToken = Store.NewToken();
				Console.WriteLine($"[mail] to={user.Email} reset={baseUrl}app/reset_password/{user.ResetToken}");
			}
			return Ok(new { });
		}

		public IResult ResetPasswordForm(string token) => Page(200, "Choose a new password",
			"<form method=\"post\"><input type=\"password\" name=\"password\"> <button>Set password</button></form>");

		public async Task<IResult> ResetPasswordSubmit(string token, HttpRequest request)
		{
			var password = (await request.ReadFormAsync())["password"].ToString();
			lock (store)
			{
				var user = store.Users.FirstOrDefault(u => u.ResetToken == token);
				if (user == null)
				{
					return Page(404, "Unknown link", "This reset link is not valid or was used already.");
				}
				if (PasswordError(password) is string code)
				{
					return Page(400, "Password not accepted", code);
				}
				user.PasswordHash = Store.Hash(password);
				user.ResetToken = null;
				user.Token = null;
				store.Save();
				return Page(200, "Password changed", "You can log in with the new password.");
			}
		}

		public IResult PrivacyPage(string lang)
		{
			var privacy = content["privacy"]!.AsObject();
			var text = privacy[lang.Length >= 2 ? lang[..2].ToLowerInvariant() : lang] ?? privacy["en"];
			return Page(200, S(text, "title")!, S(text, "body")!);
		}

		static IResult Page(int status, string title, string body) => Results.Content(
			$"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1><p>{body}</p></body></html>",
			"text/html", null, status);

		static IResult Agreements(User user, JsonNode? body)
		{
			user.PrivacyApproved |= B(body, "privacy") == true;
			user.TermsOfUseApproved |= B(body, "terms_of_use") == true;
			return Ok(new { });
		}

		IResult DeleteUser(User user, JsonNode? body)
		{
			if (!Store.Verify(S(body, "password") ?? "", user.PasswordHash))
			{
				return Error(403, "password-mismatch", "The password does not match.");
			}
			if (user.ClinicianOf != null)
			{
				return Error(409, "deletion-blocked", "A clinician's account is closed by the clinic.", new { block_type = "clinician" });
			}
			store.Users.Remove(user);
			return Ok(new { });
		}

		static IResult SetFeature(User user, JsonNode? body)
		{
			if (S(body, "key") is not string key)
			{
				return Error(400, "invalid-value", "A feature needs a key.");
			}
			user.Features[key] = body!.DeepClone();
			return Ok(body);
		}

		IResult AppInstance(User user, JsonNode? body)
		{
			var app = content["app"];
			var version = int.TryParse(S(body, "app_version"), out var v) ? v : 0;
			var latest = int.Parse(cli["latest-build"] ?? $"{I(app, "latest_build")}", CultureInfo.InvariantCulture);
			var min = int.Parse(cli["min-build"] ?? $"{I(app, "min_build")}", CultureInfo.InvariantCulture);
			user.AppInstances.RemoveAll(i => i.AppId == S(body, "app_id") && i.Platform == S(body, "platform"));
			user.AppInstances.Add(new(S(body, "platform"), S(body, "app_version"), S(body, "app_id"), S(body, "fcm_token"), Now));
			return Ok(new { new_version_available = version < latest, update_link = S(app, "update_link"), force_update = version < min });
		}

		// Forms, clinic, licence, firmware

		IResult PostMadrs(User user, JsonNode? body)
		{
			if (AddMadrs(user, body) == null)
			{
				return Error(400, "invalid-value", "Nine scores, each 0 to 6 or null, are needed.");
			}
			return Ok(new { madrs_results = user.MadrsResults.OrderBy(r => r.Datetime) });
		}

		// Nine scores, each 0 to 6 or null; null when the body has anything else.
		static int?[]? Scores(JsonNode? body)
		{
			var scores = (F(body, "scores") as JsonArray)?.Select(n => n == null ? (int?)null
				: n is JsonValue v && v.TryGetValue(out int i) && i is >= 0 and <= 6 ? i : -1).ToArray();
			return scores is { Length: 9 } && !scores.Contains(-1) ? scores : null;
		}

		// Stores a result whose total is the sum of its scores.
		static MadrsResult? AddMadrs(User user, JsonNode? body)
		{
			if (Scores(body) is not int?[] scores)
			{
				return null;
			}
			var result = new MadrsResult
			{
				Id = Store.NewId(8), Datetime = Now, Scores = scores, TotalScore = scores.Sum() ?? 0,
				SecondsSpent = I(body, "seconds_spent") ?? 0,
			};
			user.MadrsResults.Add(result);
			return result;
		}

		static IResult PromoterScore(User user, JsonNode? body)
		{
			if (I(body, "score") is not (int score and >= 0 and <= 10))
			{
				return Error(400, "invalid-value", "The score must be 0 to 10.");
			}
			user.PromoterScores.Add(new(score, S(body, "feedback"), Now));
			return Ok(new { });
		}

		static IResult Dismiss(User user, JsonNode? body)
		{
			if (S(body, "item_type") is string type)
			{
				user.Dismissed[type] = Now;
			}
			return Ok(new { });
		}

		JsonNode? Clinic(string id) => content["clinics"]!.AsArray().FirstOrDefault(c => S(c!["clinic"], "id") == id);

		object ClinicConnectionJson(ClinicConnection c)
		{
			var clinic = Clinic(c.ClinicId);
			var invitedBy = F(clinic, "clinician")!.DeepClone().AsObject();
			invitedBy["clinic"] = null;
			return new { clinic = clinic?["clinic"], invited_by = invitedBy, status = c.Status, date_created = c.DateCreated, date_joined = c.DateJoined };
		}

		static IResult SetClinicConnection(User user, JsonNode? body)
		{
			// A declined invitation can still be accepted later, from the clinic page.
			var connection = user.Clinics.FirstOrDefault(c => c.ClinicId == S(body, "clinic") && c.Status is "pending" or "dismissed");
			if (connection == null)
			{
				return Error(404, "not-found", "No open invitation from this clinic.");
			}
			var accept = B(body, "accept") == true;
			connection.Status = accept ? "active" : "dismissed";
			connection.DateJoined = accept ? Now : null;
			return Ok(new { });
		}

		IResult ClinicianConnections(User user)
		{
			var clinic = user.ClinicianOf == null ? null : Clinic(user.ClinicianOf);
			var clinician = F(clinic, "clinician")?.DeepClone().AsObject();
			if (clinician != null)
			{
				clinician["clinic"] = clinic!["clinic"]!.DeepClone();
			}
			return Ok(new { is_active_clinician = clinician != null, clinician_connections = clinician == null ? new JsonArray() : new JsonArray(clinician) });
		}

		// The licence part always refuses: every code is unknown, and after five tries in a day the caller must wait.
		static IResult RegisterLicenseOwner(User user)
		{
			user.ActivationAttempts.RemoveAll(t => t < Now.AddDays(-1));
			var resetAt = (user.ActivationAttempts.Count > 0 ? user.ActivationAttempts.Min() : Now).AddDays(1);
			if (user.ActivationAttempts.Count >= 5)
			{
				return Error(403, "user-not-allowed", "Too many attempts.", new { attempts_reset_datetime = resetAt, num_attempts_remaining = 0 });
			}
			user.ActivationAttempts.Add(Now);
			return Error(404, "not-found", "No licence has this activation code.",
				new { attempts_reset_datetime = resetAt, num_attempts_remaining = 5 - user.ActivationAttempts.Count });
		}

		object Firmware()
		{
			var firmware = content["firmware"]!.DeepClone().AsObject();
			firmware["checksum"] = Crc32(firmwareZip);
			firmware["firmware_zip_url"] = $"{baseUrl}api/v2/firmware/files/{S(firmware, "version")}.zip";
			return firmware;
		}

		static byte[] FirmwareZip(string version)
		{
			using var stream = new MemoryStream();
			using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
			{
				var entry = zip.CreateEntry("manifest.json");
				entry.LastWriteTime = new DateTimeOffset(2023, 6, 1, 12, 0, 0, TimeSpan.Zero);
				using var writer = new StreamWriter(entry.Open());
				writer.Write($"{{\"firmware_version\":\"{version}\"}}");
			}
			return stream.ToArray();
		}

		static long Crc32(byte[] bytes)
		{
			var crc = 0xFFFFFFFFu;
			foreach (var b in bytes)
			{
				crc ^= b;
				for (var k = 0; k < 8; k++)
				{
					crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
				}
			}
			return ~crc;
		}

		// JSON helpers

		static JsonNode? F(JsonNode? node, string key) => (node as JsonObject)?[key];
		static string? S(JsonNode? node, string key) => F(node, key) is JsonValue v && v.TryGetValue(out string? s) ? s : null;
		static bool? B(JsonNode? node, string key) => F(node, key) is JsonValue v && v.TryGetValue(out bool b) ? b : null;
		static int? I(JsonNode? node, string key) => F(node, key) is JsonValue v && v.TryGetValue(out int i) ? i : null;
		static double? N(JsonNode? node, string key) => F(node, key) is JsonValue v && v.TryGetValue(out double d) ? d : null;
		static DateTimeOffset? D(JsonNode? node, string key) =>
			DateTimeOffset.TryParse(S(node, key), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d : null;

		static IResult Ok(object? value) => Results.Json(value, Store.Json);
		static IResult Json(int status, object value) => Results.Json(value, Store.Json, statusCode: status);
		static IResult Error(int status, string code, string detail, object? meta = null) =>
			Json(status, new { error_code = code, meta, detail });

		// Reads "(UTC+01:00) …" or "GMT-05:30" style names; null when the text gives no offset.
		static int? TzMinutes(string? name)
		{
			if (name == null)
			{
				return null;
			}
			var m = Regex.Match(name, @"(?:UTC|GMT)\s*([+-])(\d{1,2})(?::?(\d{2}))?");
			if (m.Success)
			{
				var minutes = int.Parse(m.Groups[2].Value) * 60 + (m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0);
				return m.Groups[1].Value == "-" ? -minutes : minutes;
			}
			return Regex.IsMatch(name, @"\b(UTC|GMT)\b") ? 0 : null;
		}
	}
}
