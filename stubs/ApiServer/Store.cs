// Stand-in for the vendor's server: the state it keeps (accounts, chat sessions, schedule, events, forms), saved as JSON in the data folder.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public class User
{
	public string Id { get; set; } = "";
	public string Email { get; set; } = "";
	public string PasswordHash { get; set; } = "";
	public string? Token { get; set; }
	public string ConfirmToken { get; set; } = "";
	public string? ResetToken { get; set; }
	public bool IsEmailConfirmed { get; set; }
	public bool PrivacyApproved { get; set; }
	public bool TermsOfUseApproved { get; set; }
	public string StimulationMode { get; set; } = "active";
	public string? ClinicianOf { get; set; }
	public DateTimeOffset DateJoined { get; set; }
	// Offset of the user's clock, taken from the last "timezone" the app sent.
	public int TzMinutes { get; set; }
	public bool? Flownauts { get; set; }
	public List<UserSession> Sessions { get; set; } = new();
	public List<ScheduleItem> Schedule { get; set; } = new();
	public List<StimEvent> Events { get; set; } = new();
	public List<MadrsResult> MadrsResults { get; set; } = new();
	public List<PromoterScore> PromoterScores { get; set; } = new();
	public Dictionary<string, JsonNode?> Features { get; set; } = new();
	public Dictionary<string, DateTimeOffset> Dismissed { get; set; } = new();
	public List<ClinicConnection> Clinics { get; set; } = new();
	public List<DateTimeOffset> Resets { get; set; } = new();
	public List<AppInstance> AppInstances { get; set; } = new();
	public List<DateTimeOffset> ActivationAttempts { get; set; } = new();
}

public class UserSession
{
	public string Id { get; set; } = "";
	public string SessionId { get; set; } = "";
	public string Status { get; set; } = "running";
	public DateTimeOffset DateStarted { get; set; }
	public DateTimeOffset? DateStopped { get; set; }
	public List<Delivered> Messages { get; set; } = new();
}

// A message as it was sent, with the answer recorded for it and the id of what the answer made.
public class Delivered
{
	public JsonObject Message { get; set; } = new();
	public string[]? Keys { get; set; }
	public JsonNode? Value { get; set; }
	public string? Made { get; set; }
}

public class ScheduleItem
{
	public string Id { get; set; } = "";
	public string ItemType { get; set; } = "";
	public string Title { get; set; } = "";
	public string Text { get; set; } = "";
	public bool Remind { get; set; }
	public DateTimeOffset DateScheduled { get; set; }
	public DateTimeOffset DateCreated { get; set; }
}

public class StimEvent
{
	public string EventId { get; set; } = "";
	public string Type { get; set; } = "";
	public string? Device { get; set; }
	public DateTimeOffset DateLogged { get; set; }
	public double Value { get; set; }
	public JsonNode? Data { get; set; }
}

public class MadrsResult
{
	public string Id { get; set; } = "";
	public DateTimeOffset Datetime { get; set; }
	public int TotalScore { get; set; }
	public int?[] Scores { get; set; } = new int?[9];
	public int SecondsSpent { get; set; }
}

public record PromoterScore(int Score, string? Feedback, DateTimeOffset Date);
public record AppInstance(string? Platform, string? AppVersion, string? AppId, string? FcmToken, DateTimeOffset Date);

public class ClinicConnection
{
	public string ClinicId { get; set; } = "";
	public string Status { get; set; } = "pending";
	public DateTimeOffset DateCreated { get; set; }
	public DateTimeOffset? DateJoined { get; set; }
}

public class Store
{
	public static readonly JsonSerializerOptions Json = new()
	{
		PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
		Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
	};

	public bool Seeded { get; set; }
	public List<User> Users { get; set; } = new();

	string path = "";
	string saved = "";

	public static Store Load(string path)
	{
		var store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Json)! : new Store();
		store.path = path;
		return store;
	}

	// Writes the file only when the state has changed since the last write.
	public void Save()
	{
		var text = JsonSerializer.Serialize(this, Json);
		if (text == saved)
		{
			return;
		}
		File.WriteAllText(path + ".tmp", text);
		File.Move(path + ".tmp", path, true);
		saved = text;
	}

	public User? ByEmail(string? email) =>
		Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

	public User? ByToken(string? token) => token == null ? null : Users.FirstOrDefault(u => u.Token == token);

	public User AddUser(string email, string password)
	{
		var user = new User
		{
			Id = NewId(12), Email = email, PasswordHash = Hash(password), ConfirmToken = NewToken(),
			DateJoined = DateTimeOffset.UtcNow, TzMinutes = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes,
		};
		Users.Add(user);
		return user;
	}

	public static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));

	public static string NewId(int length) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(length / 2));

	public static string Hash(string password)
	{
		var salt = RandomNumberGenerator.GetBytes(16);
		var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);
		return $"pbkdf2-sha256$100000${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
	}

	public static bool Verify(string password, string stored)
	{
		var parts = stored.Split('$');
		var hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[2]),
			int.Parse(parts[1], CultureInfo.InvariantCulture), HashAlgorithmName.SHA256, 32);
		return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[3]));
	}
}
