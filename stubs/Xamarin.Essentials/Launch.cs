// Stand-in for Xamarin.Essentials: Browser, Launcher and Share print what they would open; FilePicker has no picker.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public class FeatureNotSupportedException : NotSupportedException
	{
	}

	public enum BrowserLaunchMode
	{
		SystemPreferred,
		External
	}

	public static class Browser
	{
		public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
		{
			Console.WriteLine($"[browser] {uri}");
			return Task.CompletedTask;
		}
	}

	public static class Launcher
	{
		/// <summary>
		/// Always true here, whereas Essentials returns false when no app can open the address.
		/// </summary>
		public static Task<bool> TryOpenAsync(string uri)
		{
			Console.WriteLine($"[launcher] {uri}");
			return Task.FromResult(true);
		}

		public static Task OpenAsync(Uri uri) => TryOpenAsync(uri.ToString());
	}

	public class ShareTextRequest
	{
		public string Text { get; set; }

		public string Uri { get; set; }
	}

	public static class Share
	{
		public static Task RequestAsync(ShareTextRequest request)
		{
			Console.WriteLine($"[share] {request.Text} {request.Uri}");
			return Task.CompletedTask;
		}
	}

	public class PickOptions
	{
	}

	public class FileResult
	{
		public string FullPath { get; }
	}

	public static class FilePicker
	{
		// No picker here: the answer is always "cancelled".
		public static Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult<FileResult>(null);
	}
}
