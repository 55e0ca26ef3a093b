// The shoot job and the rules it rests on.
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Vuforia;
using Xunit;

public class ShootTests : HostTest
{
	/// <summary>
	/// Boots, loads the shoot scene, waits for the help hint and lets half a second pass before
	/// returning the controller; three tests share it.
	/// </summary>
	GameController LoadShootScene()
	{
		Boot();
		Load("sceneShoot");
		Assert.True(RunUntil(() => Calls.Contains("onUnityShowNativeView {\"id\":\"help\",\"content\":{\"body\":\"arHintBody\"}}")));
		Run(0.5f);
		return Find<GameController>("GameController");
	}

	[Fact]
	public void SwipeUpShootsTheBallAndTheNextComes()
	{
		GameController game = LoadShootScene();
		List<string> device = new List<string>();
		Host.OnDevice = d => device.Add(d);
		// GameObject.Find returns null for an inactive or absent object, so the environment must
		// not show before the target is tracked.
		Assert.False(GameObject.Find("ShootEnvironment"));
		Find<TrackableBehaviour>("ARTargetRoot").SetStatus(TrackableBehaviour.Status.TRACKED);
		// After tracking starts, the swipe hint is expected one call before the latest.
		Assert.Equal("onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"swipeHintHeader\",\"body\":\"kickHintShootBody\"}}", Calls[Calls.Count - 2]);
		// Extended tracking keeps the game running, and the Philippines ball is current.
		Find<TrackableBehaviour>("ARTargetRoot").SetStatus(TrackableBehaviour.Status.EXTENDED_TRACKED);
		GameObject ball = GameObject.Find("BallPhilippines");
		Assert.Same(ball, game.currentBall);
		float z = ball.transform.position.z;

		// This swipe from y 1300 to 1800, followed by the virtual button press, is expected to
		// leave the ball in place and the state Idle.
		Host.Swipe(540, 1300, 560, 1800);
		Touches();
		Assert.Same(ball, game.currentBall);
		Find<VirtualButtonBehaviour>("KickVirtualButton").Press();
		Assert.Equal(GameController.State.Idle, game.CurrentState);

		Host.Swipe(540, 300, 560, 1100);
		Touches();
		Assert.Equal(GameController.State.Moving, game.CurrentState);
		Assert.True(ball.transform.position.z > z);
		// The first device call must be the current ball's sound.
		Assert.Equal("audio sound_philippines", device[0]);
		Assert.Equal("onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"shootBallHeaderPhilippines\",\"body\":\"shootBallBodyPhilippines\"}}", Calls[Calls.Count - 1]);
		// The ball's header must have been shown exactly once so far.
		Assert.Single(Calls.FindAll(c => c.Contains("shootBallHeaderPhilippines")));
		// One vibration must come within 2 seconds, and no second one in the half second after it.
		Assert.True(RunUntil(() => device.Contains("vibrate"), 2));
		Run(0.5f);
		Assert.Single(device.FindAll(d => d == "vibrate"));
		// Within 6 seconds a new ball replaces the shot one; after Philippines comes Spain, and
		// the swipe hint is shown again.
		Assert.True(RunUntil(() => game.currentBall != ball, 6));
		Assert.Equal(GameController.BallType.Spain, game.CurrentBallType);
		Assert.Equal("onUnityShowNativeView {\"id\":\"float\",\"content\":{\"header\":\"swipeHintHeader\",\"body\":\"kickHintShootBody\"}}", Calls[Calls.Count - 2]);

		Find<TrackableBehaviour>("ARTargetRoot").SetStatus(TrackableBehaviour.Status.NOT_FOUND);
		Assert.Equal("onUnityShowNativeView {\"id\":\"help\",\"content\":{\"body\":\"arHintBody\"}}", Calls[Calls.Count - 1]);
		Assert.False(GameObject.Find("ShootEnvironment"));
		// No shot while the game is off; finding the target again turns the swipe back on.
		game.SwipeShoot(0, 500, 8);
		Assert.NotEqual(GameController.State.Moving, game.CurrentState);
		Find<TrackableBehaviour>("ARTargetRoot").SetStatus(TrackableBehaviour.Status.TRACKED);
		Host.Swipe(540, 300, 560, 1100);
		Touches();
		Assert.Equal(GameController.State.Moving, game.CurrentState);
		Assert.Equal(0, Host.ErrorCount);
	}

	[Fact]
	public void BallDataNeedsItsStringsAndMayCarryPower()
	{
		BallData bd;
		// The seven keys every ball needs. Without "power" the value is 8, "9.5" parses to 9.5, a
		// non-numeric "strong" falls back to 8, and renaming "soundname" makes the parse fail.
		string fields = "\"id\":\"1\",\"assetbundle\":\"b\",\"thumb\":\"t\",\"header\":\"h\",\"body\":\"x\",\"unityname\":\"u\",\"soundname\":\"s\"";
		Assert.True(BallData.FromJSON(JSONNode.Parse("{" + fields + "}"), out bd));
		Assert.Equal(8f, bd.Power);
		Assert.True(BallData.FromJSON(JSONNode.Parse("{" + fields + ",\"power\":\"9.5\"}"), out bd));
		Assert.Equal(9.5f, bd.Power);
		Assert.True(BallData.FromJSON(JSONNode.Parse("{" + fields + ",\"power\":\"strong\"}"), out bd));
		Assert.Equal(8f, bd.Power);
		Assert.False(BallData.FromJSON(JSONNode.Parse("{" + fields.Replace("\"soundname\"", "\"sound\"") + "}"), out bd));
	}

	[Fact]
	public void ShotsNeedTimeAndDistanceAndBallsWrap()
	{
		GameController game = LoadShootScene();
		Find<TrackableBehaviour>("ARTargetRoot").SetStatus(TrackableBehaviour.Status.TRACKED);
		// Neither this swipe, on the same path as a shooting one but with last argument 1, nor the
		// short 40 by 40 swipe after it may leave Idle; the swipe that moves 340 px left and 60 px
		// down does.
		Host.Swipe(540, 300, 560, 1100, 1);
		Touches();
		Host.Swipe(540, 300, 580, 340);
		Touches();
		Assert.Equal(GameController.State.Idle, game.CurrentState);
		Host.Swipe(540, 300, 200, 360);
		Touches();
		Assert.Equal(GameController.State.Moving, game.CurrentState);

		game.SetBall(GameController.BallType.Brazil);
		// Brazil is the last ball type, so the next one wraps round to Serbia, the first.
		Assert.Equal(GameController.BallType.Serbia, game.GetNextBall());
		AssertIdMapping(Find<SceneShootManager>("SceneManager"));
	}

	/// <summary>
	/// Calls the manager's mapping methods by name. Ids 1 to 5 must map to the five ball types and
	/// back, and an unknown id such as "x" is expected to give Brazil.
	/// </summary>
	static void AssertIdMapping(SceneShootManager manager)
	{
		string[] ids = { "1", "2", "3", "4", "5" };
		GameController.BallType[] types = { GameController.BallType.Serbia, GameController.BallType.Philippines, GameController.BallType.Spain, GameController.BallType.Malawi, GameController.BallType.Brazil };
		for (int i = 0; i < ids.Length; i++) {
			Assert.Equal(types[i], Call(manager, "IDToBallType", ids[i]));
			Assert.Equal(ids[i], Call(manager, "BallTypeToID", types[i]));
		}
		Assert.Equal(GameController.BallType.Brazil, Call(manager, "IDToBallType", "x"));
	}

	[Fact]
	public void SoundsMatchBallsByName()
	{
		LoadShootScene();
		List<string> device = new List<string>();
		Host.OnDevice = d => device.Add(d);
		foreach (GameController.BallType type in new[] { GameController.BallType.Spain, GameController.BallType.Serbia, GameController.BallType.Brazil })
			ShootAudioManager.Instance.PlayAudio(type);
		// Each sound name is "sound_" followed by the ball type in lower case.
		Assert.Equal(new[] { "audio sound_spain", "audio sound_serbia", "audio sound_brazil" }, device);
	}
}
