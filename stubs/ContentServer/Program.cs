// Runs the content server stand-in on the port that the app's settings name (or the first
// argument), serving the content folder beside it (or the second argument), until stopped.
using System;
using System.IO;
using System.Text.Json;
using System.Threading;

static class Program
{
	static void Main(string[] args)
	{
		string settings = Path.Combine(AppContext.BaseDirectory, "InteropSettings.json");
		int port = args.Length > 0 ? int.Parse(args[0])
			: new Uri(JsonDocument.Parse(File.ReadAllText(settings)).RootElement.GetProperty("baseAssetBundleUrl").GetString()).Port;
		string root = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "content");
		using (ContentServer server = new ContentServer(root, port)) {
			server.OnRequest = line => Console.WriteLine("[content] " + line);
			Console.WriteLine("[content] serving " + root + " on http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
