// The shirts carousel job and the rules it rests on.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShirtsTests : HostTest
{
	[Fact]
	public void CarouselLoadsBrowsesAndPlaysTheSelectedShirtsVideo()
	{
		Boot();
		Load("sceneShirts");
		Text label = Find<Text>("ShirtCountryLbl");
		Button select = Find<Button>("ShirtSelectionBtn");
		Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
		// RunUntil keeps stepping frames until the label is active and has text; the first shirt
		// shown is expected to be PHILIPPINES.
		Assert.True(RunUntil(() => label.gameObject.activeSelf && label.text.Length > 0));
		Assert.Equal("PHILIPPINES", label.text);
		List<string> order = new List<string>();
		foreach (Transform holder in GameObject.Find("ScrollerRoot").transform) order.Add(holder.name);
		// The scroller holders are expected in load order, each named after its country with its
		// index at the end.
		Assert.Equal(new[] { "philippines_scroller_el_0", "brazil_scroller_el_1", "malawi_scroller_el_2", "spain_scroller_el_3" }, order);
		// GetRange(2, 4) skips the first two recorded calls and checks the next four in order:
		// scene loaded, activity indicator shown and hidden, then the swipe hint.
		Assert.Equal(new[] {
			"onUnitySceneLoaded sceneShirts",
			"onUnityShowNativeView {\"id\":\"activityindicator\",\"content\":{}}",
			"onUnityHideNativeView {\"id\":\"activityindicator\",\"content\":{}}",
			"onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"swipeHintHeader\",\"body\":\"swipeHintShirtsBody\"}}" }, Calls.GetRange(2, 4));
		Assert.Null(GameObject.Find("GyroResetButton"));
		// Taking the count here lets CallsSince isolate later calls: after 4.1 seconds the only
		// new call must be hiding the float hint.
		int mark = Calls.Count;
		Run(4.1f);
		Assert.Equal(new[] { "onUnityHideNativeView {\"id\":\"float\"}" }, CallsSince(mark));
		// The Spain texture is the last one in the carousel, so its file in the data folder is
		// taken as the sign that all downloads have finished, which the second load below relies
		// on.
		Assert.True(RunUntil(() => File.Exists(Path.Combine(DataDir, "textures", "shirt_spain.jpg"))));

		// A 300 px leftward swipe, from x 1200 to 900, is expected to move the carousel on to the
		// second shirt, BRAZIL.
		Host.Swipe(1200, 400, 900, 400, 30);
		Assert.True(RunUntil(() => label.text == "BRAZIL"));
		Run(1);
		select.onClick.Invoke();
		Assert.Equal("onUnityShowNativeView {\"id\":\"topbar\",\"content\":{\"title\":\"BRAZIL\"}}", Calls[Calls.Count - 1]);
		Assert.False(select.gameObject.activeSelf);
		// The movie view arrives some frames after the top bar, so the test waits for it rather
		// than checking at once.
		Assert.True(RunUntil(() => Calls[Calls.Count - 1].Contains("\"movie\"")));
		// The port is read from the video base URL so the expected URL matches whatever port the
		// local server got.
		int port = new System.Uri(uninterop.UnityNativeInterop.baseVideoUrl).Port;
		Assert.Equal("onUnityShowNativeView {\"id\":\"movie\",\"content\":{\"fullurl\":\"http://127.0.0.1:" + port + "/video/shirt_brazil.mp4\",\"uri\":\"video/shirt_brazil.mp4\",\"bucket\":\"arcontent\"}}", Calls[Calls.Count - 1]);
		// Feeding the movie's success result back through Native must show the button and label
		// again and hide the top bar.
		Native("{\"id\":\"movie\",\"result\":{\"state\":\"success\"}}");
		Assert.True(select.gameObject.activeSelf && label.gameObject.activeSelf);
		Assert.Equal("onUnityHideNativeView {\"id\":\"topbar\",\"content\":{}}", Calls[Calls.Count - 1]);

		// A second load reads the textures from the local copies.
		int served = Server.Requests.FindAll(r => r.Contains("/shirts/")).Count;
		Load("sceneShirts");
		label = Find<Text>("ShirtCountryLbl");
		Assert.True(RunUntil(() => label.gameObject.activeSelf && label.text.Length > 0));
		Run(1);
		// An unchanged count of /shirts/ requests shows that the second load fetched nothing from
		// the server.
		Assert.Equal(served, Server.Requests.FindAll(r => r.Contains("/shirts/")).Count);
		Assert.Equal(0, Host.ErrorCount);
	}

	[Fact]
	public void ModelsThatFailToLoadEndTheLoadingWithTheError()
	{
		Boot();
		// Pointing the bundle URL at a free port where nothing listens makes every model load
		// fail.
		uninterop.UnityNativeInterop.baseAssetBundleUrl = "http://127.0.0.1:" + FreePort() + "/bundles/";
		Load("sceneShirts");
		string error = "onUnityShowNativeView {\"id\":\"error\",\"content\":{\"message\":\"ar_network_error_msg\",\"level\":\"ERROR_FATAL\"}}";
		Assert.True(RunUntil(() => Calls.Contains(error)));
		// The fatal network error must come right after the activity indicator is hidden.
		Assert.Equal("onUnityHideNativeView {\"id\":\"activityindicator\",\"content\":{}}", Calls[Calls.IndexOf(error) - 1]);
	}

	/// <summary>
	/// Records each call as a letter plus its uuid in a shared log, so the order of loads and
	/// unloads can be asserted.
	/// </summary>
	class Item : DynamicLoader.ILoadable
	{
		List<string> mLog;
		public Item(int id, List<string> log) : base(id) { mLog = log; }
		public override void Load() { mLog.Add("L" + uuid); }
		public override void Preload() { mLog.Add("P" + uuid); }
		public override void Unload() { mLog.Add("U" + uuid); }
		public override GameObject getObject() { return null; }
	}

	[Fact]
	public void DynamicLoaderKeepsAWindowAndUnloadsBeforeLoading()
	{
		List<string> log = new List<string>();
		// The loader holds a window of two items. With the queue 1, 2, 3, 2 the expected log puts
		// the unload of item 1, which falls out of the window, ahead of every load; the repeated 2
		// adds no second load, and the window ends as "2 3 ".
		DynamicLoader loader = new DynamicLoader(2);
		loader.AddToLoadQueue(new Item(1, log));
		loader.AddToLoadQueue(new Item(2, log));
		loader.AddToLoadQueue(new Item(3, log));
		loader.AddToLoadQueue(new Item(2, log));
		loader.Update();
		Assert.Equal(new[] { "U1", "L1", "L2", "L3" }, log);
		Assert.Equal("2 3 ", loader.ToString());

		log.Clear();
		// With continuous loading off, Update is expected to load nothing while the window still
		// moves on to "3 4 ".
		loader.enableContinuousLoad = false;
		loader.AddToLoadQueue(new Item(4, log));
		loader.Update();
		Assert.Empty(log);
		Assert.Equal("3 4 ", loader.ToString());

		// Filling the load queue loads the window and keeps it.
		loader.FillLoadQueue();
		// FillLoadQueue followed by LoadImmediate loads the two items in the window, 3 and 4, and
		// leaves the window as it was.
		loader.LoadImmediate();
		Assert.Equal(new[] { "L3", "L4" }, log);
		Assert.Equal("3 4 ", loader.ToString());
	}

	[Fact]
	public void TextureCacheLendsAFixedPool()
	{
		// A pool of two: the third request returns null, and a released texture is handed out
		// again as the same object.
		TextureCache cache = new TextureCache(2, new byte[0]);
		Texture2D a = cache.GetTexture(), b = cache.GetTexture();
		Assert.NotNull(a);
		Assert.NotSame(a, b);
		Assert.Null(cache.GetTexture());
		cache.ReleaseTexture(a);
		Assert.Same(a, cache.GetTexture());
	}
}
