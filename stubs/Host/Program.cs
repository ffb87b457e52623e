// The start (stand-in for the phone): points the app at its server, launches its launcher activity on the Android stand-in, runs its main thread, prints its screen whenever it changes and does what the typed lines say.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Acr.UserDialogs;
using Android.Content;
using Android.Host;
using Plugin.LocalNotification;
using Xamarin.Forms;

namespace ElraVo.Host
{
	static class Program
	{
		const string Usage = "commands: tap <name or text> | type <name> <text> | enter <name> | answer <button or number> | swipe left|right|up|down [name] | back | home | open | push <title>|<body>[|key=value...] | notify tap <id> [action] | wait <seconds> | screen | quit";
		static readonly object gate = new object();
		static readonly AutoResetEvent wake = new AutoResetEvent(false);
		static string printedText;
		static string printedKey;
		static bool settled;
		static DateTime requestedAt = DateTime.MaxValue;
		static DateTime urgentSince = DateTime.MaxValue;

		static int Main(string[] args)
		{
			var api = Environment.GetEnvironmentVariable("ELRAVO_API_URL");
			for (var i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--api")
					api = args[i + 1];
			if (string.IsNullOrEmpty(api))
				api = "http://127.0.0.1:5080/";
			if (!api.EndsWith("/"))
				api += "/";
			Config.MainApiUrl = api;
			Config.TicketApiUrl = api;

			AndroidHost.ScreenChanged += (sender, e) => wake.Set();
			UserDialogs.OpenChanged += () => wake.Set();
			LocalNotificationCenter.RequestsChanged += () => {
				Screen.ReadRequests();
				wake.Set();
			};
			Screen.ReadRequests();
			AndroidHost.Start(e => {
				Console.Error.WriteLine("[host] the app crashed: " + e);
				Environment.Exit(1);
			});
			Launch();
			new Thread(Watch) { IsBackground = true, Name = "screen" }.Start();

			WaitSettled(TimeSpan.FromSeconds(60));
			string line;
			while ((line = Console.ReadLine()) != null && Execute(line.Trim()))
				WaitSettled(TimeSpan.FromSeconds(10));
			AndroidHost.Stop();
			return 0;
		}

		// What the phone's launcher does: starts the app's launcher activity.
		static void Launch()
		{
			AndroidHost.Launch(new Intent(Android.App.Application.Context, typeof(Droid.SplashScreenActivity)));
		}

		// Looks at the screen five times a second and prints it once it has settled (no change for 0.3 s, no spinner):
		// after a change of page, sub-page or dialog, or a command (whose effect may take up to a second to show); a
		// change of anything else is printed after 1.5 s of rest, so a running clock is not printed each second.
		// What never settles is printed 3 s after such a change.
		static void Watch()
		{
			string seen = null;
			var changedAt = DateTime.Now;
			while (true) {
				wake.WaitOne(200);
				var screen = AndroidHost.InvokeAsync(Screen.Take).Result;
				if (screen == null)
					continue;
				var text = screen.Text;
				var now = DateTime.Now;
				if (text != seen) {
					seen = text;
					changedAt = now;
				}
				lock (gate) {
					var urgent = requestedAt != DateTime.MaxValue || screen.Key != printedKey;
					if (urgent && urgentSince == DateTime.MaxValue)
						urgentSince = now;
					settled = now - changedAt >= TimeSpan.FromMilliseconds(300) && !screen.Busy;
					if (text == printedText) {
						if (settled && now - requestedAt >= TimeSpan.FromSeconds(1))
							Printed(screen);
					}
					else if (urgent ? settled || now - urgentSince >= TimeSpan.FromSeconds(3) : now - changedAt >= TimeSpan.FromSeconds(1.5)) {
						Console.Out.Write(text + "\n== end\n");
						Printed(screen);
					}
					Monitor.PulseAll(gate);
				}
			}
		}

		static void Printed(Screen screen)
		{
			printedText = screen.Text;
			printedKey = screen.Key;
			requestedAt = urgentSince = DateTime.MaxValue;
		}

		// Waits until what changed has been printed and the screen has settled.
		static void WaitSettled(TimeSpan timeout)
		{
			var clock = Stopwatch.StartNew();
			lock (gate)
				while ((printedKey == null || requestedAt != DateTime.MaxValue || !settled) && clock.Elapsed < timeout)
					Monitor.Wait(gate, 100);
		}

		static void RequestPrint(bool always = false)
		{
			lock (gate) {
				requestedAt = DateTime.Now;
				settled = false;
				if (always)
					printedText = null;
			}
			wake.Set();
		}

		static void Error(string message) => Console.Out.WriteLine("! " + message);

		static bool Execute(string line)
		{
			if (line == "" || line.StartsWith("#"))
				return true;
			var parts = line.Split(' ', 2);
			var verb = parts[0].ToLowerInvariant();
			var rest = parts.Length > 1 ? parts[1].Trim() : "";
			switch (verb) {
				case "quit":
					return false;
				case "tap":
					OnScreen(screen => AndroidHost.IsInPictureInPicture ? TapPictureInPicture(rest) : On(screen, rest, null, Commands.Tap, Commands.CanTap),
						$"nothing to tap: {rest}");
					break;
				case "type":
					var words = rest.Split(' ', 2);
					OnScreen(screen => On(screen, words[0], Commands.IsInput, item => Commands.Type(item, words.Length > 1 ? words[1] : "")),
						$"no entry: {words[0]}");
					break;
				case "enter":
					OnScreen(screen => On(screen, rest, i => i.Target is Entry || i.Target is Editor, Commands.Enter), $"no entry: {rest}");
					break;
				case "answer":
					OnScreen(screen => Commands.Answer(screen.Dialogs, rest), "no dialog is open");
					break;
				case "swipe":
					var swipe = rest.Split(' ', 2);
					if (!Enum.TryParse<SwipeDirection>(swipe[0], true, out var direction)) {
						Error("swipe left, right, up or down");
						return true;
					}
					OnScreen(screen => {
						var over = swipe.Length > 1 ? Find(screen, swipe[1], null) : null;
						return (over != null || swipe.Length == 1) && Commands.Swipe(screen, over, direction);
					}, $"nothing to swipe: {rest}");
					break;
				case "back":
					AndroidHost.Back();
					break;
				case "home":
					Screen.AtHome = true;
					AndroidHost.Home();
					break;
				case "open":
					Open();
					break;
				case "push":
					var push = rest.Split('|');
					AndroidHost.ReceivePush(push[0], push.Length > 1 ? push[1] : "",
						push.Skip(2).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : ""));
					break;
				case "notify":
					var notify = rest.Split(' ');
					if (notify.Length < 2 || notify[0] != "tap" || !int.TryParse(notify[1], out var id)) {
						Error("notify tap <id> [action]");
						return true;
					}
					var action = notify.Length > 2 && int.TryParse(notify[2], out var a) ? a : 0;
					var shade = AndroidHost.Notifications.FirstOrDefault(n => n.Id == id);
					if (shade != null) {
						Screen.AtHome = false;
						shade.Tap();
					}
					else if (LocalNotificationCenter.Requests.Any(r => r.NotificationId == id)) {
						Open();
						AndroidHost.Post(() => LocalNotificationCenter.ReportTapped(id, action));
					}
					else
						Error($"no notification {id}");
					break;
				case "wait":
					if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
						Thread.Sleep(TimeSpan.FromSeconds(seconds));
					break;
				case "screen":
					RequestPrint(true);
					return true;
				default:
					Error(Usage);
					return true;
			}
			RequestPrint();
			return true;
		}

		// Runs the command on the main thread against the screen; what it needs may still be on its way (a page
		// that loads), so it is looked for again for up to 5 s. What the app does wrong in a handler crashes it, as
		// on the phone.
		static void OnScreen(Func<Screen, bool> command, string notFound)
		{
			var clock = Stopwatch.StartNew();
			while (true) {
				var error = AndroidHost.InvokeAsync(() => {
					var screen = Screen.Take();
					try {
						return screen != null && command(screen) ? "" : null;
					}
					catch (CommandException e) {
						return e.Message;
					}
					catch (Exception e) {
						AndroidHost.Post(ExceptionDispatchInfo.Capture(e).Throw);
						return "";
					}
				}).Result;
				if (error != null || clock.Elapsed > TimeSpan.FromSeconds(5)) {
					if (error != "")
						Error(error ?? notFound);
					return;
				}
				Thread.Sleep(200);
			}
		}

		static bool On(Screen screen, string target, Func<Item, bool> filter, Action<Item> command, Func<Item, bool> prefer = null)
		{
			var item = Find(screen, target, filter, prefer);
			if (item != null)
				command(item);
			return item != null;
		}

		// The phone's launcher: brings the app to the front, or starts it again when it is closed.
		static void Open()
		{
			if (AndroidHost.CurrentActivity == null)
				Launch();
			else if (Screen.AtHome || AndroidHost.IsInPictureInPicture)
				AndroidHost.ReturnToApp();
			Screen.AtHome = false;
		}

		// The element named so, else the first whose text is so, else the first whose text holds it (case aside);
		// among texts, those that prefer picks go first.
		static Item Find(Screen screen, string target, Func<Item, bool> filter, Func<Item, bool> prefer = null)
		{
			var items = screen.Items.Where(filter ?? (i => true)).ToList();
			var named = items.FirstOrDefault(i => i.Name == target);
			if (named != null || target == "")
				return named;
			Item ByText(Func<Item, bool> match) => items.Where(match).OrderBy(i => prefer != null && !prefer(i)).FirstOrDefault();
			return ByText(i => string.Equals(i.Text, target, StringComparison.OrdinalIgnoreCase))
				?? ByText(i => i.Text.Contains(target, StringComparison.OrdinalIgnoreCase));
		}

		static bool TapPictureInPicture(string title)
		{
			var action = AndroidHost.PictureInPictureActions.FirstOrDefault(a => string.Equals(a.Title, title, StringComparison.OrdinalIgnoreCase));
			action?.Tap();
			return action != null;
		}
	}
}
