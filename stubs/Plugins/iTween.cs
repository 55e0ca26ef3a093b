// Replacement for the iTween plug-in: MoveTo and RotateBy with the hashtable keys x/y/z, time,
// delay, easetype, islocal, oncomplete and oncompletetarget, animated frame by frame by a
// component on the target, which then sends oncomplete to its target object.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad }

	bool mRotate;
	Hashtable mArgs;
	float mDelay, mTime = 1f, mElapsed;
	bool mLocal, mStarted;
	Vector3 mFrom, mTo;

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, false); }
	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, true); }

	static void Launch(GameObject target, Hashtable args, bool rotate)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.mRotate = rotate;
		tween.mArgs = args;
		tween.mDelay = Get(args, "delay", 0f);
		tween.mTime = Get(args, "time", 1f);
		tween.mLocal = rotate || (args.ContainsKey("islocal") && (bool)args["islocal"]);
	}

	static float Get(Hashtable args, string key, float fallback) { return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback; }

	Vector3 Current
	{
		get { return mRotate ? transform.localEulerAngles : (mLocal ? transform.localPosition : transform.position); }
		set { if (mRotate) transform.localEulerAngles = value; else if (mLocal) transform.localPosition = value; else transform.position = value; }
	}

	void Update()
	{
		if (mDelay > 0) { mDelay -= Time.deltaTime; return; }
		if (!mStarted) {
			mStarted = true;
			mFrom = Current;
			float k = mRotate ? 360f : 1f;
			Vector3 baseline = mRotate ? mFrom : Vector3.zero;
			mTo = new Vector3(
				mArgs.ContainsKey("x") ? baseline.x + Get(mArgs, "x", 0) * k : mFrom.x,
				mArgs.ContainsKey("y") ? baseline.y + Get(mArgs, "y", 0) * k : mFrom.y,
				mArgs.ContainsKey("z") ? baseline.z + Get(mArgs, "z", 0) * k : mFrom.z);
		}
		mElapsed += Time.deltaTime;
		float t = mTime <= 0 ? 1f : Mathf.Clamp01(mElapsed / mTime);
		float e = t;
		// Without an easetype this stub eases with easeOutQuad, while iTween defaults to
		// easeOutExpo; iTween also accepts the ease as a string, which this cast rejects with an
		// InvalidCastException.
		EaseType ease = mArgs.ContainsKey("easetype") ? (EaseType)mArgs["easetype"] : EaseType.easeOutQuad;
		if (ease == EaseType.easeInQuad) e = t * t;
		else if (ease == EaseType.easeOutQuad) e = -t * (t - 2);
		else if (ease == EaseType.easeInOutQuad) e = t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
		Current = mFrom + (mTo - mFrom) * e;
		if (t < 1f) return;
		Destroy(this);
		if (mArgs.ContainsKey("oncomplete")) {
			GameObject target = mArgs.ContainsKey("oncompletetarget") ? (GameObject)mArgs["oncompletetarget"] : gameObject;
			target.SendMessage((string)mArgs["oncomplete"]);
		}
	}
}
