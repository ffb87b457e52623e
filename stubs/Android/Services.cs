// Stand-in for the Google Play, Firebase, AndroidX and Android-only package members that only ElraVo.Droid calls (Play services, FCM, ANRWatchDog, CurrentActivity, SkiaSharp.Views.Android, XCT's Android MediaElementRenderer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Runtime;
using Android.Util;
using Android.Views;
using SkiaSharp;

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
	}

	// Play services are installed and up to date on the phone this stands for.
	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

		/// <summary>
		/// False for every code, even ones that Play services would let the user fix from a dialog.
		/// </summary>
		public bool IsUserResolvableError(int errorCode) => false;

		public string GetErrorString(int errorCode) => "UNKNOWN_ERROR_CODE(" + errorCode + ")";
	}
}

namespace Android.Gms.Tasks
{
	public class Task : Java.Lang.Object
	{
	}
}

namespace Firebase.Messaging
{
	// No push server reaches this machine: the app gets its token once per install, and messages come from AndroidHost.ReceivePush.
	public class FirebaseMessaging : Java.Lang.Object
	{
		static FirebaseMessaging instance;

		public static FirebaseMessaging Instance
		{
			get {
				if (instance == null) {
					instance = new FirebaseMessaging();
					IssueToken();
				}
				return instance;
			}
		}

		/// <summary>
		/// The topic is ignored and the returned task never completes or carries a result, unlike
		/// Firebase, where subscribing registers this install for the topic on the server.
		/// </summary>
		public Android.Gms.Tasks.Task SubscribeToTopic(string topic) => new Android.Gms.Tasks.Task();

		static void IssueToken()
		{
			var file = Path.Combine(AndroidHost.DataFolder, "android-fcm-token.txt");
			if (File.Exists(file))
				return;
			var token = Guid.NewGuid().ToString("N");
			File.WriteAllText(file, token);
			AndroidHost.Post(() => {
				foreach (var service in FirebaseMessagingService.Create())
					service.OnNewToken(token);
			});
		}
	}

	public class FirebaseMessagingService : Service
	{
		public virtual void OnMessageReceived(RemoteMessage message)
		{
		}

		public virtual void OnNewToken(string token)
		{
		}

		internal static IEnumerable<FirebaseMessagingService> Create() =>
			AppDomain.CurrentDomain.GetAssemblies().SelectMany(AppResources.TypesOf)
				.Where(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(FirebaseMessagingService))
				.Select(t => (FirebaseMessagingService)Activator.CreateInstance(t));
	}

	public class RemoteMessage : Java.Lang.Object
	{
		readonly Notification notification;

		internal RemoteMessage(string title, string body, IDictionary<string, string> data)
		{
			notification = new Notification { Title = title, Body = body };
			Data = data;
		}

		public IDictionary<string, string> Data { get; }

		public Notification GetNotification() => notification;

		public class Notification : Java.Lang.Object
		{
			public string Body { get; internal set; }

			public string Title { get; internal set; }
		}
	}
}

namespace AndroidX.Annotations
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property)]
	public sealed class DrawableResAttribute : Attribute
	{
	}
}

namespace AndroidX.Core.Content
{
	public class ContextCompat : Java.Lang.Object
	{
	}
}

namespace AndroidX.Core.App
{
	public static class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();

			public Builder(Context context, string channelId)
			{
				notification.ChannelId = channelId;
			}

			/// <summary>
			/// The icon is not stored; the call only checks that the drawable resource file exists,
			/// and throws when it does not.
			/// </summary>
			public Builder SetSmallIcon(int icon)
			{
				Android.Graphics.Drawables.Icon.CreateWithResource(null, icon);
				return this;
			}

			public Builder SetContentTitle(string title)
			{
				notification.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				notification.Text = text;
				return this;
			}

			public Builder SetAutoCancel(bool autoCancel)
			{
				notification.AutoCancel = autoCancel;
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				notification.ContentIntent = intent;
				return this;
			}

			public Notification Build() => notification;
		}
	}

	// Notifications go to the notification shade that AndroidHost shows.
	public class NotificationManagerCompat : Java.Lang.Object
	{
		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

		public void Notify(int id, Notification notification)
		{
			AndroidHost.Notify(id, notification);
		}

		/// <summary>
		/// Always true, whatever the user chose, unlike Android, which reports whether this app may
		/// post notifications.
		/// </summary>
		public bool AreNotificationsEnabled() => true;
	}
}

namespace AndroidX.AppCompat.Widget
{
	[Register("androidx/appcompat/widget/Toolbar")]
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context, IAttributeSet attrs) : base(context)
		{
		}
	}
}

namespace Google.Android.Material.Tabs
{
	[Register("com/google/android/material/tabs/TabLayout")]
	public class TabLayout : ViewGroup
	{
		public TabLayout(Context context, IAttributeSet attrs) : base(context)
		{
		}
	}
}

namespace Xamarin.ANRWatchDog
{
	// The watchdog thread is not started: a hang here stops the whole stand-in, which a host sees at once.
	public class ANRWatchDog : Java.Lang.Thread
	{
		/// <summary>
		/// The listener is dropped, so OnAppNotResponding is never called.
		/// </summary>
		public ANRWatchDog SetANRListener(IANRListener listener) => this;

		public void Start()
		{
		}

		public interface IANRListener
		{
			void OnAppNotResponding(ANRError error);
		}
	}

	public class ANRError : Java.Lang.Error
	{
		public ANRError(string message) : base(message)
		{
		}
	}
}

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		void Init(Activity activity, Android.OS.Bundle bundle);
	}

	public class CrossCurrentActivity : ICurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CrossCurrentActivity();

		/// <summary>
		/// Nothing is kept, so this CrossCurrentActivity never learns the current activity, unlike
		/// the plugin, which tracks it.
		/// </summary>
		public void Init(Activity activity, Android.OS.Bundle bundle)
		{
		}
	}
}

namespace Xamarin.CommunityToolkit.UI.Views
{
	using Xamarin.Forms;
	using Xamarin.Forms.Platform.Android;

	// The player has no picture here; the renderer lays itself out when it gets its element.
	public class MediaElementRenderer : global::Android.Widget.FrameLayout, IVisualElementRenderer
	{
		public MediaElementRenderer(Context context) : base(context)
		{
		}

		public VisualElement Element { get; private set; }

		public global::Android.Views.View View => this;

		public void SetElement(VisualElement element)
		{
			Element = element;
			UpdateLayoutParameters();
		}

		protected virtual void UpdateLayoutParameters()
		{
			LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
		}
	}
}

namespace SkiaSharp.Views.Android
{
	// Draws on a raster surface of the view's size each time it is invalidated.
	public class SKCanvasView : View
	{
		public SKCanvasView(Context context) : base(context)
		{
		}

		public SKCanvasView(Context context, IAttributeSet attrs) : base(context)
		{
		}

		public SKCanvasView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
		{
		}

		protected SKCanvasView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

		internal override void SetSize(int width, int height)
		{
			base.SetSize(width, height);
			Invalidate();
		}

		/// <summary>
		/// Each draw paints on a new surface that is disposed right after the handler runs, so
		/// nothing drawn reaches the screen, unlike SkiaSharp's view, which shows the painted
		/// bitmap.
		/// </summary>
		private protected override void OnDraw()
		{
			if (Width <= 0 || Height <= 0)
				return;
			var info = new SKImageInfo(Width, Height);
			using var surface = SKSurface.Create(info);
			PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
		}
	}

	public class SKPaintSurfaceEventArgs : EventArgs
	{
		internal SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
		{
			Surface = surface;
			Info = info;
		}

		public SKSurface Surface { get; }

		public SKImageInfo Info { get; }
	}
}
