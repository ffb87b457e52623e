// Stand-in for Xamarin.Essentials: device, display, app and main-thread facts of this machine, which is no phone.
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
	public enum DeviceType
	{
		Unknown,
		Physical,
		Virtual
	}

	public static class DeviceInfo
	{
		// No phone here, so the app takes its own MockHeadset.
		public static DeviceType DeviceType => DeviceType.Virtual;

		// The Android release the stand-in host answers for.
		public static Version Version => new Version(13, 0);

		public static string VersionString => Version.ToString();

		public static string Model => "ElraVo stand-in";

		public static string Manufacturer => "ElraVo stand-in";
	}

	public struct DisplayInfo
	{
		public DisplayInfo(double width, double height, double density)
		{
			Width = width;
			Height = height;
			Density = density;
		}

		public double Width { get; }

		public double Height { get; }

		public double Density { get; }
	}

	public static class DeviceDisplay
	{
		public static bool KeepScreenOn { get; set; }

		// A plain phone screen in pixels: 1080 x 1920 at density 3 (360 x 640 dp).
		public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
	}

	public static class AppInfo
	{
		public const string PackageName = "com.example.elravo";

		// The app's assembly; the entry assembly if ElraVo is not there.
		internal static Version AppVersion
		{
			get
			{
				try
				{
					return Assembly.Load("ElraVo").GetName().Version;
				}
				catch (FileNotFoundException)
				{
					return Assembly.GetEntryAssembly().GetName().Version;
				}
			}
		}

		public static string BuildString => Math.Max(AppVersion.Revision, 0).ToString();

		public static void ShowSettingsUI() => Console.WriteLine($"[settings] {PackageName}");
	}

	public static class VersionTracking
	{
		public static string CurrentVersion => AppInfo.AppVersion.ToString(3);
	}

	public static class MainThread
	{
		public static void BeginInvokeOnMainThread(Action action)
		{
			if (Device.IsInvokeRequired)
				Device.BeginInvokeOnMainThread(action);
			else
				action();
		}
	}

	// The Android activity hooks; the parameters are object so that no Android assembly is referenced.
	public static class Platform
	{
		public static void Init(object activity, object bundle)
		{
		}

		// Every permission is granted at once here, so no request waits for this answer.
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
		{
		}
	}
}
