// Replacement for the FingerGestures swipe recogniser: while enabled it reads the touches and,
// when a finger lifts after moving at least MinDistance pixels, raises OnGesture with State Ended.
using UnityEngine;

public enum GestureRecognitionState { Ready, Started, InProgress, Failed, Ended }

public class SwipeGesture
{
	public GestureRecognitionState State { get; internal set; }
	public Vector2 StartPosition { get; internal set; }
	public Vector2 Position { get; internal set; }
	public Vector2 Move { get { return Position - StartPosition; } }
}

public class SwipeRecognizer : MonoBehaviour
{
	public delegate void GestureEventHandler(SwipeGesture gesture);
	public event GestureEventHandler OnGesture;
	public float MinDistance = 50f;

	bool mTracking;
	Vector2 mStart;

	void Update()
	{
		if (Input.touchCount != 1) { mTracking = false; return; }
		Touch t = Input.GetTouch(0);
		if (t.phase == TouchPhase.Began) {
			mTracking = true;
			mStart = t.position;
		}
		else if (mTracking && (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)) {
			mTracking = false;
			if (t.phase == TouchPhase.Ended && (t.position - mStart).magnitude >= MinDistance && OnGesture != null)
				OnGesture(new SwipeGesture { State = GestureRecognitionState.Ended, StartPosition = mStart, Position = t.position });
		}
	}
}
