// Stand-in for the phone around the app: the app's main thread, the activity stack, broadcasts, the notification shade and the picture-in-picture window, with the surface a host program drives (AndroidHost).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Page = Xamarin.Forms.Page;

namespace Android.Host
{
	/// <summary>
	/// What a host program drives: the app's main thread (Run or Start, Post, InvokeAsync, Stop), the launcher
	/// (Launch), the phone's keys (Back, Home, ReturnToApp), a push message (ReceivePush), what is shown
	/// (CurrentActivity, ShownPage, Dialogs, Notifications, the picture-in-picture window) and ScreenChanged,
	/// raised on the main thread after each change. Every call may come from any thread: the actions run on the
	/// main thread once it is free; the reads are best made on it (InvokeAsync).
	/// </summary>
	public static class AndroidHost
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly List<Activity> activities = new List<Activity>();
		static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
		static readonly List<PostedNotification> notifications = new List<PostedNotification>();
		static Thread mainThread;
		static bool running;

		internal static string DataFolder
		{
			get {
				var folder = Environment.GetEnvironmentVariable("ELRAVO_DATA");
				if (string.IsNullOrEmpty(folder))
					folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".elravo");
				Directory.CreateDirectory(folder);
				return folder;
			}
		}

		public static event EventHandler ScreenChanged;

		public static bool IsMainThread => Thread.CurrentThread == mainThread;

		/// <summary>Runs the app's main thread on the calling thread until Stop; an exception in the app's work ends it (the app crashed) and is thrown here.</summary>
		public static void Run()
		{
			mainThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
			running = true;
			while (running && queue.TryTake(out var work, Timeout.Infinite))
				work();
		}

		/// <summary>Runs the main thread on a new thread; a crash goes to onCrash.</summary>
		public static Thread Start(Action<Exception> onCrash)
		{
			var thread = new Thread(() => {
				try {
					Run();
				}
				catch (Exception e) {
					running = false;
					onCrash(e);
				}
			}) { Name = "main", IsBackground = true };
			thread.Start();
			return thread;
		}

		public static void Post(Action work)
		{
			queue.Add(work);
		}

		public static Task InvokeAsync(Action work) => InvokeAsync(() => {
			work();
			return true;
		});

		public static Task<T> InvokeAsync<T>(Func<T> work)
		{
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(() => {
				try {
					done.SetResult(work());
				}
				catch (Exception e) {
					done.SetException(e);
				}
			});
			return done.Task;
		}

		public static void Stop()
		{
			Post(() => running = false);
		}

		/// <summary>Starts an activity as the launcher does, e.g. new Intent(Application.Context, typeof(SplashScreenActivity)) with the extras a tapped notification carries.</summary>
		public static void Launch(Intent intent)
		{
			StartActivity(intent);
		}

		public static Activity CurrentActivity => activities.LastOrDefault();

		/// <summary>The page a person sees: the top modal page or the main page, through the navigation, tabbed and flyout pages it holds.</summary>
		public static Page ShownPage => FormsScreen.Current?.ShownPage;

		/// <summary>The open DisplayAlert and DisplayActionSheet dialogs, the newest last.</summary>
		public static IReadOnlyList<FormsDialog> Dialogs => FormsScreen.Dialogs;

		/// <summary>The notification shade, the newest last.</summary>
		public static IReadOnlyList<PostedNotification> Notifications
		{
			get {
				lock (notifications)
					return notifications.ToList();
			}
		}

		public static bool IsInPictureInPicture => CurrentActivity?.IsInPictureInPictureMode ?? false;

		/// <summary>The buttons of the picture-in-picture window.</summary>
		public static IReadOnlyList<PictureInPictureAction> PictureInPictureActions =>
			(CurrentActivity?.PictureInPictureParams?.Actions ?? new List<RemoteAction>())
				.Select(a => new PictureInPictureAction(a.Title, a.ActionIntent)).ToList();

		/// <summary>The back key: closes the top dialog, or goes back in the activity.</summary>
		public static void Back() => Post(() => {
			if (!FormsScreen.CancelDialog())
				CurrentActivity?.OnBackPressed();
		});

		/// <summary>The home key: the activity may go into picture-in-picture; otherwise the app is stopped (sent to sleep).</summary>
		public static void Home() => Post(() => {
			var activity = CurrentActivity;
			if (activity == null)
				return;
			activity.UserLeaveHint();
			Post(() => {
				if (!activity.IsInPictureInPictureMode)
					activity.Stop();
			});
		});

		/// <summary>Opens the app again from home or from the picture-in-picture window.</summary>
		public static void ReturnToApp() => Post(() => {
			var activity = CurrentActivity;
			if (activity == null)
				return;
			if (activity.IsInPictureInPictureMode) {
				activity.IsInPictureInPictureMode = false;
				activity.OnPictureInPictureModeChanged(false, new Android.Content.Res.Configuration());
			}
			else {
				activity.Start();
				activity.Resume();
			}
			OnScreenChanged();
		});

		/// <summary>
		/// A push message as the push service delivers it: to the app's messaging service, on a background thread,
		/// while the app is in front; else as a notification in the shade that opens the launcher activity with the
		/// data as extras.
		/// </summary>
		public static void ReceivePush(string title, string body, IDictionary<string, string> data) => Post(() => {
			if (CurrentActivity?.IsStarted ?? false) {
				Task.Run(() => {
					foreach (var service in Firebase.Messaging.FirebaseMessagingService.Create())
						service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(title, body, data));
				});
				return;
			}
			var launcher = AppDomain.CurrentDomain.GetAssemblies().SelectMany(AppResources.TypesOf)
				.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher ?? false);
			var intent = new Intent(Application.Context, launcher);
			foreach (var entry in data)
				intent.PutExtra(entry.Key, entry.Value);
			Notify(--trayNotificationId, new Notification {
				Title = title,
				Text = body,
				AutoCancel = true,
				ContentIntent = PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.Immutable)
			});
		});

		static int trayNotificationId;

		internal static void StartActivity(Intent intent)
		{
			AppResources.App ??= intent.Component.Assembly;
			Post(() => {
				var top = CurrentActivity;
				var running = activities.FirstOrDefault(a => a.GetType() == intent.Component);
				if (running != null && (IsSingleTask(running.GetType()) || intent.Flags.HasFlag(ActivityFlags.ClearTop))) {
					foreach (var above in activities.SkipWhile(a => a != running).Skip(1).ToList())
						above.Finish();
					running.NewIntent(intent);
					running.Start();
					running.Resume();
				}
				else {
					var activity = (Activity)Activator.CreateInstance(intent.Component);
					activity.Intent = intent;
					activities.Add(activity);
					activity.Create();
					activity.Start();
					activity.Resume();
					if (top != null) {
						top.Stop();
						if (HasNoHistory(top.GetType()))
							activities.Remove(top);
					}
				}
				OnScreenChanged();
			});
		}

		internal static void Finish(Activity activity)
		{
			activity.Stop();
			activities.Remove(activity);
			OnScreenChanged();
		}

		internal static void EnterPictureInPicture(Activity activity)
		{
			Post(() => {
				activity.IsInPictureInPictureMode = true;
				activity.OnPictureInPictureModeChanged(true, new Android.Content.Res.Configuration());
				OnScreenChanged();
			});
		}

		internal static void OnPictureInPictureChanged() => OnScreenChanged();

		internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			receivers.Add((receiver, filter));
		}

		internal static void UnregisterReceiver(BroadcastReceiver receiver)
		{
			if (receivers.RemoveAll(r => r.Receiver == receiver) == 0)
				throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
		}

		internal static void SendBroadcast(Context context, Intent intent)
		{
			Post(() => {
				foreach (var (receiver, _) in receivers.Where(r => r.Filter.Action == intent.Action).ToList())
					receiver.OnReceive(context, intent);
			});
		}

		internal static void Notify(int id, Notification notification)
		{
			lock (notifications) {
				notifications.RemoveAll(n => n.Id == id);
				notifications.Add(new PostedNotification(id, notification));
			}
			OnScreenChanged();
		}

		internal static void Tap(PostedNotification notification) => Post(() => {
			if (notification.Notification.AutoCancel)
				lock (notifications)
					notifications.Remove(notification);
			notification.Notification.ContentIntent?.Send();
			OnScreenChanged();
		});

		internal static void OnScreenChanged()
		{
			ScreenChanged?.Invoke(null, EventArgs.Empty);
		}

		static bool IsSingleTask(Type type) =>
			type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == Android.Content.PM.LaunchMode.SingleTask;

		static bool HasNoHistory(Type type) => type.GetCustomAttribute<ActivityAttribute>()?.NoHistory ?? false;

		sealed class MainThreadContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => AndroidHost.Post(() => d(state));

			public override void Send(SendOrPostCallback d, object state)
			{
				if (IsMainThread)
					d(state);
				else
					InvokeAsync(() => d(state)).Wait();
			}

			public override SynchronizationContext CreateCopy() => this;
		}
	}

	/// <summary>A notification in the shade; Tap opens what it points at.</summary>
	public sealed class PostedNotification
	{
		internal PostedNotification(int id, Notification notification)
		{
			Id = id;
			Notification = notification;
		}

		public int Id { get; }

		public string Title => Notification.Title;

		public string Text => Notification.Text;

		public string ChannelId => Notification.ChannelId;

		internal Notification Notification { get; }

		public void Tap() => AndroidHost.Tap(this);
	}

	/// <summary>A button of the picture-in-picture window.</summary>
	public sealed class PictureInPictureAction
	{
		readonly PendingIntent intent;

		internal PictureInPictureAction(string title, PendingIntent intent)
		{
			Title = title;
			this.intent = intent;
		}

		public string Title { get; }

		public void Tap() => intent.Send();
	}

	// The app's resource ids and files: the Resource class and the files embedded in the assembly of the launched activity.
	static class AppResources
	{
		internal static Assembly App;

		internal static IEnumerable<Type> TypesOf(Assembly assembly)
		{
			try {
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e) {
				return e.Types.Where(t => t != null);
			}
		}

		static Type Resource => TypesOf(App).First(t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedType("Layout") != null);

		static FieldInfo[] Fields(string kind) => Resource.GetNestedType(kind)?.GetFields() ?? new FieldInfo[0];

		internal static string Name(string kind, int id) =>
			Fields(kind).FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name
				?? throw new InvalidOperationException($"No {kind} resource 0x{id:x8}");

		internal static int Id(string kind, string name) =>
			(int)(Fields(kind).FirstOrDefault(f => f.Name == name)?.GetRawConstantValue()
				?? throw new InvalidOperationException($"No {kind} resource {name}"));

		internal static Stream Open(string folder, string file) =>
			App?.GetManifestResourceStream($"{Resource.Namespace}.{folder}.{file}");
	}
}
