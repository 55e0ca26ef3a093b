// The trophy job and the rules it rests on.
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Vuforia;
using Xunit;

public class TrophyTests : HostTest
{
	/// <summary>
	/// Projects an object's world position through the main camera to screen pixels, so taps land
	/// where the object is drawn.
	/// </summary>
	static Vector3 ScreenOf(string name) { return Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position); }

	/// <summary>
	/// Touches runs the queued input, so the tap is handled before the next assertion.
	/// </summary>
	void Tap(Vector3 p) { Host.Tap(p.x, p.y); Touches(); }

	[Fact]
	public void TrophyShowsOnTargetTurnsAndOpensHotspots()
	{
		Boot();
		Load("sceneTrophy");
		GameObject content = GameObject.Find("ARContentRoot"), crosshair = GameObject.Find("Crosshair");
		// GameObject.Find only finds active objects, so the hotspot screen points are read right
		// after load, before the content root is checked to be inactive.
		Vector3 movie = ScreenOf("trophyHotspot1"), none = ScreenOf("trophyHotspot5");
		Assert.True(RunUntil(() => Calls.Contains("onUnityHideNativeView {\"id\":\"activityindicator\",\"content\":{}}")));
		// The help hint is expected one call before the latest once loading has ended.
		Assert.Equal("onUnityShowNativeView {\"id\":\"help\",\"content\":{\"body\":\"arHintBody\"}}", Calls[Calls.Count - 2]);
		Assert.True(crosshair.activeSelf);
		Assert.False(content.activeSelf);

		int mark = Calls.Count;
		Find<TrackableBehaviour>("ARTargetRoot").SetStatus(TrackableBehaviour.Status.TRACKED);
		// Tracking the target must switch on the content, the trophy and the drag hint and hide
		// the crosshair, and the first new call is the swipe hint.
		Assert.True(content.activeSelf && GameObject.Find("trophy") != null && GameObject.Find("DragHint") != null);
		Assert.False(crosshair.activeSelf);
		Assert.Equal("onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"swipeHintHeader\",\"body\":\"swipeHintBody\"}}", CallsSince(mark)[0]);

		mark = Calls.Count;
		Tap(movie);
		// The port of the local server varies, so the movie call is checked by its start and end,
		// not by exact match.
		Assert.Contains("\"id\":\"movie\",\"content\":{\"fullurl\":\"http://127.0.0.1:", Calls[Calls.Count - 1]);
		Assert.EndsWith("/video/trophy_history.mp4\",\"uri\":\"video/trophy_history.mp4\",\"bucket\":\"arcontent\"}}", Calls[Calls.Count - 1]);
		mark = Calls.Count;
		Native("{\"id\":\"movie\",\"result\":{\"state\":\"success\"}}");
		Assert.Equal("onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"swipeHintHeader\",\"body\":\"swipeHintBody\"}}", CallsSince(mark)[0]);
		mark = Calls.Count;
		// Hotspot 5 has no content to open, so tapping it must send nothing.
		Tap(none);
		Assert.Empty(CallsSince(mark));

		// A 500 px horizontal swipe must turn the content about its y axis only; the x angle stays
		// 0.
		Host.Swipe(300, 1800, 800, 1800);
		Touches();
		Assert.NotEqual(0f, content.transform.localEulerAngles.y);
		Assert.Equal(0f, content.transform.localEulerAngles.x);
		// The float hint is expected to be hidden 2.1 seconds after the swipe.
		Run(2.1f);
		Assert.Equal("onUnityHideNativeView {\"id\":\"float\"}", Calls[Calls.Count - 1]);

		Find<TrackableBehaviour>("ARTargetRoot").SetStatus(TrackableBehaviour.Status.NOT_FOUND);
		Assert.False(content.activeSelf);
		Assert.True(crosshair.activeSelf);
		Assert.Equal("onUnityShowNativeView {\"id\":\"help\",\"content\":{\"body\":\"arHintBody\"}}", Calls[Calls.Count - 2]);
		Assert.Equal(0, Host.ErrorCount);
	}

	[Fact]
	public void EachHotspotTypeGivesItsNativeConfig()
	{
		Boot();
		TrophyHotspotInfo info = new GameObject("h").AddComponent<TrophyHotspotInfo>();
		// Loads a hotspot from JSON and returns its native config as a string. The "uri" gets its
		// folder prefix (video/, pictures/, audio/), while "fullurl" joins the base URL with the
		// bare file name. Missing text fields come out as empty strings, and fulltext gains the
		// URL fields only when a uri is given.
		Func<string, string> config = json => { info.LoadTrophyHotspotConfig(JSONNode.Parse(json)); return Utils.SafeJSONStringify(info.GetNativeConfig()); };
		string video = uninterop.UnityNativeInterop.baseVideoUrl, pic = uninterop.UnityNativeInterop.basePicUrl, audio = uninterop.UnityNativeInterop.baseAudioUrl;
		Assert.Equal("{\"id\":\"movie\",\"content\":{\"fullurl\":\"" + video + "m.mp4\",\"uri\":\"video/m.mp4\",\"bucket\":\"arcontent\"}}", config("{\"type\":\"movie\",\"uri\":\"m.mp4\"}"));
		Assert.Equal("{\"id\":\"picture\",\"content\":{\"fullurl\":\"" + pic + "p.jpg\",\"uri\":\"pictures/p.jpg\",\"bucket\":\"arcontent\",\"title\":\"t\",\"orientation\":\"\"}}", config("{\"type\":\"picture\",\"uri\":\"p.jpg\",\"title\":\"t\"}"));
		Assert.Equal("{\"id\":\"audio\",\"content\":{\"fullurl\":\"" + audio + "a.mp3\",\"uri\":\"audio/a.mp3\",\"bucket\":\"arcontent\",\"header\":\"h\",\"body\":\"b\"}}", config("{\"type\":\"audio\",\"uri\":\"a.mp3\",\"header\":\"h\",\"body\":\"b\"}"));
		Assert.Equal("{\"id\":\"fulltext\",\"content\":{\"header\":\"h\",\"body\":\"\"}}", config("{\"type\":\"fulltext\",\"header\":\"h\"}"));
		Assert.Equal("{\"id\":\"fulltext\",\"content\":{\"fullurl\":\"" + pic + "f.jpg\",\"uri\":\"pictures/f.jpg\",\"bucket\":\"arcontent\",\"header\":\"\",\"body\":\"b\"}}", config("{\"type\":\"fulltext\",\"uri\":\"f.jpg\",\"body\":\"b\"}"));
		int mark = Calls.Count;
		// ShowContent sends the most recently loaded config, here the last fulltext one.
		info.ShowContent();
		Assert.StartsWith("onUnityShowNativeView {\"id\":\"fulltext\"", CallsSince(mark)[0]);
	}

	[Fact]
	public void InstructionsQueueWhilePausedAndFollowTracking()
	{
		Boot();
		// Build creates the crosshair and the input provider that the instruction controller
		// needs.
		Host.Build(() => { new GameObject("Crosshair"); new GameObject("InputProvider").AddComponent<InputProvider>(); });
		InstructionController ic = new InstructionController(GameObject.Find("InputProvider").GetComponent<InputProvider>());
		ic.Setup();
		int mark = Calls.Count;
		// Setting a state before Start must send nothing; Start then opens with the help hint.
		ic.SetInstructionState(InstructionController.State.INSTRUCTIONS_SWIPE);
		Assert.Empty(CallsSince(mark));
		ic.Start(false);
		Assert.Equal("onUnityShowNativeView {\"id\":\"help\",\"content\":{\"body\":\"arHintBody\"}}", CallsSince(mark)[0]);
		Assert.True(GameObject.Find("Crosshair") != null);
		mark = Calls.Count;
		ic.OnARTargetFound();
		Assert.Equal("onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"swipeHintHeader\",\"body\":\"swipeHintBody\"}}", CallsSince(mark)[0]);
		// While paused, losing the target sends nothing; mark stays before Resume, so the help
		// hint that Resume sends is caught.
		ic.Pause();
		mark = Calls.Count;
		ic.OnARTargetLost();
		Assert.Empty(CallsSince(mark));
		ic.Resume();
		Assert.Equal("onUnityShowNativeView {\"id\":\"help\",\"content\":{\"body\":\"arHintBody\"}}", CallsSince(mark)[0]);
	}

	[Fact]
	public void InputProviderStopsAtTheConsumerAndRemovesAfterTheGesture()
	{
		InputProvider input = null;
		Host.Build(() => input = new GameObject("InputProvider").AddComponent<InputProvider>());
		List<string> got = new List<string>();
		Func<Vector2, bool> consumer = null;
		// The consumer removes itself during dispatch and returns true. The expected log shows it
		// once for the first tap, with "later" not run, and not at all for the second tap, where
		// "later" runs; the up listener runs after each tap.
		consumer = p => { got.Add("consumer"); input.RemoveDownListener(consumer); return true; };
		Func<Vector2, bool> later = p => { got.Add("later"); return false; };
		input.AddDownListener(consumer);
		input.AddDownListener(consumer);
		input.AddDownListener(later);
		input.AddUpListener(() => { got.Add("up"); return false; });
		Host.Tap(10, 10);
		Touches();
		Host.Tap(10, 10);
		Touches();
		Assert.Equal(new[] { "consumer", "up", "later", "up" }, got);

		// A listener that registers another during dispatch does not cut the dispatch short.
		got.Clear();
		// This up listener adds listeners while the dispatch is running, and the "tail" listener
		// registered after it must still run in the same dispatch.
		input.AddUpListener(() => { input.AddDownListener(later); input.AddUpListener(() => false); return false; });
		input.AddUpListener(() => { got.Add("tail"); return false; });
		Host.Tap(10, 10);
		Touches();
		Assert.Equal(new[] { "later", "up", "tail" }, got);
	}

	[Fact]
	public void TapNeedsDownAndUpOnTheSameObject()
	{
		TapToSelect tap = null;
		Host.Build(() => {
			Camera cam = new GameObject("Camera").AddComponent<Camera>();
			cam.tag = "MainCamera";
			// The camera sits 10 units back on z and sees the two box colliders at x -2 and x 2.
			cam.transform.position = new Vector3(0, 0, -10);
			new GameObject("InputProvider").AddComponent<InputProvider>();
			tap = new GameObject("Tap").AddComponent<TapToSelect>();
			foreach (float x in new[] { -2f, 2f }) {
				GameObject t = new GameObject("target" + x);
				t.transform.position = new Vector3(x, 0, 0);
				tap.AddTappable(t.AddComponent<BoxCollider>());
			}
		});
		List<string> tapped = new List<string>();
		tap.OnTap += go => tapped.Add(go.name);
		Vector3 left = ScreenOf("target-2"), right = ScreenOf("target2");
		// Pressing on one target and releasing on the other must not count as a tap; a tap on the
		// right target reports target2 only.
		Host.Swipe(left.x, left.y, right.x, right.y);
		Touches();
		Assert.Empty(tapped);
		Host.Tap(right.x, right.y);
		Touches();
		Assert.Equal(new[] { "target2" }, tapped);
	}
}
