/*
 * Handles Firebase Cloud Messaging on Android: each incoming message becomes a local notification
 * that opens MainActivity with the message data as intent extras, and each new registration token
 * is handed to the app manager. Building the notification is posted to the main thread. A
 * per-instance counter that only increases gives each notification its own id and pending-intent
 * request code, so within one service instance notifications do not replace one another.
 */
using System.Collections.Generic;

using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;

using ElraVo;
using ElraVo.Droid;
using ElraVo.Utils;

using Firebase.Messaging;

using Java.Util.Concurrent.Atomic;

using Xamarin.Forms;

namespace ElraVo.Droid.Messaging
{
	[Service(Exported = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class FlowFirebaseMessagingService : FirebaseMessagingService
	{
		const string Tag = "FlowFirebaseMsgService";
		readonly AtomicInteger atomicInteger = new AtomicInteger(0);

		// GetNotification is null for data-only messages, so the title and body may then be null.
		public override void OnMessageReceived(RemoteMessage message)
		{
			var body = message.GetNotification()?.Body;
			var title = message.GetNotification()?.Title;
			Device.BeginInvokeOnMainThread(() => {
				SendNotification(title, body, message.Data);
			});
		}

		public override void OnNewToken(string token)
		{
			// A token that arrives before the app manager exists is dropped.
			if (App.AppManager == null) return;
			App.AppManager.SetFcmToken(token);
			Log.Debug(Tag, "Refreshed token");
		}

		void SendNotification(string messageTitle, string messageBody, IDictionary<string, string> data)
		{
			var intent = new Intent(this, typeof(MainActivity));
			intent.AddFlags(ActivityFlags.ClearTop);
			foreach (var key in data.Keys)
			{
				intent.PutExtra(key, data[key]);
			}

			var notificationCount = atomicInteger.IncrementAndGet();
			// The distinct request code keeps PendingIntent from reusing an earlier intent that
			// carries other extras; OneShot lets it fire once, and Immutable stops the receiver
			// from changing it.
			var pendingIntent = PendingIntent.GetActivity(this, notificationCount, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

			var notificationBuilder = new NotificationCompat.Builder(this, "flow-app-channel")
				.SetSmallIcon(Resource.Drawable.notification_white)
				.SetContentTitle(messageTitle)
				.SetContentText(messageBody)
				.SetAutoCancel(true)
				.SetContentIntent(pendingIntent);

			var notificationManager = NotificationManagerCompat.From(this);
			notificationManager.Notify(notificationCount, notificationBuilder.Build());
		}
	}
}
