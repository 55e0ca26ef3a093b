// Stand-in for the Vuforia AR plug-in: no camera or tracker runs. The host sets a target's status,
// presses virtual buttons, reports recognised words and signals video background changes; the
// registered handlers hear them as they would from Vuforia.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
	public interface ITrackableEventHandler
	{
		void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public class TrackableBehaviour : MonoBehaviour
	{
		public enum Status { NOT_FOUND = -1, UNKNOWN = 0, UNDEFINED = 1, DETECTED = 2, TRACKED = 3, EXTENDED_TRACKED = 4 }
		List<ITrackableEventHandler> mHandlers = new List<ITrackableEventHandler>();
		public Status CurrentStatus { get; private set; } = Status.NOT_FOUND;
		public void RegisterTrackableEventHandler(ITrackableEventHandler handler) { if (!mHandlers.Contains(handler)) mHandlers.Add(handler); }
		public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler) { return mHandlers.Remove(handler); }
		/// <summary>Host: the tracker saw the target change to this status.</summary>
		public void SetStatus(Status status)
		{
			Status previous = CurrentStatus;
			CurrentStatus = status;
			foreach (ITrackableEventHandler h in mHandlers.ToArray()) h.OnTrackableStateChanged(previous, status);
		}
	}

	public interface IVirtualButtonEventHandler
	{
		void OnButtonPressed(VirtualButtonAbstractBehaviour vb);
		void OnButtonReleased(VirtualButtonAbstractBehaviour vb);
	}

	public class VirtualButtonAbstractBehaviour : MonoBehaviour
	{
		List<IVirtualButtonEventHandler> mHandlers = new List<IVirtualButtonEventHandler>();
		public string VirtualButtonName { get; set; } = string.Empty;
		public void RegisterEventHandler(IVirtualButtonEventHandler handler) { if (!mHandlers.Contains(handler)) mHandlers.Add(handler); }
		public bool UnregisterEventHandler(IVirtualButtonEventHandler handler) { return mHandlers.Remove(handler); }
		/// <summary>Host: the button was covered and uncovered.</summary>
		public void Press()
		{
			foreach (IVirtualButtonEventHandler h in mHandlers.ToArray()) h.OnButtonPressed(this);
			foreach (IVirtualButtonEventHandler h in mHandlers.ToArray()) h.OnButtonReleased(this);
		}
	}

	public class VirtualButtonBehaviour : VirtualButtonAbstractBehaviour { }

	public class Word
	{
		public string StringValue { get; internal set; }
		public int ID { get; internal set; }
	}

	public class WordResult
	{
		public Word Word { get; internal set; }
	}

	public interface ITextRecoEventHandler
	{
		void OnInitialized();
		void OnWordDetected(WordResult word);
		void OnWordLost(Word word);
	}

	/// <summary>Its tracker starts with the behaviour's Start; handlers get OnInitialized then, or at once when they register later.</summary>
	public class TextRecoBehaviour : MonoBehaviour
	{
		List<ITextRecoEventHandler> mHandlers = new List<ITextRecoEventHandler>();
		bool mInitialized;
		int mNextId = 1;

		void Start()
		{
			mInitialized = true;
			foreach (ITextRecoEventHandler h in mHandlers.ToArray()) h.OnInitialized();
		}

		public void RegisterTextRecoEventHandler(ITextRecoEventHandler handler)
		{
			if (mHandlers.Contains(handler)) return;
			mHandlers.Add(handler);
			if (mInitialized) handler.OnInitialized();
		}
		public bool UnregisterTextRecoEventHandler(ITextRecoEventHandler handler) { return mHandlers.Remove(handler); }

		/// <summary>Host: the tracker recognised a word.</summary>
		public void ReportWord(string text)
		{
			WordResult r = new WordResult { Word = new Word { StringValue = text, ID = mNextId++ } };
			foreach (ITextRecoEventHandler h in mHandlers.ToArray()) h.OnWordDetected(r);
		}
	}

	public class Tracker { }

	public class TextTracker : Tracker
	{
		Rect mDetection, mTracking;
		public bool SetRegionOfInterest(Rect detectionRegion, Rect trackingRegion)
		{
			mDetection = detectionRegion;
			mTracking = trackingRegion;
			Debug.Log("TextTracker region of interest: detection " + detectionRegion + ", tracking " + trackingRegion);
			return true;
		}
		public bool GetRegionOfInterest(out Rect detectionRegion, out Rect trackingRegion)
		{
			detectionRegion = mDetection;
			trackingRegion = mTracking;
			return true;
		}
	}

	public class TrackerManager
	{
		static TrackerManager sInstance = new TrackerManager();
		Dictionary<System.Type, Tracker> mTrackers = new Dictionary<System.Type, Tracker>();
		public static TrackerManager Instance { get { return sInstance; } }
		public T GetTracker<T>() where T : Tracker, new()
		{
			Tracker t;
			// This stub creates the tracker on first request and always returns one, while
			// Vuforia's GetTracker gives null for a tracker that has not been initialized.
			if (!mTrackers.TryGetValue(typeof(T), out t)) mTrackers[typeof(T)] = t = new T();
			return (T)t;
		}
	}

	public interface IVideoBackgroundEventHandler
	{
		void OnVideoBackgroundConfigChanged();
	}

	public class VuforiaBehaviour : MonoBehaviour
	{
		List<IVideoBackgroundEventHandler> mHandlers = new List<IVideoBackgroundEventHandler>();
		public void RegisterVideoBgEventHandler(IVideoBackgroundEventHandler handler) { if (!mHandlers.Contains(handler)) mHandlers.Add(handler); }
		public bool UnregisterVideoBgEventHandler(IVideoBackgroundEventHandler handler) { return mHandlers.Remove(handler); }
		/// <summary>Host: the video background (viewport size or orientation) changed.</summary>
		public void SignalBackgroundChanged()
		{
			foreach (IVideoBackgroundEventHandler h in mHandlers.ToArray()) h.OnVideoBackgroundConfigChanged();
		}
	}

	public static class VuforiaRuntimeUtilities
	{
		/// <summary>
		/// This stub always returns false, while Vuforia's returns true when the app runs in play
		/// mode inside the Unity editor.
		/// </summary>
		public static bool IsPlayMode() { return false; }
	}
}
