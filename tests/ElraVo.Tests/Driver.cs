// Test driver: runs the program as it joins itself (the vendor server stand-in and the start, stubs/Host) as
// child processes, types commands as a person would and reads the start's text screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace ElraVo.Tests
{
	public static class Paths
	{
		static readonly string testBin = AppContext.BaseDirectory;

		public static string Root { get; } = FindRoot();

		// The test assembly sits in tests/ElraVo.Tests/bin/<Configuration>/<tfm>/, the programs in the same places.
		public static string Program(string project, string dll)
		{
			var tfm = new DirectoryInfo(testBin).Name;
			var configuration = new DirectoryInfo(testBin).Parent!.Name;
			return Path.Combine(Root, "stubs", project, "bin", configuration, tfm, dll);
		}

		public static string NewDataFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "elravo-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		static string FindRoot()
		{
			var dir = new DirectoryInfo(testBin);
			while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ElraVo.sln")))
				dir = dir.Parent;
			return dir!.FullName;
		}
	}

	/// <summary>A child process whose output lines are kept and can be waited for.</summary>
	public abstract class ChildProcess : IDisposable
	{
		readonly Process process;
		readonly List<string> lines = new List<string>();

		protected ChildProcess(string dll, string arguments, string dataFolder)
		{
			var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}") {
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			info.Environment["ELRAVO_DATA"] = dataFolder;
			process = new Process { StartInfo = info };
			process.OutputDataReceived += (s, e) => Add(e.Data);
			process.ErrorDataReceived += (s, e) => Add(e.Data);
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		protected TextWriter Input => process.StandardInput;

		/// <summary>Sends the process a signal ("STOP" holds it, so its answers wait; "CONT" lets it go on).</summary>
		public void Signal(string name) => Process.Start("kill", $"-{name} {process.Id}")!.WaitForExit();

		public string[] Lines
		{
			get { lock (lines) return lines.ToArray(); }
		}

		void Add(string line)
		{
			if (line == null)
				return;
			lock (lines) {
				lines.Add(line);
				Monitor.PulseAll(lines);
			}
		}

		/// <summary>Waits until some output line (after the first <paramref name="from"/>) passes the test; returns it.</summary>
		protected string WaitLine(Func<string, bool> test, int seconds, string what, int from = 0)
		{
			var until = DateTime.UtcNow.AddSeconds(seconds);
			lock (lines) {
				while (true) {
					var found = lines.Skip(from).LastOrDefault(test);
					if (found != null)
						return found;
					// Once the process has ended, its last lines get a second to arrive.
					if (process.HasExited && until > DateTime.UtcNow.AddSeconds(1))
						until = DateTime.UtcNow.AddSeconds(1);
					var left = until - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
						throw new Xunit.Sdk.XunitException($"Waited for {what}; the output ended with:\n" + string.Join("\n", lines.TakeLast(60)));
					Monitor.Wait(lines, left < TimeSpan.FromMilliseconds(500) ? left : TimeSpan.FromMilliseconds(500));
				}
			}
		}

		public virtual void Dispose()
		{
			try {
				if (!process.HasExited)
					process.Kill(true);
				process.WaitForExit(5000);
			}
			catch (InvalidOperationException) {
			}
			process.Dispose();
		}
	}

	/// <summary>The vendor server stand-in on a free local port, with its own data folder.</summary>
	public sealed class Server : ChildProcess
	{
		public string Url { get; }
		public string DataFolder { get; }
		readonly HttpClient http = new HttpClient();

		public Server() : this(Paths.NewDataFolder(), "")
		{
		}

		/// <summary>A server started with more arguments after "--port 0" (such as "--latest-build 5").</summary>
		public static Server With(string arguments) => new Server(Paths.NewDataFolder(), arguments);

		Server(string dataFolder, string arguments) : base(Paths.Program("ApiServer", "ApiServer.dll"), "--port 0 " + arguments, dataFolder)
		{
			DataFolder = dataFolder;
			var line = WaitLine(l => l.StartsWith("[apiserver] listening on "), 60, "the server to listen");
			Url = line.Split(' ')[3];
		}

		/// <summary>The link of the last mail of this kind ("confirm" or "reset") sent to the address.</summary>
		public string MailLink(string email, string kind = "confirm")
		{
			var line = WaitLine(l => l.StartsWith($"[mail] to={email} {kind}="), 10, $"a {kind} mail to {email}");
			return line.Substring(line.IndexOf(kind + "=") + kind.Length + 1);
		}

		public string Get(string url) => http.GetStringAsync(url.StartsWith("http") ? url : Url + url).Result;

		/// <summary>The server's whole kept state.</summary>
		public JsonNode State => JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "apiserver.json")));

		/// <summary>The kept user with this address, or null.</summary>
		public JsonNode User(string email) =>
			State["users"]!.AsArray().FirstOrDefault(u => (string)u!["email"] == email);

		public override void Dispose()
		{
			http.Dispose();
			base.Dispose();
		}
	}

	/// <summary>The start (stubs/Host) pointed at a server: the app as a person sees and taps it.</summary>
	public sealed class Phone : ChildProcess
	{
		public string DataFolder { get; }
		int mark;

		public Phone(Server server) : this(server, Paths.NewDataFolder())
		{
		}

		/// <summary>A phone on an existing data folder: the same phone started again.</summary>
		public Phone(Server server, string dataFolder) : base(Paths.Program("Host", "Host.dll"), "--api " + server.Url, dataFolder)
		{
			DataFolder = dataFolder;
		}

		/// <summary>Types the commands, one a line.</summary>
		public Phone Do(params string[] commands)
		{
			mark = Lines.Length;
			foreach (var command in commands)
				Input.WriteLine(command);
			Input.Flush();
			return this;
		}

		/// <summary>The screens printed so far (each the text between "== Page"/"== Home"/"== PiP" and "== end").</summary>
		public string[] Screens
		{
			get {
				var screens = new List<string>();
				StringBuilder current = null;
				foreach (var line in Lines) {
					if (line.StartsWith("== Page") || line.StartsWith("== Home") || line.StartsWith("== PiP"))
						current = new StringBuilder();
					if (current == null)
						continue;
					current.AppendLine(line);
					if (line == "== end") {
						screens.Add(current.ToString());
						current = null;
					}
				}
				return screens.ToArray();
			}
		}

		public string Screen => Screens.LastOrDefault() ?? "";

		/// <summary>Waits until the latest screen holds every text; returns that screen.</summary>
		public string See(params string[] texts) => See(60, texts);

		public string See(int seconds, params string[] texts)
		{
			WaitLine(l => l == "== end" && texts.All(Screen.Contains), seconds, "a screen with: " + string.Join(" & ", texts));
			return Screen;
		}

		/// <summary>Waits for an output line (not a screen line) that starts with the prefix, printed after the last command.</summary>
		public string Line(string prefix, int seconds = 30) => WaitLine(l => l.StartsWith(prefix), seconds, "a line " + prefix, mark);

		public override void Dispose()
		{
			try {
				Input.WriteLine("quit");
				Input.Flush();
			}
			catch (IOException) {
			}
			base.Dispose();
		}
	}
}
