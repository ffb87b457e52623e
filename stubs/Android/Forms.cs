// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity and the renderer and effect bases ElraVo.Droid derives from, on the stand-in's main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using Xamarin.Forms.Internals;
using AButton = global::Android.Widget.Button;
using AContext = global::Android.Content.Context;
using AEditText = global::Android.Widget.EditText;
using AIntent = global::Android.Content.Intent;
using ABundle = global::Android.OS.Bundle;
using ARelativeLayout = global::Android.Widget.RelativeLayout;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;
using AFrameLayout = global::Android.Widget.FrameLayout;
using ALayoutInflater = global::Android.Views.LayoutInflater;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}

	public static class Forms
	{
		// What the Android platform does for the shared app: platform services, device info, the registered
		// renderers, effects and dependencies, the kept Application.Properties, and the Forms dialogs.
		public static void Init(AContext activity, ABundle bundle)
		{
			Device.PlatformServices = new AndroidPlatformServices();
			Device.Info = new AndroidDeviceInfo();
			// The real Forms.Init chooses Phone or Tablet from the screen's width; this stub
			// always sets Phone.
			Device.SetIdiom(TargetIdiom.Phone);
			// Always left to right here; the real Init takes the direction from the device's
			// layout configuration.
			Device.SetFlowDirection(FlowDirection.LeftToRight);
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			DependencyService.Register<IDeserializer, PropertiesDeserializer>();
			Platform.Android.FormsScreen.ListenForDialogs();
		}

		sealed class AndroidPlatformServices : IPlatformServices
		{
			public bool IsInvokeRequired => !AndroidHost.IsMainThread;

			/// <summary>
			/// Always Light here; on Android the requested theme follows the system's night mode.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;

			public string RuntimePlatform => Device.Android;

			public void BeginInvokeOnMainThread(Action action) => AndroidHost.Post(action);

			public Ticker CreateTicker() => new AndroidTicker();

			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

			public string GetHash(string input) => GetMD5Hash(input);

			public string GetMD5Hash(string input) =>
				Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

			// Android's text sizes in scaled pixels.
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch {
				NamedSize.Micro => 10,
				NamedSize.Small => 14,
				NamedSize.Medium => 17,
				NamedSize.Large => 22,
				NamedSize.Body => 16,
				NamedSize.Caption => 12,
				NamedSize.Header => 96,
				NamedSize.Title => 24,
				NamedSize.Subtitle => 16,
				_ => 14
			};

			public Color GetNamedColor(string name) => Color.Default;

			public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				using var client = new HttpClient();
				var response = await client.GetAsync(uri, cancellationToken);
				return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
			}

			public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

			public void OpenUriAction(Uri uri)
			{
				// Only logs the address here; on Android this starts an activity that views the
				// address.
				Console.WriteLine("[android] open " + uri);
			}

			// Each run comes an interval after the last one ended; the running timers are kept from the collector.
			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => AndroidHost.Post(() => {
					if (callback())
						timer.Change(interval, Timeout.InfiniteTimeSpan);
					else
						lock (Timers)
							Timers.Remove(timer);
				}), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
				lock (Timers)
					Timers.Add(timer);
				timer.Change(interval, Timeout.InfiniteTimeSpan);
			}

			static readonly HashSet<Timer> Timers = new HashSet<Timer>();

			public void QuitApplication()
			{
				AndroidHost.CurrentActivity?.OnBackPressed();
			}

			// No text is drawn here: a text takes about half its font size a character, on 1.2 font sizes a line.
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			{
				var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text ?? "";
				var fontSize = (view as Label)?.FontSize ?? 14;
				var width = Math.Max(1, text.Length) * fontSize / 2;
				// A 20-character Label at size 14 with a width limit of 100 is 140 wide, so it
				// takes 2 lines and the result is 100 wide by 33.6 high.
				var lines = double.IsInfinity(widthConstraint) || width <= widthConstraint ? 1 : Math.Ceiling(width / widthConstraint);
				return new SizeRequest(new Size(Math.Min(width, widthConstraint), Math.Min(lines * fontSize * 1.2, heightConstraint)));
			}
		}

		// Drives animations from the main thread, about 60 times a second while any runs.
		sealed class AndroidTicker : Ticker
		{
			Timer timer;
			int pending;

			protected override void EnableTimer()
			{
				timer = new Timer(_ => {
					if (Interlocked.Exchange(ref pending, 1) == 0)
						AndroidHost.Post(() => {
							pending = 0;
							SendSignals();
						});
				}, null, 16, 16);
			}

			protected override void DisableTimer()
			{
				timer?.Dispose();
				timer = null;
			}
		}

		// A phone of 1080 by 1920 pixels, three pixels to the scaled pixel.
		sealed class AndroidDeviceInfo : DeviceInfo
		{
			public override Size PixelScreenSize => new Size(1080, 1920);

			public override Size ScaledScreenSize => new Size(360, 640);

			public override double ScalingFactor => 3;
		}

		sealed class SystemResourcesProvider : ISystemResourcesProvider
		{
			/// <summary>
			/// Empty here; on Android this dictionary holds the device text styles, so a lookup of
			/// those style keys finds nothing in this stub.
			/// </summary>
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		// Keeps Application.Properties in the data folder.
		sealed class PropertiesDeserializer : IDeserializer
		{
			static string FilePath => Path.Combine(AndroidHost.DataFolder, "android-properties.xml");

			static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

			public Task<IDictionary<string, object>> DeserializePropertiesAsync()
			{
				if (!File.Exists(FilePath))
					return Task.FromResult<IDictionary<string, object>>(null);
				using var stream = File.OpenRead(FilePath);
				return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
			}

			public Task SerializePropertiesAsync(IDictionary<string, object> properties)
			{
				using var stream = File.Create(FilePath);
				Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
				return Task.CompletedTask;
			}
		}

		// The app's own storage, a folder in the data folder.
		sealed class AppStorage : IIsolatedStorageFile
		{
			static string Full(string path) => Path.Combine(AndroidHost.DataFolder, "android-app-storage", path);

			public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
				OpenFileAsync(path, mode, access, FileShare.Read);

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
				return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
			}
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		Application application;
		bool started;

		public static int TabLayoutResource { get; set; }

		public static int ToolbarResource { get; set; }

		// Builds the Forms shell: the content layout, and the tab bar and toolbar layouts.
		protected override void OnCreate(ABundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(new ARelativeLayout(this, null));
			var inflater = ALayoutInflater.FromContext(this);
			if (TabLayoutResource != 0)
				inflater.Inflate(TabLayoutResource, null);
			if (ToolbarResource != 0)
				inflater.Inflate(ToolbarResource, null);
		}

		protected void LoadApplication(Application application)
		{
			this.application = application ?? throw new ArgumentNullException(nameof(application));
			Application.SetCurrentApplication(application);
			FormsScreen.Show(this, application);
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (started)
				application?.SendResume();
			else
				application?.SendStart();
			started = true;
		}

		protected override void OnStop()
		{
			base.OnStop();
			application?.SendSleep();
		}

		public override void OnBackPressed()
		{
			if (!FormsScreen.Current.GoBack())
				base.OnBackPressed();
		}
	}

	public interface IVisualElementRenderer : IRegisterable
	{
		VisualElement Element { get; }

		AView View { get; }

		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement NewElement { get; }

		public TElement OldElement { get; }
	}

	public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
	{
		protected VisualElementRenderer(AContext context) : base(context)
		{
		}

		public TElement Element { get; private set; }

		VisualElement IVisualElementRenderer.Element => Element;

		public AView View => this;

		private protected virtual AView EffectControl => this;

		public void SetElement(VisualElement element)
		{
			var oldElement = Element;
			Element = (TElement)element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
			element.EffectControlProvider = this;
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
		}

		void IEffectControlProvider.RegisterEffect(Effect effect)
		{
			FormsScreen.RegisterEffect(effect, this, EffectControl);
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer(AContext context) : base(context)
		{
		}

		public TNativeView Control { get; private set; }

		private protected override AView EffectControl => Control;

		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
			AddView(control);
		}
	}

	public class ButtonRenderer : ViewRenderer<Button, AButton>
	{
		public ButtonRenderer(AContext context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			if (Control == null)
				SetNativeControl(new AButton(Context));
			base.OnElementChanged(e);
		}
	}

	public class EntryRenderer : ViewRenderer<Entry, AEditText>
	{
		public EntryRenderer(AContext context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			if (Control == null)
				SetNativeControl(new AEditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class EditorRenderer : ViewRenderer<Editor, AEditText>
	{
		public EditorRenderer(AContext context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			if (Control == null)
				SetNativeControl(new AEditText(Context));
			base.OnElementChanged(e);
		}
	}

	public class FrameRenderer : VisualElementRenderer<Frame>
	{
		public FrameRenderer(AContext context) : base(context)
		{
		}
	}

	public class CellRenderer : IRegisterable
	{
		public AView GetCell(Cell item, AView convertView, AViewGroup parent, AContext context) =>
			GetCellCore(item, convertView, parent, context);

		/// <summary>
		/// With no view to reuse it gives an empty frame layout; the real renderer builds a view
		/// that shows the cell.
		/// </summary>
		protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context) =>
			convertView ?? new AFrameLayout(context);
	}

	public class ViewCellRenderer : CellRenderer
	{
	}

	public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
	{
	}

	public static class ViewExtensions
	{
		/// <summary>
		/// Does nothing here; on Android this sets the view's ClipToOutline.
		/// </summary>
		public static void SetClipToOutline(this AView view, bool value)
		{
		}
	}
}
