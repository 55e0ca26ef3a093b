/*
 * Reads single-finger touches each frame and passes down, move and up events, along with the
 * gesture's positions, to listeners in the order they registered. Removals are queued and applied
 * at the next Update or Add/Remove call, and each dispatch walks a copy of its list, so a listener
 * can subscribe or unsubscribe from inside a callback without altering a list being iterated.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class InputProvider : MonoBehaviour {
	#region variables

	/// <summary>
	/// True between a delivered down and its up, so move and up events never reach listeners
	/// without a matching down.
	/// </summary>
	private bool mPressed = false;

	[HideInInspector]
	public Vector2 onDownPosition;
	[HideInInspector]
	public Vector2 onMoveCurrentPosition;
	[HideInInspector]
	public Vector2 onMovePreviousPosition;


	//this is a bad hack.
	//problem is that when objects unsubscribe during an invokation from the list, an exception is thrown
	//but sometimes its necessary to be unsubscribed immediatly before we can empty lists.
	//removing a listener sets this flag, which in turn empties the list at the next update-cycle
	//yes this is sucky.
	//
	//the reason is becauset we can't immediatly modify the list, we postpone it
	//the reason for that is that acutally modifying the list is blockes with a try->lock
	// while this try->lock cathces the exception for us, we need to completely abort execution
	//and we have to empty the list again anyway. so this is the easiest way to achieve this.

	//perhaps there's an easier way to do it, but honestly, i havn't found it yet.
	private bool mListsDirty = false;

	private List<Func<Vector2, bool>> mDownEventListeners = new List<Func<Vector2, bool>> ();
	private List<Func<Vector2, bool>> mMoveEventListeners = new List<Func<Vector2, bool>> ();
	private List<Func<bool>> mUpEventListeners = new List<Func<bool>> ();

	/// <summary>
	/// Listeners waiting for cleanList to take them out of the live lists.
	/// </summary>
	private List<Func<Vector2 , bool>> mDownRemoveList = new List<Func<Vector2, bool>> ();
	private List<Func<Vector2 , bool>> mMoveRemoveList = new List<Func<Vector2, bool>> ();
	private List<Func<bool>> mUpRemoveList = new List<Func<bool>> ();
	#endregion


	#region event registering


	public void AddDownListener(Func<Vector2,bool> listener)	{
		// Queued removals are applied first, so a listener that is removed and then re-added
		// before the next Update stays registered.
		if (mListsDirty) {
			cleanList ();
		}
		// Each delegate is held at most once, so registering again from a repeated OnEnable adds
		// nothing.
		if (!mDownEventListeners.Contains (listener)) {
			mDownEventListeners.Add (listener);
		}
	}

	public void AddMoveListener(Func<Vector2,bool> listener)	{
		if (mListsDirty) {
			cleanList ();
		}
		if (!mMoveEventListeners.Contains (listener)) {
			mMoveEventListeners.Add (listener);
		}
	}

	public void AddUpListener(Func<bool> listener)	{
		if (mListsDirty) {
			cleanList ();
		}
		if (!mUpEventListeners.Contains (listener)) {
			mUpEventListeners.Add (listener);
		}
	}


	public void RemoveDownListener(Func<Vector2,bool> listener)	{
		if (mListsDirty) {
			cleanList ();
		}
		// Only registered listeners are queued, and the live list is not touched here, so a loop
		// over it in onDown, onDrag or onUp is not disturbed.
		if (mDownEventListeners.Contains (listener)) {
			mDownRemoveList.Add (listener);
			mListsDirty = true;
		}
	}

	public void RemoveMoveListener(Func<Vector2,bool> listener)	{
		if (mListsDirty) {
			cleanList ();
		}
		if (mMoveEventListeners.Contains (listener)) {
			mMoveRemoveList.Add (listener);
			mListsDirty = true;
		}
	}

	public void RemoveUpListener(Func<bool> listener)	{
		if (mListsDirty) {
			cleanList ();
		}
		if (mUpEventListeners.Contains (listener)) {
			mUpRemoveList.Add (listener);
			mListsDirty = true;
		}
	}


	#endregion

	// Use this for initialization
	void Start () {
		onDownPosition = Vector2.zero;
		onMoveCurrentPosition = Vector2.zero;
		onMovePreviousPosition = Vector2.zero;
	}

	//this is the ebst function ever - sarcasm, but oh well.
	private void cleanList() {

		foreach (Func<Vector2 , bool> l in mDownRemoveList) {
			mDownEventListeners.Remove (l);
		}
		foreach (Func<Vector2 , bool> l in mMoveRemoveList) {
			mMoveEventListeners.Remove (l);
		}
		foreach (Func<bool> l in mUpRemoveList) {
			mUpEventListeners.Remove (l);
		}

		mDownRemoveList.Clear ();
		mMoveRemoveList.Clear ();
		mUpRemoveList.Clear ();
	}

	// Update is called once per frame
	void Update () {

		if (mListsDirty) {
			cleanList ();
		}

		// Only one-finger gestures are tracked; when a second finger arrives or no finger remains,
		// the else branch ends any gesture in progress.
		if (Input.touchCount == 1) {
			Touch t = Input.touches [0];

			// A Began touch while already pressed is ignored, and Stationary touches send nothing.
			if (t.phase == TouchPhase.Began && !mPressed) {

				onDown (t.position);
			} else if (t.phase == TouchPhase.Moved && mPressed ) {
				onDrag (t.position);
			} else if(mPressed){
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled ) {	 
					onUp ();
				}
			}
		} else {
			if (mPressed)
				onUp ();
		}
	}


	private void onDown(Vector2 pos)
	{
		mPressed = true;
		onDownPosition = pos;
		onMoveCurrentPosition = pos;
		onMovePreviousPosition = pos;

		// The first listener that returns true consumes the event, and later ones never see it.
		foreach (Func<Vector2 , bool> l in mDownEventListeners.ToArray()) {
			if (l.Invoke (pos)) {
				break;
			}
		}
	}

	private void onDrag(Vector2 pos)
	{
		onMovePreviousPosition = onMoveCurrentPosition;
		onMoveCurrentPosition = pos;

		foreach (Func<Vector2 , bool> l in mMoveEventListeners.ToArray()) {
			if (l.Invoke (pos)) {
				break;
			}
		}
	}

	private void onUp()
	{
		mPressed = false;

		foreach (Func<bool> l in mUpEventListeners.ToArray()) {
			if (l.Invoke ()) {
				break;
			}
		}

	}
}
