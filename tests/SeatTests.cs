// The seat-reading job and its loupe region.
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

public class SeatTests : HostTest
{
	/// <summary>
	/// Returns only the detection rectangle of the text tracker's region of interest and drops the
	/// tracking rectangle; the tests below check just the detection area.
	/// </summary>
	static Rect Detection()
	{
		Rect detection, tracking;
		TrackerManager.Instance.GetTracker<TextTracker>().GetRegionOfInterest(out detection, out tracking);
		return detection;
	}

	[Fact]
	public void WordsReachTheResultTextAndTheRegionFollowsTheBackground()
	{
		Boot();
		Load("sceneSeat");
		Host.Frame();
		Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
		Rect detection, tracking;
		TrackerManager.Instance.GetTracker<TextTracker>().GetRegionOfInterest(out detection, out tracking);
		// On the default 1920x1080 landscape screen the detection region is expected to cover the
		// whole frame, and the tracking region must equal it.
		Assert.Equal(new Rect(0, 0, 1920, 1080), detection);
		Assert.Equal(detection, tracking);
		TextRecoBehaviour reco = Find<TextRecoBehaviour>("TextRecognition");
		reco.ReportWord("GATE12");
		Assert.Equal("GATE12", Find<Text>("RecoResult").text);
		// The log line is expected to carry the word followed by a number in brackets, checked
		// here for the first word only.
		Assert.Contains("[log] Text: New word: GATE12(1)", Lines);
		reco.ReportWord("ROW7");
		Assert.Equal("ROW7", Find<Text>("RecoResult").text);

		// Both regions are set to empty rectangles first, so the full-frame result after the
		// background change and the next frame must come from a fresh computation, not from the
		// earlier value.
		TrackerManager.Instance.GetTracker<TextTracker>().SetRegionOfInterest(new Rect(), new Rect());
		Find<VuforiaBehaviour>("ARCamera").SignalBackgroundChanged();
		Host.Frame();
		Assert.Equal(new Rect(0, 0, 1920, 1080), Detection());
	}

	[Fact]
	public void LoupeIsTheMiddleHalfOnATablet()
	{
		Screen.width = 1536;
		Screen.height = 2048;
		Screen.dpi = 264;
		Boot();
		Load("sceneSeat");
		Host.Frame();
		// The expected numbers fit a 2048 by 1536 landscape frame: a quarter in from each side
		// (2048/4 = 512, 1536/4 = 384) and half of each side long (1024 by 768).
		Assert.Equal(new Rect(512, 384, 1024, 768), Detection());
	}
}
