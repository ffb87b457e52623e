// Stand-in for the Mono.Android app model ElraVo.Droid uses (Android.App, Android.Content, Android.OS, Android.Provider and the rest): activities run by the stand-in's main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
			public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
		}
	}

	// The framework's own resource ids.
	public static class Resource
	{
		public static class Id
		{
			public const int Content = 0x01020002;
		}

		public static class Color
		{
			public const int Transparent = 0x0106000d;
		}
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Icon { get; set; }
		public string Theme { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public bool SupportsPictureInPicture { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public bool Exported { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string[] Categories { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	public class Application : Context
	{
		static Application context;

		public static Context Context => context ??= new Application();
	}

	public class Service : Context
	{
	}

	// Lifecycle calls come from the stand-in (AndroidHost), in Android's order.
	public class Activity : Context
	{
		readonly FrameLayout content = new FrameLayout(null) { Id = Android.Resource.Id.Content };

		// The window fills the phone's screen, or the picture-in-picture window.
		internal bool IsInPictureInPictureMode
		{
			get => isInPictureInPictureMode;
			set {
				isInPictureInPictureMode = value;
				content.SetSize(value ? 480 : 1080, value ? 480 : 1920);
			}
		}

		bool isInPictureInPictureMode;

		public Activity()
		{
			content.SetSize(1080, 1920);
		}

		public Window Window { get; } = new Window();

		public Intent Intent { get; internal set; }

		internal PictureInPictureParams PictureInPictureParams { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnStop()
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		public virtual void OnPictureInPictureModeChanged(bool isInPictureInPictureMode, Configuration newConfig)
		{
		}

		protected virtual void OnUserLeaveHint()
		{
		}

		internal bool IsStarted { get; private set; }

		internal void Create() => OnCreate(null);
		internal void Resume() => OnResume();

		internal void Start()
		{
			if (IsStarted)
				return;
			IsStarted = true;
			OnStart();
		}

		internal void Stop()
		{
			if (!IsStarted)
				return;
			IsStarted = false;
			OnStop();
		}
		internal void NewIntent(Intent intent) => OnNewIntent(intent);
		internal void UserLeaveHint() => OnUserLeaveHint();

		internal void Finish() => AndroidHost.Finish(this);

		internal void SetContentView(View view)
		{
			content.AddView(view, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		public void AddContentView(View view, ViewGroup.LayoutParams @params)
		{
			content.AddView(view, @params);
		}

		public View FindViewById(int id) => content.FindViewById<View>(id);

		public T FindViewById<T>(int id) where T : View => content.FindViewById<T>(id);

		// The picture-in-picture window opens once this call has returned, as on a phone.
		public bool EnterPictureInPictureMode(PictureInPictureParams @params)
		{
			if (!GetType().GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().Any(a => a.SupportsPictureInPicture))
				throw new Java.Lang.IllegalStateException("Activity does not support picture-in-picture");
			PictureInPictureParams = @params;
			AndroidHost.EnterPictureInPicture(this);
			return true;
		}

		public void SetPictureInPictureParams(PictureInPictureParams @params)
		{
			PictureInPictureParams = @params;
			AndroidHost.OnPictureInPictureChanged();
		}
	}

	public class PictureInPictureParams : Java.Lang.Object
	{
		internal IList<RemoteAction> Actions { get; set; } = new List<RemoteAction>();

		public class Builder : Java.Lang.Object
		{
			IList<RemoteAction> actions = new List<RemoteAction>();

			/// <summary>
			/// The ratio is ignored in this stub, unlike Android, which keeps it to shape the
			/// picture-in-picture window.
			/// </summary>
			public Builder SetAspectRatio(Android.Util.Rational aspectRatio) => this;

			public Builder SetActions(IList<RemoteAction> actions)
			{
				this.actions = actions;
				return this;
			}

			public PictureInPictureParams Build() => new PictureInPictureParams { Actions = actions.ToList() };
		}
	}

	public class RemoteAction : Java.Lang.Object
	{
		/// <summary>
		/// The icon and content description are dropped in this stub; only the title and the intent
		/// are kept.
		/// </summary>
		public RemoteAction(Android.Graphics.Drawables.Icon icon, string title, string contentDescription, PendingIntent intent)
		{
			Title = title;
			ActionIntent = intent;
		}

		internal string Title { get; }

		internal PendingIntent ActionIntent { get; }
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		Immutable = 0x4000000
	}

	public class PendingIntent : Java.Lang.Object
	{
		readonly Context context;
		readonly Intent intent;
		readonly bool isBroadcast;

		PendingIntent(Context context, Intent intent, bool isBroadcast)
		{
			this.context = context;
			this.intent = intent;
			this.isBroadcast = isBroadcast;
		}

		/// <summary>
		/// The request code and flags are ignored in this stub, so OneShot does not stop a second
		/// Send; on Android a one-shot intent can be sent only once.
		/// </summary>
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
			new PendingIntent(context, intent, true);

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
			new PendingIntent(context, intent, false);

		internal void Send()
		{
			if (isBroadcast)
				AndroidHost.SendBroadcast(context, intent);
			else
				context.StartActivity(intent);
		}
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title;
		internal string Text;
		internal string ChannelId;
		internal bool AutoCancel;
		internal PendingIntent ContentIntent;
	}

	public class NotificationManager : Java.Lang.Object
	{
	}
}

namespace Android.App.Job
{
	public class JobService : Service
	{
	}
}

namespace Android.Content
{
	using Android.App;
	using Android.Hardware.Camera2;
	using Android.Locations;

	public abstract class Context : Java.Lang.Object
	{
		public const string CameraService = "camera";
		public const string WindowService = "window";
		public const string LocationService = "location";

		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public PackageManager PackageManager { get; } = new PackageManager();

		public AssetManager Assets { get; } = new AssetManager();

		public Java.Lang.Object GetSystemService(string name) => name switch {
			CameraService => new CameraManager(),
			WindowService => new WindowManager(),
			LocationService => new LocationManager(),
			_ => null
		};

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			AndroidHost.RegisterReceiver(receiver, filter);
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			AndroidHost.UnregisterReceiver(receiver);
		}

		public void StartActivity(Intent intent)
		{
			AndroidHost.StartActivity(intent);
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		ClearTop = 0x4000000
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

		readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public string Action { get; }

		internal Type Component { get; }

		internal ActivityFlags Flags { get; private set; }

		public Intent PutExtra(string name, int value)
		{
			extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			extras[name] = value;
			return this;
		}

		public Intent PutExtras(Intent src)
		{
			foreach (var extra in src.extras)
				extras[extra.Key] = extra.Value;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;

		public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action)
		{
			Action = action;
		}

		internal string Action { get; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver()
		{
		}

		public abstract void OnReceive(Context context, Intent intent);
	}

	// The phone's calendar provider holds its one calendar, the one the Plugin.Calendars stand-in keeps (_id 1,
	// primary); no other content provider is installed, so any other query finds no row.
	public class ContentResolver : Java.Lang.Object
	{
		/// <summary>
		/// A null projection throws here, unlike Android, where it asks for all columns; in the
		/// calendar row only the _id and isPrimary columns hold a value, "1".
		/// </summary>
		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
			new RowCursor(uri == Android.Provider.CalendarContract.Calendars.ContentUri
				? new[] { projection.Select(column => column == "_id" || column == "isPrimary" ? "1" : null).ToArray() }
				: new string[0][]);

		class RowCursor : Java.Lang.Object, Android.Database.ICursor
		{
			readonly string[][] rows;
			int at = -1;

			public RowCursor(string[][] rows)
			{
				this.rows = rows;
			}

			/// <summary>
			/// Reading with no current row throws InvalidOperationException in this stub, where
			/// Android's cursors throw CursorIndexOutOfBoundsException.
			/// </summary>
			string[] Row => at >= 0 && at < rows.Length ? rows[at] : throw new InvalidOperationException("No row");

			public bool MoveToFirst() => (at = 0) < rows.Length;
			public bool MoveToNext() => ++at < rows.Length;
			public long GetLong(int columnIndex) => long.Parse(Row[columnIndex]);
			public string GetString(int columnIndex) => Row[columnIndex];
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenLayout = 0x100,
		ScreenSize = 0x400,
		SmallestScreenSize = 0x800
	}

	public enum ScreenOrientation
	{
		Portrait = 1
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTask = 2
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	// The features of the phone this stands for.
	public class PackageManager : Java.Lang.Object
	{
		static readonly string[] Features = { "android.software.picture_in_picture", "android.hardware.bluetooth_le", "android.hardware.camera" };

		public bool HasSystemFeature(string name) => Features.Contains(name);
	}
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
	}

	public class ColorStateList : Java.Lang.Object
	{
		/// <summary>
		/// The colour is ignored in this stub; on Android the list holds it.
		/// </summary>
		public static ColorStateList ValueOf(int color) => new ColorStateList();
	}

	// The app's Assets folder, embedded in its assembly.
	public class AssetManager : Java.Lang.Object
	{
		public Stream Open(string fileName) => AppResources.Open("Assets", fileName)
			?? throw new FileNotFoundException(fileName);
	}
}

namespace Android.Database
{
	public interface ICursor
	{
		bool MoveToFirst();
		bool MoveToNext();
		long GetLong(int columnIndex);
		string GetString(int columnIndex);
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		internal Uri(string uriString)
		{
			UriString = uriString;
		}

		internal string UriString { get; }
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		P = 28,
		S = 31,
		Tiramisu = 33
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Fixed at Tiramisu in this stub, whatever the running system; on Android it reports
			/// the device's API level.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
		}
	}

	public class Looper : Java.Lang.Object
	{
	}

	public class Handler : Java.Lang.Object
	{
		public Handler(Looper looper)
		{
		}
	}

	public class HandlerThread : Java.Lang.Thread
	{
		public HandlerThread(string name)
		{
		}

		public Looper Looper { get; private set; }

		/// <summary>
		/// No thread runs in this stub: Start only makes a looper, and the Handler constructor
		/// ignores the looper it gets; on Android, Start runs a thread whose looper handles posted
		/// work.
		/// </summary>
		public void Start()
		{
			Looper = new Looper();
		}

		// A quit thread ends, and a thread that is not alive has no looper.
		public bool QuitSafely()
		{
			var started = Looper != null;
			Looper = null;
			return started;
		}
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public class SettingNotFoundException : Exception
		{
			public SettingNotFoundException(string name) : base(name)
			{
			}
		}

		public static class Secure
		{
			// Location is on, in its high-accuracy mode.
			static readonly Dictionary<string, int> Values = new Dictionary<string, int> { ["location_mode"] = 3 };

			/// <summary>
			/// Only location_mode is known to this stub, so any other name throws, where Android
			/// holds many secure settings.
			/// </summary>
			public static int GetInt(ContentResolver cr, string name) =>
				Values.TryGetValue(name, out var value) ? value : throw new SettingNotFoundException(name);
		}
	}

	public static class CalendarContract
	{
		public static class Calendars
		{
			public static Android.Net.Uri ContentUri { get; } = new Android.Net.Uri("content://com.android.calendar/calendars");
		}
	}
}

namespace Android.Locations
{
	public class LocationManager : Java.Lang.Object
	{
		/// <summary>
		/// Always true in this stub; on Android it follows the device's location setting.
		/// </summary>
		public bool IsLocationEnabled => true;
	}
}
