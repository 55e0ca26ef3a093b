// The joy job and the rules it rests on.
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Vuforia;
using Xunit;

public class JoyTests : HostTest
{
	/// <summary>
	/// The native result sent when the user taps the select button.
	/// </summary>
	const string Select = "{\"id\":\"select\",\"result\":{\"state\":\"success\",\"what\":\"tap\"}}";
	const string Warning = "onUnityShowNativeView {\"id\":\"error\",\"content\":{\"message\":\"ar_content_error_msg\",\"level\":\"ERROR_WARNING\"}}";

	/// <summary>
	/// Boots the app, loads the joy scene, and waits until three media paths are known and the
	/// activity indicator has been hidden.
	/// </summary>
	SceneJoyManager LoadJoyScene()
	{
		Boot();
		Load("sceneJoy");
		SceneJoyManager manager = Find<SceneJoyManager>("SceneManager");
		Assert.True(RunUntil(() => manager.mediaAssetPaths.Count == 3 && Calls.Contains("onUnityHideNativeView {\"id\":\"activityindicator\",\"content\":{}}")));
		return manager;
	}

	/// <summary>
	/// The float view call that shows a talent's header and body, whose text keys are built from
	/// the talent's name.
	/// </summary>
	static string Header(string name) { return "onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"joyTalentHeader" + name + "\",\"body\":\"joyTalentBody" + name + "\"}}"; }

	[Fact]
	public void TalentsPlayTheirClipsAndReturnToTheGallery()
	{
		LoadJoyScene();
		// Boot accounts for the first two calls (onUnityInit and the boot scene's load, as in
		// NativeLinkTests), so the joy scene's load is the third.
		Assert.Equal("onUnitySceneLoaded sceneJoy", Calls[2]);
		Renderer plane = Find<Renderer>("VideoPlane");
		TrackableBehaviour target = Find<TrackableBehaviour>("ARTargetRoot");
		target.SetStatus(TrackableBehaviour.Status.TRACKED);
		Assert.Equal("onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"swipeHintHeader\",\"body\":\"swipeHintJoyBody\"}}", Calls[Calls.Count - 1]);
		Host.Tap(500, 1000);
		Touches();
		// The talent header is second to last, so one more call follows it.
		Assert.Equal(Header("Samba"), Calls[Calls.Count - 2]);

		List<List<string>> runs = new List<List<string>>();
		// For Samba and then Street: select the card, wait for the video plane, check that the
		// plane follows tracking, wait for the return to the gallery, and then swipe on to the
		// next card.
		foreach (string name in new[] { "Samba", "Street" }) {
			int mark = Calls.Count;
			Native(Select);
			Assert.True(RunUntil(() => plane.enabled));
			target.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
			Assert.False(plane.enabled);
			target.SetStatus(TrackableBehaviour.Status.TRACKED);
			Assert.True(plane.enabled);
			Assert.True(RunUntil(() => Calls[Calls.Count - 2] == Header(name)));
			Run(0.5f);
			runs.Add(CallsSince(mark));
			Host.Swipe(900, 900, 300, 900);
			Touches();
		}
		// Both talents produce the same number of calls and the same activity indicator calls.
		Assert.Equal(runs[0].Count, runs[1].Count);
		Assert.Equal(runs[0].FindAll(c => c.Contains("activityindicator")), runs[1].FindAll(c => c.Contains("activityindicator")));

		Assert.Equal(Header("Keepy"), Calls[Calls.Count - 2]);
		int before = Calls.Count;
		Native(Select);
		List<string> error = CallsSince(before);
		// Selecting the third card, Keepy, ends in exactly one warning. The gallery header is
		// shown again, and two errors have been counted.
		Assert.Single(error.FindAll(c => c == Warning));
		Assert.Equal(Header("Keepy"), error[error.Count - 2]);
		Assert.Equal(2, Host.ErrorCount);
	}

	[Fact]
	public void TalentsWithAMissingFieldAreDropped()
	{
		JoyTalent jt;
		// A talent needs all six fields; here body is present and gets read.
		Assert.True(JoyTalent.FromJSON(JSONNode.Parse("{\"id\":\"1\",\"assetbundle\":\"b\",\"thumb\":\"t\",\"uri\":\"u\",\"header\":\"h\",\"body\":\"x\"}"), out jt));
		Assert.Equal("x", jt.body);
		// The same object without body is rejected, and so is a null node.
		Assert.False(JoyTalent.FromJSON(JSONNode.Parse("{\"id\":\"1\",\"assetbundle\":\"b\",\"thumb\":\"t\",\"uri\":\"u\",\"header\":\"h\"}"), out jt));
		Assert.False(JoyTalent.FromJSON(null, out jt));
	}

	[Fact]
	public void ClipWaitsForALatePathAndFailsWithAWarning()
	{
		SceneJoyManager manager = LoadJoyScene();
		JoyClipPage clip = Find<JoyClipPage>("JoyClipPage");
		Renderer plane = Find<Renderer>("VideoPlane");
		manager.mediaAssetPaths.Remove("joy_street.mp4");
		// With the street path removed, selecting card 1 only shows the activity indicator and
		// parks a callback in mediaAssetTempActions.
		manager.onJoyCardSelected(1);
		Assert.Equal("onUnityShowNativeView {\"id\":\"activityindicator\",\"content\":{}}", Calls[Calls.Count - 1]);
		Run(1);
		Assert.False(plane.enabled);
		manager.mediaAssetPaths["joy_street.mp4"] = "file://" + System.IO.Path.Combine(DataDir, "rgbsbsassets", "joy_street.mp4");
		// Supplying the path and calling the parked action with true lets the clip play.
		manager.mediaAssetTempActions["joy_street.mp4"](true);
		Assert.True(RunUntil(() => plane.enabled));

		manager.mediaAssetPaths.Remove("joy_samba.mp4");
		manager.onJoyCardSelected(0);
		int mark = Calls.Count;
		// A false answer hides the indicator first, then warns, returns to the gallery page and
		// leaves the plane off.
		manager.mediaAssetTempActions["joy_samba.mp4"](false);
		Assert.Equal(new[] { "onUnityHideNativeView {\"id\":\"activityindicator\",\"content\":{}}", Warning }, CallsSince(mark).GetRange(0, 2));
		Assert.Same(Find<JoyGalleryPage>("JoyGalleryPage"), Field(manager, "mCurrentPage"));
		Assert.False(plane.enabled);
	}
}
