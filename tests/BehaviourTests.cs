// Subtitles, HSL colours, the internet check and the behaviours placed on scene objects.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class BehaviourTests : HostTest
{
	/// <summary>
	/// Creates a GameObject with the given name inside Host.Build, adds one component of type T,
	/// and hands that component out through the captured variable.
	/// </summary>
	static T Make<T>(string name = "go") where T : Component { T c = null; Host.Build(() => c = new GameObject(name).AddComponent<T>()); return c; }

	[Fact]
	public void SubtitlesParseSkipMalformedBlocksAndPlayInOrder()
	{
		// Written with Windows line endings, as subtitle files usually are.
		string n = Environment.NewLine, r = "\r\n", path = Path.Combine(DataDir, "clip.srt");
		// Blocks are written out of order. Three are broken: one has a non-numeric index, one uses
		// "->" as its arrow and one has "aa" in a time. Block 5 has a time line but no text.
		File.WriteAllText(path, string.Join(r + r, new[] {
			"2" + r + "00:00:03,000 --> 00:00:04,500" + r + "Second",
			"x" + r + "00:00:05,000 --> 00:00:06,000" + r + "bad index",
			"3" + r + "00:00:07,000 -> 00:00:08,000" + r + "bad arrow",
			"4" + r + "aa:00:09,000 --> 00:00:10,000" + r + "bad time",
			"5" + r + "00:00:11,000 --> 00:00:12,000",
			"7" + r + "00:00:14,000 --> 00:00:15,000" + r + "Third",
			"1" + r + "00:00:01,000 --> 00:00:02,000" + r + "First" + r + "line two" }));
		SubtitleTrack track = SubtitleTrack.ParseSubtitleFile("file://" + path, SystemLanguage.English);
		// Only cues 1, 2 and 7 survive the parse. Cue 1 is written last in the file, yet it comes
		// back first, so the lines end up ordered by number.
		Assert.Equal(new[] { 1, 2, 7 }, track.Lines.ConvertAll(l => l.LineNumber));
		// The end time 00:00:04,500 of cue 2 converts to 4500 milliseconds.
		Assert.Equal(4500, track.Lines[1].EndMillisec);
		SubtitlePlayer player = new SubtitlePlayer(track);
		List<string> shown = new List<string>();
		foreach (long ms in new long[] { 1000, 1500, 2500, 3500, 4500, 5000 }) shown.Add(player.GetCurrentText(ms));
		// The expected list puts a cue's start outside its window and its end inside. So 1000, the
		// start of cue 1, gives null, while 4500, the end of cue 2, still shows Second. Every text
		// line of a cue ends with Environment.NewLine, including the last.
		Assert.Equal(new[] { null, "First" + n + "line two" + n, null, "Second" + n, "Second" + n, null }, shown);
		// A jump past a whole cue's window does not hold back the cues after it.
		player.Reset();
		shown.Clear();
		foreach (long ms in new long[] { 1500, 5000, 14500, 16000, 17000 }) shown.Add(player.GetCurrentText(ms));
		// The 5000 sample jumps past the whole 3000–4500 window of Second, yet 14500 still finds
		// Third. After the last cue ends, every later call gives null.
		Assert.Equal(new[] { "First" + n + "line two" + n, null, "Third" + n, null, null }, shown);
	}

	[Fact]
	public void HslConvertsBothWays()
	{
		// Converts through the implicit Color-to-HSLColor conversion and prints the hue with no
		// decimals and the other parts with two.
		Func<Color, string> hsl = c => { HSLColor h = c; return string.Format("{0:F0} {1:F2} {2:F2} {3:F2}", h.h, h.s, h.l, h.a); };
		// A grey has no saturation, so hue and saturation are both 0 and lightness is the shared
		// channel value.
		Assert.Equal("0 0.00 0.50 1.00", hsl(new Color(0.5f, 0.5f, 0.5f)));
		// For (1, 0, 0.5) red is the maximum. (g - b) / (max - min) = -0.5, times 60 gives -30,
		// which wraps to 330. Lightness is (1 + 0) / 2 = 0.5, and alpha 0.25 passes through
		// unchanged.
		Assert.Equal("330 1.00 0.50 0.25", hsl(new Color(1, 0, 0.5f, 0.25f)));
		// For (1, 0.5, 0) red is again the maximum: (0.5 - 0) / 1 * 60 = 30.
		Assert.Equal("30 1.00 0.50 1.00", hsl(new Color(1, 0.5f, 0)));
		// These six pure hues sit at 0, 60, 120, 180, 240 and 300 degrees in this order.
		Color[] sextants = { new Color(1, 0, 0), new Color(1, 1, 0), new Color(0, 1, 0), new Color(0, 1, 1), new Color(0, 0, 1), new Color(1, 0, 1) };
		for (int i = 0; i < 6; i++) {
			HSLColor h = new HSLColor(sextants[i]);
			Assert.Equal(60f * i, h.h, 3);
			// Hue i*60+30 lies midway between two pure hues, so the round trip through Color is
			// checked once in each sextant of the colour wheel.
			Color back = new HSLColor(h.h + 30, 0.5f, 0.25f, 0.5f);
			Assert.Equal(hsl(back), string.Format("{0:F0} 0.50 0.25 0.50", h.h + 30));
		}
		// With zero saturation every channel equals the lightness, whatever the hue.
		Color grey = new HSLColor(200, 0, 0.3f);
		Assert.Equal(new[] { 0.3f, 0.3f, 0.3f }, new[] { grey.r, grey.g, grey.b });
	}

	[Fact]
	public void InternetCheckTellsTheNativeSideOnceWhenTheServerFails()
	{
		Boot();
		InternetChecker ok = Make<InternetChecker>();
		// Boot has already rewritten baseAssetBundleUrl to the shared test server, so its port
		// reaches a server that answers the passbundle path.
		ok.pingUrl = "http://127.0.0.1:" + new Uri(uninterop.UnityNativeInterop.baseAssetBundleUrl).Port + "/bundles/passbundle";
		int served = Server.Requests.Count;
		Host.Run(2.5f, true);
		// At least two requests in 2.5 seconds shows that the check repeats rather than running
		// once.
		Assert.True(Server.Requests.Count - served >= 2);
		Assert.DoesNotContain(Calls, c => c.Contains("nointernet"));
		// A port from FreePort has no listener, so every ping from here on fails.
		ok.pingUrl = "http://127.0.0.1:" + FreePort() + "/";
		Host.Run(4.5f, true);
		// Over 4.5 seconds of failed pings, the nointernet view is shown exactly once.
		Assert.Single(Calls.FindAll(c => c == "onUnityShowNativeView {\"id\":\"nointernet\",\"content\":{}}"));
	}

	[Fact]
	public void GyroFollowsTheDeviceThroughItsCalibration()
	{
		Quaternion first = Quaternion.Euler(60, 0, 20);
		Input.gyro.attitude = first;
		SimpleGyroController gyro = Make<SimpleGyroController>();
		// The first seconds calibrate against the starting attitude, and the resulting rotation
		// becomes the reference.
		Host.Run(4);
		Quaternion calibrated = gyro.transform.rotation;
		Input.gyro.attitude = Quaternion.AngleAxis(40, Vector3.forward) * first;
		Host.Frame();
		// One frame after a 40 degree turn the object has started moving but has not yet arrived,
		// so it follows the turn over time rather than jumping to it.
		Assert.True(Quaternion.Angle(calibrated, gyro.transform.rotation) > 1f);
		Host.Run(4);
		Assert.InRange(Quaternion.Angle(calibrated, gyro.transform.rotation), 39f, 41f);
		// Reset takes the current attitude as the new reference, so the object settles back near
		// the calibrated rotation.
		gyro.Reset();
		Host.Run(4);
		Assert.InRange(Quaternion.Angle(calibrated, gyro.transform.rotation), 0f, 0.5f);

		// Without a gyroscope, a newly made controller drives its rotation to identity, overriding
		// the rotation set below.
		SystemInfo.supportsGyroscope = false;
		SimpleGyroController still = Make<SimpleGyroController>();
		still.transform.rotation = Quaternion.Euler(0, 90, 0);
		Host.Run(1);
		Assert.Equal(Quaternion.identity, still.transform.rotation);
	}

	[Fact]
	public void BillboardFacesTheCameraAndAlignSitsAtItsViewportPoint()
	{
		Camera cam = Make<Camera>("cam");
		// The tag makes this camera the main camera that the billboard turns towards.
		cam.tag = "MainCamera";
		cam.transform.rotation = Quaternion.Euler(10, 30, 0);
		BillboardBehavior board = Make<BillboardBehavior>();
		Host.Frame();
		// After one frame the board's rotation matches the camera's to within 0.1 degree.
		Assert.True(Quaternion.Angle(cam.transform.rotation, board.transform.rotation) < 0.1f);

		cam.transform.rotation = Quaternion.identity;
		CamSpaceAlign align = null;
		// The camera and margin are set inside the same build callback that adds the component, so
		// they are already in place when the component is built.
		Host.Build(() => { align = new GameObject("align").AddComponent<CamSpaceAlign>(); align.cam = cam; align.marginBottomPercentage = 0.1f; });
		Vector3 p = align.transform.position;
		Assert.Equal(0f, p.x, 3);
		Assert.Equal(200f, p.z, 3);
		// With the camera unrotated, the object lands on the camera's centre line in x at depth
		// 200, and below that line because of the bottom margin.
		Assert.True(p.y < 0);
	}

	[Fact]
	public void BallGrowsWithDistanceUpToItsLimit()
	{
		BallScale ball = Make<BallScale>();
		List<float> scales = new List<float>();
		foreach (float z in new[] { 3f, 10f, -1f }) {
			ball.transform.position = new Vector3(0, 0, z);
			Host.Frame();
			scales.Add(ball.transform.localScale.x);
		}
		// The expected scales fit half the distance held between 1 and 2: z 3 gives 1.5, z 10 is
		// capped at 2, and z -1 rises to 1.
		Assert.Equal(new[] { 1.5f, 2f, 1f }, scales);
	}

	[Fact]
	public void BallConfigurationPicksEachTypesLook()
	{
		BallConfiguration config = null;
		// The Renderer and Rigidbody are added before BallConfiguration, so both are already on
		// the object when it is built.
		Host.Build(() => { GameObject b = new GameObject("ball"); b.AddComponent<Renderer>(); b.AddComponent<Rigidbody>(); config = b.AddComponent<BallConfiguration>(); });
		Host.Frame();
		// The material and the body are fetched only once. The colours then differ from look to
		// look, so SetBall must change this same shared material rather than assign a new one.
		Material mat = config.GetComponent<Renderer>().sharedMaterial;
		Rigidbody body = config.GetComponent<Rigidbody>();
		List<string> looks = new List<string>();
		foreach (GameController.BallType t in new[] { GameController.BallType.Serbia, GameController.BallType.Philippines, GameController.BallType.Spain, GameController.BallType.Malawi, GameController.BallType.Brazil }) {
			config.SetBall(t);
			looks.Add(mat.GetColor("_Color") + " " + body.mass + " " + body.drag + " " + body.angularDrag);
		}
		// Each entry reads: colour, mass, drag, angular drag.
		Assert.Equal(new[] {
			Color.green + " 0.5 0.1 0", Color.yellow + " 0.5 0.1 0.25", Color.red + " 0.8 0.1 0.1",
			Color.magenta + " 0.8 0 0", Color.white + " 1 0 0" }, looks);
	}

	[Fact]
	public void PressRaisesDownAndUpWithItsObject()
	{
		DetectPress press = Make<DetectPress>("handle");
		List<string> got = new List<string>();
		press.OnUIElementDown += go => got.Add("down " + go.name);
		press.OnUIElementUp += go => got.Add("up " + go.name);
		// The handlers are called directly and report the component's own GameObject, named
		// "handle" here.
		press.OnPointerDown(new PointerEventData(null));
		press.OnPointerUp(new PointerEventData(null));
		Assert.Equal(new[] { "down handle", "up handle" }, got);
	}
}
