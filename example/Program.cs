// The start of the app: a console host standing in for Unity and the native Android app. It sets
// the engine stand-in up, boots, then runs frames in real time while it reads commands from
// standard input (see README). With --serve the content server stand-in runs in this process.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// Runs the app from a console. Main reads the options, sets the host up through HostApp, and with
/// --serve starts the content server. It then boots and runs frames until "quit" or the end of
/// input. A background thread queues input lines. The frame loop takes one only once game time has
/// passed the last wait and no touch is pending, and hands it to Run. Run turns each verb into a
/// message to the interop object or a call on a scene component, and answers the time to wait
/// until.
/// </summary>
static class Program
{
	/// <summary>
	/// Keeps whole lines from interleaving when Print is called from more than one place at once,
	/// such as the host callbacks and the server's request hook.
	/// </summary>
	static readonly object sPrintLock = new object();

	static void Print(string line)
	{
		lock (sPrintLock) Console.WriteLine(line);
	}

	static int Main(string[] args)
	{
		string dataDir = Path.Combine(Path.GetTempPath(), "arscenes-data");
		bool serve = false;
		for (int i = 0; i < args.Length; i++) {
			// The language is set before Setup, which leaves it alone, while a --screen value is
			// only skipped here together with its argument.
			if (args[i] == "--serve") serve = true;
			else if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
			else if (args[i] == "--language" && i + 1 < args.Length) Application.systemLanguage = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), args[++i], true);
			else if (args[i] == "--screen" && i + 1 < args.Length) i++;
		}
		HostApp.Setup(dataDir, Print);
		// Screen values are applied after Setup, because Setup would otherwise overwrite them with
		// 1080x1920 at 420 dpi.
		for (int i = 0; i < args.Length - 1; i++)
			if (args[i] == "--screen") SetScreen(args[i + 1]);

		ContentServer server = null;
		if (serve) {
			string settings = Path.Combine(AppContext.BaseDirectory, "InteropSettings.json");
			// The port comes from baseAssetBundleUrl in InteropSettings.json next to the
			// executable, and the served folder is "content" beside it.
			int port = new Uri(System.Text.Json.JsonDocument.Parse(File.ReadAllText(settings)).RootElement.GetProperty("baseAssetBundleUrl").GetString()).Port;
			server = new ContentServer(Path.Combine(AppContext.BaseDirectory, "content"), port);
			server.OnRequest = line => Print("[content] " + line);
		}

		BlockingCollection<string> commands = new BlockingCollection<string>();
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) commands.Add(line);
			// Marking the queue complete at end of input lets the loop stop once every queued
			// command has run.
			commands.CompleteAdding();
		}) { IsBackground = true };
		reader.Start();

		HostApp.Boot();
		// With 0, commands run as soon as frames allow, until a wait moves this forward.
		float waitUntil = 0;
		while (true) {
			// A command is taken only after the game time has passed waitUntil and frames have
			// consumed any touches queued by tap or swipe.
			if (Time.time >= waitUntil && !Host.TouchesPending) {
				string command;
				if (commands.TryTake(out command)) {
					if (command.Trim() == "quit") break;
					waitUntil = Run(command.Trim());
				}
				else if (commands.IsCompleted) break;
			}
			// Frames run on every pass, also while waiting or with an empty queue.
			Host.Run(Time.deltaTime, true);
		}
		Host.Quit();
		if (server != null) server.Dispose();
		return 0;
	}

	static void SetScreen(string spec)
	{
		// WIDTHxHEIGHT@DPI, e.g. 2048x1536@264
		string[] parts = spec.Split('x', '@');
		Screen.width = int.Parse(parts[0]);
		Screen.height = int.Parse(parts[1]);
		Screen.dpi = float.Parse(parts[2], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The invariant culture makes "1.5" parse the same whatever the system culture is.
	/// </summary>
	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>Runs one command; answers the game time before which no further command is read.</summary>
	static float Run(string line)
	{
		// Blank lines and "#" comments are not echoed and cause no wait.
		if (line.Length == 0 || line.StartsWith("#")) return 0;
		Print("> " + line);
		int space = line.IndexOf(' ');
		string verb = space < 0 ? line : line.Substring(0, space);
		string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
		// For "swipe 100 800 100 200", the array holds four numbers and the fifth value defaults
		// to 10.
		string[] a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		try {
			switch (verb) {
			case "load":
				// The name is checked against the scenes registered with Host before the interop
				// is asked to load it.
				if (!Host.HasScene(rest)) Print("no scene named " + rest);
				else if (!HostApp.SendToInterop("LoadScene", rest)) Print("the interop is not running");
				break;
			case "unload":
				if (!HostApp.SendToInterop("UnloadScene", string.Empty)) Print("the interop is not running");
				break;
			case "native":
				if (!HostApp.SendToInterop("NativeViewResult", rest)) Print("the interop is not running");
				break;
			case "back":
				Host.PressBack();
				break;
			case "tap":
				Host.Tap(F(a[0]), F(a[1]));
				break;
			case "swipe":
				Host.Swipe(F(a[0]), F(a[1]), F(a[2]), F(a[3]), a.Length > 4 ? int.Parse(a[4]) : 10);
				break;
			case "track":
				TrackableBehaviour target = UnityEngine.Object.FindObjectOfType<TrackableBehaviour>();
				if (target == null) Print("no AR target in this scene");
				else target.SetStatus(rest == "found" ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NOT_FOUND);
				break;
			case "vbutton":
				VirtualButtonBehaviour button = null;
				foreach (VirtualButtonBehaviour vb in UnityEngine.Object.FindObjectsOfType<VirtualButtonBehaviour>())
					if (vb.VirtualButtonName == rest) button = vb;
				if (button == null) Print("no virtual button named " + rest);
				else button.Press();
				break;
			case "word":
				TextRecoBehaviour reco = UnityEngine.Object.FindObjectOfType<TextRecoBehaviour>();
				if (reco == null) Print("no text recognition in this scene");
				else reco.ReportWord(rest);
				break;
			case "bgchange":
				VuforiaBehaviour vuforia = UnityEngine.Object.FindObjectOfType<VuforiaBehaviour>();
				if (vuforia == null) Print("no Vuforia camera in this scene");
				else vuforia.SignalBackgroundChanged();
				break;
			case "click":
				GameObject go = GameObject.Find(rest);
				Button b = go != null ? go.GetComponent<Button>() : null;
				if (b == null) Print("no active button named " + rest);
				else b.onClick.Invoke();
				break;
			case "wait":
				// "wait 1.5" at game time 10 answers 11.5, so no further command is read before
				// then.
				return Time.time + F(rest);
			default:
				Print("unknown command: " + verb);
				break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException) {
			// Only missing or unparsable arguments end up here; any other exception leaves Run.
			Print("bad arguments: " + line);
		}
		// Zero is always in the past, so the next command can be taken on the next free frame.
		return 0;
	}
}
