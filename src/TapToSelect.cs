/*
 * Reports a tap on a registered collider's object through OnTap; the object must be hit by a
 * raycast both where the finger went down and at its last tracked position when it lifts. A down
 * on a registered object consumes that gesture's down, move and up events, so listeners registered
 * after this one do not react to it.
 */
using UnityEngine;
using System.Collections.Generic;
public class TapToSelect : IInputClient {
	public delegate void OnTapEvent(GameObject go);

	

	public Camera raycastCam;

	List<GameObject> mTappables = new List<GameObject> ();

	private Vector2 mTrackedPos;

	private GameObject mDownHit;
	private Ray mRay;
	private RaycastHit mHit;

	public event OnTapEvent OnTap;

	public void AddTappable(Collider c)
	{
		if (c != null && !mTappables.Contains(c.gameObject) ) {
			mTappables.Add (c.gameObject);
		}
	}

	public void RemoveTappable(Collider c)
	{
		if (c != null && mTappables.Contains(c.gameObject) ) {
			mTappables.Remove (c.gameObject);
		}
	}

	protected override void doAwake()
	{
		if (raycastCam == null) {
			raycastCam = Camera.main;
		}
	}

	protected override bool onDown(Vector2 pos) {
		mDownHit = null;
		mTrackedPos = pos;
		mRay = raycastCam.ScreenPointToRay (pos);
		if (Physics.Raycast (mRay, out mHit)) {
			
			// Only the nearest hit is compared, so a registered object behind any other collider
			// cannot be tapped.
			foreach (GameObject go in mTappables) {
				//test if its inder the down position
				if (go == mHit.collider.gameObject) {
					mDownHit = go;
					//consume if e got a hit
					return true;
				}
			}
		
		}

		return false;
	}

	protected override bool onMove(Vector2 pos) {
		if (mDownHit != null) {
			mTrackedPos = pos;
			return true;
		}

		return false;
	}

	protected override bool onUp() {
		if (mDownHit == null)
			return false;
		
		mRay = raycastCam.ScreenPointToRay (mTrackedPos);
		if (Physics.Raycast (mRay, out mHit)) {

			//test if the object (which we already now is touchable)
			if (mDownHit == mHit.collider.gameObject) {
						if (OnTap != null) {
							OnTap (mDownHit);
						}

						mDownHit = null;
						return true;
					}

		}

		// Lifted elsewhere: no tap, but the gesture that began on a registered object ends here.
		mDownHit = null;
		return true;

	}
}
