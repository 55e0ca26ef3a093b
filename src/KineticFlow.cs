/*
 * Pages horizontally through added GameObjects, keeping only the previous, current and next ones
 * active, half a unit apart on local x. A single-finger drag moves those three by a fraction of
 * the screen width and cross-fades them through the material float _AlphaOverride. On release, a
 * drag beyond 30% of the width moves one page and a shorter one snaps back; the arrow buttons
 * trigger the same moves with a preset distance. Each move or snap-back raises OnKineticFlow with
 * the current index. Init must run after the Add calls to lay out the first page.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class KineticFlow : MonoBehaviour {
	public enum KineticFlowEvent { KINETIC_FLOW_NEXT, KINETIC_FLOW_PREVIOUS, KINETIC_FLOW_BOUNCE }
	public delegate void OnKineticFlowEvent(KineticFlowEvent evt, int current);
	public event OnKineticFlowEvent OnKineticFlow;

	public Button leftArrow;
	public Button rightArrow;
	public GameObject arrowsRoot;

	public bool useButtonArrows = false;

	List<GameObject> mElements;
	int mCurrent;
	int mPrevious;
	int mNext;
	/// <summary>
	/// Local x per page: apply(-1) puts an element at +0.5, the next slot, and apply(1) puts it at
	/// -0.5, the previous slot.
	/// </summary>
	float mSpanX = -0.5f;

	bool mHasNext;
	bool mHasPrevious;

	bool pressed;

	float refX;
	float previousX;
	float width;
	/// <summary>
	/// Signed drag since touch-down as a fraction of screen width, positive when the finger moves
	/// left; applyDelta also uses it as the fade amount.
	/// </summary>
	float totalDistance;

	public void Add(GameObject go) {
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		go.SetActive(false);

		mElements.Add(go);
	}

	/// <summary>
	/// Needs at least two added elements, since index 1 is activated unconditionally; it does
	/// nothing while the object is inactive in the hierarchy.
	/// </summary>
	public void Init() {
		if(!gameObject.activeInHierarchy) return;

		foreach(GameObject go in mElements) {
			go.SetActive(false);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
		}

		mPrevious = -1;

		mCurrent = 0;
		mNext = 1;

		mElements[mCurrent].SetActive(true);
		mElements[mNext].SetActive(true);

		apply(mElements[mCurrent], 0.0f);
		apply(mElements[mNext], -1.0f);

		mHasNext = true;
		leftArrow.gameObject.SetActive(true);
		mHasPrevious = false;
		rightArrow.gameObject.SetActive(false);
	}

	public int GetCurrent() {
		return mCurrent;
	}

	// Monobehavior Methods.

	void Awake() {
		width = Screen.width;

		mElements = new List<GameObject>();

		if (leftArrow == null) {
			// be greedy and find them in the scene
			leftArrow = Utils.SafeFindComponent<Button>("right-arrow");
		}
		if (rightArrow == null) {
			rightArrow = Utils.SafeFindComponent<Button>("left-arrow");
		}
		if (arrowsRoot == null) {
			arrowsRoot = Utils.SafeFindGameObject("arrows");
		}
	}

	void OnEnable() {
		if (arrowsRoot) {
			arrowsRoot.SetActive(true);
		}

		if (useButtonArrows) {
			rightArrow.onClick.AddListener(onRightArrowTap);
			leftArrow.onClick.AddListener(onLeftArrowTap);
		}
	}

	void OnDisable() {
		if (arrowsRoot) {
			arrowsRoot.SetActive(false);
		}

		if (useButtonArrows) {
			rightArrow.onClick.RemoveListener(onRightArrowTap);
			leftArrow.onClick.RemoveListener(onLeftArrowTap);
		}
	}

	public void onRightArrowTap() {
		totalDistance = 0.3f;
		previous ();
	}

	public void onLeftArrowTap() {
		totalDistance = -0.3f;
		next ();
	}
	
	void Update() {
		if (Input.touchCount == 1) {
			Touch t = Input.touches[0];
			if (t.phase == TouchPhase.Began && !pressed) {
				onDown(t.position.x);
			}
			else if (t.phase == TouchPhase.Moved && pressed) {
				onDrag(t.position.x);
			}
			else if (pressed) {
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
					onUp();	
				}
			}
		}
		else {
			// A second finger or a lost touch ends the gesture as a release.
			if (pressed) {
				onUp();
			}
		}
	}

	void onDown(float x) {
		pressed = true;
		refX = x / width;
		previousX = refX;
		totalDistance = 0.0f;
	}

	void onDrag(float x) {
		float rX = x / width;
		float delta = previousX - rX;
		previousX = rX;
		totalDistance += delta;

		scroll(delta);
	}

	void onUp() {
		pressed = false;

		// Over 30% of the width commits a page change; any shorter drag snaps back; a tap that did
		// not move leaves everything as it is.
		if (Mathf.Abs(totalDistance) > 0.3f) {
			if (Mathf.Sign(totalDistance) > 0.0f) {
				next();
			}
			else {
				previous();
			}
		}
		else if (totalDistance != 0.0f) {
			bounce();
		}
	}

	void next() {
		if (!mHasNext) {
			bounce();
			return;
		}

		// Completes the page from where the drag left off: after a 0.4 drag, scroll(0.6) moves the
		// elements the remaining 0.6. From an arrow tap 1.3 pages are applied and quantizing
		// rounds them back, so current at 0 moves to -0.65 and rounds to -0.5.
		scroll(-totalDistance + 1.0f, true);

		if (mHasPrevious) {
			mElements[mPrevious].SetActive(false);
		}

		mPrevious = mCurrent;
		mHasPrevious = true;

		mCurrent = mNext;
		mNext++;
		// At the last element mHasNext becomes false, so a further next() bounces instead.
		mHasNext = mNext < mElements.Count;
		if (mHasNext) {
			mElements[mNext].SetActive(true);
			apply(mElements[mNext], -1.0f);
		}

		if (OnKineticFlow != null) {
			OnKineticFlow(KineticFlowEvent.KINETIC_FLOW_NEXT, mCurrent);
		}

		leftArrow.gameObject.SetActive(mHasNext);
		rightArrow.gameObject.SetActive(mHasPrevious);
	}

	void previous() {
		if (!mHasPrevious) {
			bounce();
			return;
		}

		scroll(-totalDistance - 1.0f, true);

		if (mHasNext) {
			mElements[mNext].SetActive(false);
		}

		mNext = mCurrent;
		mHasNext = true;

		mCurrent = mPrevious;
		mPrevious--;
		mHasPrevious = mPrevious >= 0;
		if (mHasPrevious) {
			mElements[mPrevious].SetActive(true);
			apply(mElements[mPrevious], 1.0f);
		}

		if (OnKineticFlow != null) {
			OnKineticFlow(KineticFlowEvent.KINETIC_FLOW_PREVIOUS, mCurrent);
		}

		leftArrow.gameObject.SetActive(mHasNext);
		rightArrow.gameObject.SetActive(mHasPrevious);
	}

	void bounce() {
		scroll(-totalDistance, true, true);
		
		if (OnKineticFlow != null) {
			OnKineticFlow(KineticFlowEvent.KINETIC_FLOW_BOUNCE, mCurrent);
		}
	}

	void scroll(float delta, bool quantize = false, bool bounce = false) {
		if (mHasPrevious) {
			// During a bounce the fade signs flip, so after quantizing the current element ends
			// opaque and its neighbours transparent.
			applyDelta(mElements[mPrevious], delta, quantize, bounce? -1.0f : 1.0f);
		}
		
		applyDelta(mElements[mCurrent], delta, quantize, bounce? 1.0f : -1.0f);

		if (mHasNext) {
			applyDelta(mElements[mNext], delta, quantize, bounce? -1.0f : 1.0f);
		}
	}

	void applyDelta(GameObject target, float delta, bool quantize, float sign) {
		target.transform.localPosition += new Vector3(mSpanX * delta, 0.0f, 0.0f);

		Material mat = target.transform.GetComponentInChildren<Renderer>().material;
		float offset = 0.0f;
		// A positive sign fades in with the drag distance and a negative one fades out: at
		// totalDistance 0.4 the values are 0.4 and 0.6.
		if (sign > 0.0f) {
			offset = Mathf.Abs(totalDistance);
		}
		else {
			offset = 1.0f - Mathf.Abs(totalDistance);
		}
		mat.SetFloat("_AlphaOverride", offset);

		// Snaps the position to a whole page and the fade to 0 or 1. After a committed move with
		// nonzero distance, the outgoing element floors to 0 and its neighbours ceil to 1.
		if (quantize) {
			quantizeValues(target);
			mat = target.transform.GetComponentInChildren<Renderer>().material;
			offset = mat.GetFloat("_AlphaOverride");
			if (sign > 0.0f) {
				mat.SetFloat("_AlphaOverride", Mathf.Ceil(offset));
			}
			else {
				mat.SetFloat("_AlphaOverride", Mathf.Floor(offset));
			}
		}
	}

	void apply(GameObject target, float delta, bool quantize = false) {
		target.transform.localPosition = new Vector3(mSpanX * delta, 0.0f, 0.0f);

		Material mat = target.transform.GetComponentInChildren<Renderer>().material;
		mat.SetFloat("_AlphaOverride", 1.0f - Mathf.Abs(delta));

		if (quantize) {
			quantizeValues(target);
		}
	}

	void quantizeValues(GameObject target) {
		float offset = target.transform.localPosition.x;
		// Rounds to the nearest multiple of mSpanX: x = -0.65 gives round(1.3) = 1, so the result
		// is -0.5.
		offset = mSpanX * Mathf.Round(offset / mSpanX);
		target.transform.localPosition = new Vector3(offset, 0.0f, 0.0f);
	}
}
