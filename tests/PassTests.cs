// The pass job and the rules it rests on.
using System.Collections.Generic;
using UnityEngine;
using Vuforia;
using Xunit;

public class PassTests : HostTest
{
	const string Select = "{\"id\":\"select\",\"result\":{\"state\":\"success\",\"what\":\"tap\"}}";

	/// <summary>
	/// Pass headers carry a title key and an empty body.
	/// </summary>
	static string Header(string title) { return "onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"" + title + "\",\"body\":\"\"}}"; }

	void LoadPassScene()
	{
		Boot();
		Load("scenePass");
		// Waits until the activity indicator has been hidden three times.
		Assert.True(RunUntil(() => Calls.FindAll(c => c.Contains("Hide") && c.Contains("activityindicator")).Count == 3));
	}

	[Fact]
	public void SequencePausesAtTheCuePassesOnSwipeAndReturnsToTheGallery()
	{
		LoadPassScene();
		MediaPlayerCtrl player = Find<MediaPlayerCtrl>("VideoPlane");
		Renderer plane = Find<Renderer>("VideoPlane");
		// The ball is the orange_football child of the animated football object.
		GameObject ball = GameObject.Find("football").transform.Find("orange_football").gameObject;
		Animation animation = Find<Animation>("football");
		Find<TrackableBehaviour>("ARTargetRoot").SetStatus(TrackableBehaviour.Status.TRACKED);
		Assert.Equal("onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"swipeHintHeader\",\"body\":\"swipeHintPassBodyLR\"}}", Calls[Calls.Count - 1]);
		Host.Tap(500, 1000);
		Touches();
		// Tapping the gallery shows the first card's title followed by the select button.
		Assert.Equal(new[] { Header("scenePassTalentTitleShaqiri"), "onUnityShowNativeView {\"id\":\"select\",\"content\":{\"label\":\"select\"}}" }, Calls.GetRange(Calls.Count - 2, 2));
		// Browsing to the other card and back shows the select button again; one tap still selects once.
		Host.Swipe(900, 900, 300, 900);
		Touches();
		Host.Swipe(300, 900, 900, 900);
		Touches();
		Assert.Equal(Header("scenePassTalentTitleShaqiri"), Calls[Calls.Count - 2]);

		Native(Select);
		Assert.True(RunUntil(() => Calls[Calls.Count - 1].Contains("swipeHintPassBodyShaqiri")));
		// Playback stops at the card's cue, paused and with the ball shown, waiting for a swipe.
		Assert.InRange(player.GetSeekPosition(), 8120, 8160);
		Assert.False(player.IsPlaying);
		Assert.True(ball.activeSelf);
		// A vertical swipe plays the pass: PassC here, with the video running until the sequence
		// ends and the gallery returns.
		Host.Swipe(540, 500, 540, 1400);
		Touches();
		Assert.True(animation.IsPlaying("PassC"));
		Assert.True(player.IsPlaying && plane.enabled);
		Assert.True(RunUntil(() => Calls[Calls.Count - 2] == Header("scenePassTalentTitleShaqiri")));
		Assert.False(player.IsPlaying);
		Assert.Equal(0, Host.ErrorCount);
	}

	[Fact]
	public void OtherCardStopsAtEachOfItsCuesAndPausesWithTracking()
	{
		LoadPassScene();
		MediaPlayerCtrl player = Find<MediaPlayerCtrl>("VideoPlane");
		Animation animation = Find<Animation>("football");
		TrackableBehaviour target = Find<TrackableBehaviour>("ARTargetRoot");
		target.SetStatus(TrackableBehaviour.Status.TRACKED);
		Host.Tap(500, 1000);
		Touches();
		Host.Swipe(900, 900, 300, 900);
		Touches();
		Assert.Equal(Header("scenePassTalentTitleSolo"), Calls[Calls.Count - 2]);
		Native(Select);
		List<int> stops = new List<int>();
		// The Solo card has three cues, passed with PassL, PassCR and PassCL in turn.
		foreach (string clip in new[] { "PassL", "PassCR", "PassCL" }) {
			Assert.True(RunUntil(() => Calls[Calls.Count - 1].Contains("swipeHintPassBodySolo"), 30));
			stops.Add(player.GetSeekPosition());
			// While tracking is lost the swipe icon is hidden; during a pass, the animation's
			// speed goes to 0 and the video pauses.
			target.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
			Assert.False(GameObject.Find("SwipeUpHelpIcon"));
			target.SetStatus(TrackableBehaviour.Status.TRACKED);
			Assert.True(GameObject.Find("SwipeUpHelpIcon"));
			Host.Swipe(540, 500, 540, 1400);
			Touches();
			Assert.True(animation.IsPlaying(clip));
			target.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
			Assert.Equal(0f, animation[clip].speed);
			Assert.False(player.IsPlaying);
			target.SetStatus(TrackableBehaviour.Status.TRACKED);
			Assert.Equal(1f, animation[clip].speed);
			Assert.True(player.IsPlaying);
		}
		// Integer division rounds each stop down to a 40 step, so 12575 gives 314 * 40 = 12560.
		Assert.Equal(new[] { 12560, 19000, 24200 }, stops.ConvertAll(p => p / 40 * 40));
		target.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
		int position = player.GetSeekPosition();
		Run(1);
		// While tracking is lost, playback does not move over a whole second.
		Assert.Equal(position, player.GetSeekPosition());
		target.SetStatus(TrackableBehaviour.Status.TRACKED);
		Assert.True(RunUntil(() => Calls[Calls.Count - 2] == Header("scenePassTalentTitleSolo"), 30));
	}

	/// <summary>A sequence page of its own, with cues at 2 s and 5 s, run up to its first cue.</summary>
	PassSequencePage PageAtItsFirstCue()
	{
		Boot();
		// Builds the pass scene and then destroys its SceneManager, so the page is driven only by
		// this test.
		Host.RegisterScene("passPage", () => { Scenes.Pass(); Object.DestroyImmediate(GameObject.Find("SceneManager")); });
		Load("passPage");
		PassSequencePage page = Find<PassSequencePage>("PassSequencePageSolo");
		// The 5000 cue lies past the 4500 safeguard.
		page.SetParams(new PassSequencePage.PassSequenceParams {
			mediaAssetName = "shaqiri.mp4", swipeHintBody = "hint", cues = new List<int> { 2000, 5000 }, cueSafeguard = 4500,
			directionSequence = new List<FootballController.BallDirection> { FootballController.BallDirection.BALL_LEFT, FootballController.BallDirection.BALL_CENTER },
			ballType = FootballController.BallType.BALL_SHAQIRI });
		page.Initialise();
		page.Activate();
		Assert.True(RunUntil(() => Calls[Calls.Count - 1].Contains("\"body\":\"hint\"")));
		// Playback stops just after the 2000 cue.
		Assert.InRange(Find<MediaPlayerCtrl>("VideoPlane").GetSeekPosition(), 2000, 2040);
		return page;
	}

	[Fact]
	public void CuesPastTheSafeguardAreSkipped()
	{
		PassSequencePage page = PageAtItsFirstCue();
		bool ended = false;
		page.OnSequenceEndEvent += s => ended = true;
		Host.Swipe(540, 500, 540, 1400);
		Touches();
		Assert.True(RunUntil(() => ended, 15));
		// The 5000 cue is past the safeguard, so no second stop happens and the sequence runs to
		// its end.
		Assert.Single(Calls.FindAll(c => c.Contains("\"body\":\"hint\"")));
	}

	[Fact]
	public void PageLeftDuringThePassStartsAgainOnItsNextActivation()
	{
		PassSequencePage page = PageAtItsFirstCue();
		MediaPlayerCtrl player = Find<MediaPlayerCtrl>("VideoPlane");
		Host.Swipe(540, 500, 540, 1400);
		Touches();
		Assert.True(Find<Animation>("football").IsPlaying("PassL"));
		// The page is left during the pass, and three seconds go by before it is activated again.
		page.Deactivate();
		Run(3);
		page.Activate();
		Assert.True(RunUntil(() => player.IsPlaying));
		Assert.True(RunUntil(() => Calls.FindAll(c => c.Contains("\"body\":\"hint\"")).Count == 2));
		// The page starts over: it plays, stops at the first cue again and shows the hint a second
		// time.
		Assert.InRange(player.GetSeekPosition(), 2000, 2040);
	}

	[Fact]
	public void GalleryFlowMovesOnlyPastItsThresholds()
	{
		KineticFlow flow = null;
		// The arrow buttons are built before the flow, so they already exist when the flow is
		// created.
		Host.Build(() => {
			GameObject arrows = new GameObject("arrows");
			new GameObject("right-arrow").AddComponent<UnityEngine.UI.Button>().transform.SetParent(arrows.transform);
			new GameObject("left-arrow").AddComponent<UnityEngine.UI.Button>().transform.SetParent(arrows.transform);
			flow = new GameObject("Flow").AddComponent<KineticFlow>();
		});
		for (int i = 0; i < 3; i++) {
			GameObject card = new GameObject("card" + i);
			new GameObject("face").AddComponent<Renderer>().transform.SetParent(card.transform);
			flow.Add(card);
		}
		// Init is called after all three cards have been added.
		flow.Init();
		List<string> events = new List<string>();
		flow.OnKineticFlow += (e, i) => events.Add(e + " " + i);
		float w = Screen.width;
		// Swipes are fractions of the screen width. A 40% left swipe moves to card 1. Swipes of
		// 20% and 3% bounce. A 40% right swipe goes back to card 0, and the same swipe again
		// bounces, since card 0 has no previous card.
		foreach (float[] s in new[] { new[] { 0.9f, 0.5f }, new[] { 0.9f, 0.7f }, new[] { 0.5f, 0.47f }, new[] { 0.2f, 0.6f }, new[] { 0.2f, 0.6f } }) {
			Host.Swipe(s[0] * w, 900, s[1] * w, 900);
			Touches();
		}
		Assert.Equal(new[] { "KINETIC_FLOW_NEXT 1", "KINETIC_FLOW_BOUNCE 1", "KINETIC_FLOW_BOUNCE 1", "KINETIC_FLOW_PREVIOUS 0", "KINETIC_FLOW_BOUNCE 0" }, events);
		Assert.Equal(0, flow.GetCurrent());
	}

	[Fact]
	public void SelectionRoutesByTalentId()
	{
		LoadPassScene();
		ScenePassManager manager = Find<ScenePassManager>("SceneManager");
		PassSequencePage solo = Find<PassSequencePage>("PassSequencePageSolo"), shaqiri = Find<PassSequencePage>("PassSequencePageShaqiri");
		// The first argument is passed as null. Id "1" picks the Shaqiri page and "0" the Solo
		// page.
		Call(manager, "handleGalleryItemSelected", null, new PassTalent { id = "1" });
		Assert.Same(shaqiri, Field(manager, "mCurrentPage"));
		Call(manager, "handleGalleryItemSelected", null, new PassTalent { id = "0" });
		Assert.Same(solo, Field(manager, "mCurrentPage"));
		// An unknown id leaves the current page unchanged.
		Call(manager, "handleGalleryItemSelected", null, new PassTalent { id = "7" });
		Assert.Same(solo, Field(manager, "mCurrentPage"));
	}
}
