// The movie asset cache against a content server stand-in of its own on a free port.
using System.Collections.Generic;
using System.IO;
using abl;
using Xunit;

public class MAManagerTests : HostTest
{
	/// <summary>
	/// The server's files live next to DataDir, not inside it, so the constructor's cleanup leaves
	/// them alone and they stay out of the app's cache folder.
	/// </summary>
	readonly string mRoot = Path.Combine(DataDir + "-server", "rgba");
	ContentServer mServer;
	int mPort;

	public MAManagerTests()
	{
		Directory.CreateDirectory(mRoot);
		File.WriteAllText(Path.Combine(mRoot, "a.mp4"), "1000\nfirst");
		File.WriteAllText(Path.Combine(mRoot, "b.mp4"), "2000\n");
		mPort = FreePort();
		// The root is the parent of rgba, so the request path /rgba/a.mp4 maps onto the file
		// written above.
		mServer = new ContentServer(Path.GetDirectoryName(mRoot), mPort);
		Start();
	}

	public override void Dispose()
	{
		// The server is stopped before its folder is deleted.
		mServer.Dispose();
		Directory.Delete(Path.GetDirectoryName(mRoot), true);
		base.Dispose();
	}

	/// <summary>A fresh start of the app: new objects, the files on disk kept.</summary>
	void Start()
	{
		UnityEngine.Host.Reset();
		HostApp.Boot();
		// Points the cache at this class's server instead of the shared one.
		uninterop.UnityNativeInterop.baseRGBAAssetUrl = "http://127.0.0.1:" + mPort + "/rgba/";
	}

	/// <summary>
	/// Queues every request at once and waits for as many callbacks. The extra 0.2 seconds lets any
	/// later callback or request show up before the results are checked.
	/// </summary>
	List<string> Get(params string[] names)
	{
		List<string> results = new List<string>();
		foreach (string name in names)
			Singleton<MAManager>.Instance.GetMovieAssetFullPath(name, (ok, path) => results.Add(name + " " + ok + " " + path));
		Assert.True(RunUntil(() => results.Count >= names.Length));
		Run(0.2f);
		return results;
	}

	string Local(string name) { return Path.Combine(DataDir, "rgbsbsassets", name); }
	/// <summary>
	/// Each entry is logged as method, path and status, for example "HEAD /rgba/a.mp4 200".
	/// </summary>
	List<string> Traffic(int from) { lock (mServer.Requests) return mServer.Requests.GetRange(from, mServer.Requests.Count - from); }

	[Fact]
	public void FirstRequestDownloadsAndRepeatsAnswerFromMemory()
	{
		Assert.Equal(new[] { "a.mp4 True file://" + Local("a.mp4") }, Get("a.mp4"));
		// A first request checks the file with HEAD and then fetches it with GET.
		Assert.Equal(new[] { "HEAD /rgba/a.mp4 200", "GET /rgba/a.mp4 200" }, Traffic(0));
		Assert.Equal("1000\nfirst", File.ReadAllText(Local("a.mp4")));
		string[] meta = File.ReadAllLines(Local("a.mp4.txt"));
		Assert.Equal("a.mp4", meta[0]);
		// The metadata file holds the name and then a quoted value, matching the form of an HTTP
		// entity tag. The restart test sees that value answered with 304.
		Assert.StartsWith("\"", meta[1]);
		Assert.Equal(new[] { "a.mp4 True file://" + Local("a.mp4") }, Get("a.mp4"));
		// The repeat is answered without any new request.
		Assert.Equal(2, Traffic(0).Count);
	}

	[Fact]
	public void UnchangedFileIsReusedAfterARestart()
	{
		Get("a.mp4");
		Start();
		Assert.Equal(new[] { "a.mp4 True file://" + Local("a.mp4") }, Get("a.mp4"));
		// Traffic(2) skips the first run's HEAD and GET. After the restart, only a HEAD is sent
		// and it gets 304 Not Modified.
		Assert.Equal(new[] { "HEAD /rgba/a.mp4 304" }, Traffic(2));
	}

	[Fact]
	public void ChangedFileIsDownloadedAgain()
	{
		Get("a.mp4");
		File.WriteAllText(Path.Combine(mRoot, "a.mp4"), "1000\nsecond");
		Start();
		Assert.Equal(new[] { "a.mp4 True file://" + Local("a.mp4") }, Get("a.mp4"));
		Assert.Equal(new[] { "HEAD /rgba/a.mp4 200", "GET /rgba/a.mp4 200" }, Traffic(2));
		Assert.Equal("1000\nsecond", File.ReadAllText(Local("a.mp4")));
	}

	[Fact]
	public void ChangedFileWhoseDownloadFailsIsCheckedAgainNextTime()
	{
		Get("a.mp4");
		File.WriteAllText(Path.Combine(mRoot, "a.mp4"), "1000\nsecond");
		// The HEAD still sees the changed file, but the file is then deleted, so the download that
		// follows fails. The answer is False with an empty path, and the old copy is not offered.
		mServer.OnRequest = line => { if (line.StartsWith("HEAD")) File.Delete(Path.Combine(mRoot, "a.mp4")); };
		Start();
		Assert.Equal(new[] { "a.mp4 False " }, Get("a.mp4"));
		mServer.OnRequest = null;
		File.WriteAllText(Path.Combine(mRoot, "a.mp4"), "1000\nsecond");
		Start();
		// The failed update is not recorded as current, so the next start checks the file again
		// and downloads it.
		Assert.Equal(new[] { "a.mp4 True file://" + Local("a.mp4") }, Get("a.mp4"));
		Assert.Equal("1000\nsecond", File.ReadAllText(Local("a.mp4")));
	}

	[Fact]
	public void FailingMetadataWriteStillAnswersAndMovesOn()
	{
		// A folder in the metadata file's place makes writing the metadata fail. Both files are
		// still delivered, and b is still handled.
		Directory.CreateDirectory(Local("a.mp4.txt"));
		Assert.Equal(new[] { "a.mp4 True file://" + Local("a.mp4"), "b.mp4 True file://" + Local("b.mp4") }, Get("a.mp4", "b.mp4"));
	}

	[Fact]
	public void OfflineAnswersWithTheCopyOrFails()
	{
		Get("a.mp4");
		mServer.Dispose();
		Start();
		// With the server gone, the cached a.mp4 is still returned, while b.mp4, never cached,
		// fails.
		Assert.Equal(new[] { "a.mp4 True file://" + Local("a.mp4"), "b.mp4 False " }, Get("a.mp4", "b.mp4"));
	}

	[Fact]
	public void RequestsRunOneAtATimeInOrder()
	{
		// Answers arrive in request order. The missing file fails without stopping the later
		// requests, and the repeated b.mp4 succeeds again.
		Assert.Equal(new[] { "b.mp4 True file://" + Local("b.mp4"), "nope.mp4 False ", "a.mp4 True file://" + Local("a.mp4"), "b.mp4 True file://" + Local("b.mp4") },
			Get("b.mp4", "nope.mp4", "a.mp4", "b.mp4"));
	}
}
