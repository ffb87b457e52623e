// Test helpers for the rule tests: the replacement server as a child process (Driver's Server), the app started on the Android stand-in as the launcher starts it, a data folder per test, and waits.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using ElraVo.Api.V2;
using ElraVo.Droid;
using Xunit;

namespace ElraVo.Tests
{
	static class TestHost
	{
		public const string Password = "Correct-Horse-9";
		static readonly Lazy<Task> started = new Lazy<Task>(StartAsync);
		static readonly TaskCompletionSource<bool> crashed = new TaskCompletionSource<bool>();
		static int users;

		/// <summary>The one server of the app in this process.</summary>
		public static Server Server { get; private set; }

		public static string ApiUrl => Server.Url;

		/// <summary>What ended the app's main thread, if it crashed.</summary>
		public static Exception Crash => crashed.Task.Exception?.InnerException;

		public static string Timezone => TimeZoneInfo.Local.DisplayName;

		/// <summary>Starts the server and the app in this process once (for the App collection's InProcessApp too); each call in the App collection gives its test a data folder of its own.</summary>
		public static async Task Start(bool newDataFolder = true)
		{
			await started.Value;
			if (newDataFolder)
				Environment.SetEnvironmentVariable("ELRAVO_DATA", Paths.NewDataFolder());
		}

		static async Task StartAsync()
		{
			Environment.SetEnvironmentVariable("ELRAVO_DATA", Paths.NewDataFolder());
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => Server?.Dispose();
			Server = new Server();
			Config.MainApiUrl = Config.TicketApiUrl = ApiUrl;
			AndroidHost.Start(e => crashed.TrySetException(e));
			AndroidHost.Launch(new Intent(Android.App.Application.Context, typeof(SplashScreenActivity)));
			await Until(() => App.AppManager != null && App.PageController != null, 60);
		}

		/// <summary>A client as AppManager makes one, logged in as the given account when there is one.</summary>
		public static async Task<MainApiClient> Client(string email = null, string password = Password)
		{
			var client = new MainApiClient(ApiUrl + "api/");
			if (email != null)
				await client.Authorize(email, password);
			return client;
		}

		/// <summary>A new account on the server: registered and logged in through the app's UserManager.</summary>
		public static async Task<string> NewUser()
		{
			await Start();
			var email = $"user{++users}-{Guid.NewGuid().ToString("N")[..6]}@example.com";
			var userManager = App.AppManager.UserManager;
			await OnMain(async () => {
				userManager.LogoutUser();
				Assert.Equal(Managers.RegisterUserResult.Success, await userManager.RegisterUser(email, Password));
				Assert.Equal(Managers.LoginUserResult.Success, await userManager.LoginUser(email, Password));
			});
			return email;
		}

		/// <summary>An address where nothing listens.</summary>
		public static string ClosedUrl()
		{
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return $"http://127.0.0.1:{port}/";
		}

		/// <summary>Runs app code on the app's main thread, where its pages call it.</summary>
		public static Task OnMain(Func<Task> work) => OnMain(async () => {
			await work();
			return true;
		});

		/// <summary>A crash of the app's main thread, or a call that never ends, fails the waiting test.</summary>
		public static async Task<T> OnMain<T>(Func<Task<T>> work)
		{
			var done = AndroidHost.InvokeAsync(work).Unwrap();
			await Task.WhenAny(done, crashed.Task, Task.Delay(TimeSpan.FromSeconds(60)));
			ThrowIfCrashed();
			if (!done.IsCompleted)
				throw new TimeoutException("The app's call did not end within 60 s.");
			return await done;
		}

		static void ThrowIfCrashed()
		{
			if (crashed.Task.IsFaulted)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(crashed.Task.Exception.InnerException);
		}

		public static Task Until(Func<bool> condition, double seconds) => Until(() => Task.FromResult(condition()), seconds);

		public static async Task Until(Func<Task<bool>> condition, double seconds)
		{
			var clock = Stopwatch.StartNew();
			while (!await condition()) {
				ThrowIfCrashed();
				if (clock.Elapsed.TotalSeconds > seconds)
					throw new TimeoutException($"Still not so after {seconds} s.");
				await Task.Delay(50);
			}
		}
	}
}
