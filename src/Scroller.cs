/*
 * Arranges added loadable objects on a ring and rotates the ring's root about y to scroll through
 * them, either by touch drag with momentum or by an optional slider. Configure must run before
 * Add: it fixes the angular gap from the expected count plus spare slots, and each Add extends the
 * scrollable range by one gap. scroll clamps the angle, rotates the root, recomputes the selected
 * index and keeps the slider in step. A selection change raises OnSelected and schedules texture
 * loading around the new index through DynamicLoader. Highlighting animates the selected object
 * with iTween and blocks scrolling until it is dehighlighted.
 */
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class Scroller : MonoBehaviour {
	public delegate void OnSelectedEvent(GameObject go);
	public event OnSelectedEvent OnSelected;
	
	public float DragSensitivity = 5.0f;
	public float Radius = 2.0f;
	public float AutoScrollSpeed = 8.0f;
	public int halfVisibleShirts = 3;
	public Rect SwipeActiveArea = new Rect(0,0,1,0.75f);

	private List<DynamicLoader.ILoadable> scrollerLoadables;
	private List<GameObject> scrollerElements;
	private Transform scrollerRoot;

	public Slider slider;
	public DetectPress sliderHandle;
	private float min;
	private float max;
	private float count;

	private int NumObjects;
	private float mRadius;
	private float totalObjects;

	private float sensitivity;

	private float offset;
	private float reference;
	private bool pressed;

	private float velocity;
	private float frame;
	private float timestamp;
	private float amplitude;
	private float target;

	private float threshold = 20f;
	private float timeConstant = 325.0f;
	private bool isAnimatingScroll;

	private float snap;
	private float mGap;

	private bool didConfigure;
	private int mCurrentSelected;

	private Action<GameObject> mHighlightedCallback;
	private Action mDehighlightedCallback;

	private bool mCanScroll = true;

	private bool isSliderPressed;

	public readonly int mMaxTextureLoaded = 20;
	private DynamicLoader mDynamicLoader;
	private IEnumerator mPendingLoad;

	/// <summary>
	/// Converts SwipeActiveArea from fractions to pixels, using the longer screen side as width. On
	/// 1920x1080 the default becomes (0, 0, 1920, 810), the lower three quarters, since touch y
	/// starts at the bottom.
	/// </summary>
	void Awake() {
		mDynamicLoader = new DynamicLoader(mMaxTextureLoaded);

		float width = Screen.width;
		float height = Screen.height;

		if (width < height) {
			width = Screen.height;
			height = Screen.width;
		}

		SwipeActiveArea.x = Mathf.Clamp01(SwipeActiveArea.x) * width;
		SwipeActiveArea.y = Mathf.Clamp01(SwipeActiveArea.y) * height;
		SwipeActiveArea.width = Mathf.Clamp01(SwipeActiveArea.width) * width;
		SwipeActiveArea.height = Mathf.Clamp01(SwipeActiveArea.height) * height;
	}

	public void Configure(int numObjects) {
		NumObjects = numObjects;

		scrollerLoadables = new List<DynamicLoader.ILoadable>();
		scrollerElements = new List<GameObject>();

		// With DragSensitivity 5, sensitivity is 0.0005 radians per pixel and the threshold is 20
		// pixels' worth, 0.01.
		sensitivity = DragSensitivity * 0.0001f;
		threshold *= sensitivity;

		totalObjects = NumObjects + mMaxTextureLoaded;
		mRadius = Radius;
		scrollerRoot = transform.GetChild(0);

		min = 0.0f;
		offset = min;
		
		// The spare slots keep the ring from closing: 16 objects give 36 slots and a 10 degree
		// gap, about 0.1745 rad; snap is the same angle.
		mGap = (360.0f / totalObjects) * Mathf.Deg2Rad;
		// Starts one gap below zero, so the first Add places its element at angle 0 and leaves max
		// at 0.
		max = -mGap;
		snap = (Mathf.PI * 2.0f) / totalObjects;

		didConfigure = true;

		if (slider) {
			sliderHandle.OnUIElementDown += delegate(GameObject go) {
				isSliderPressed = true;
			};
			sliderHandle.OnUIElementUp += delegate(GameObject go) {
				isSliderPressed = false;
			};
			slider.onValueChanged.AddListener(delegate (float value) {
				if (pressed || isAnimatingScroll) return;
				// Maps the 0..1 slider value onto min..max and snaps it to an element; positions
				// already reached are skipped, and the slider is ignored during a drag or
				// momentum.
				float pos = min + (value * (max-min));

				pos = Mathf.Round(pos/snap) * snap;

				if (pos != target) {
					target = pos;
					scroll (target);
				}
			});
		}
	}

	public void Add(DynamicLoader.ILoadable loadable, string name = "") {
		if (count >= NumObjects) {
			Debug.LogError("Exceeded max number of objects");
			return;
		}
		if (!didConfigure) {
			Debug.LogError("Please call Configure(int numObjects) first.");
			return;
		}

		max += mGap;

		GameObject holder = new GameObject();
		loadable.getObject().transform.parent = holder.transform;
		loadable.getObject().transform.localPosition = Vector3.zero;
		holder.transform.parent = scrollerRoot;

		// Places the holder at angle max on a circle of mRadius and yaws it by 90 degrees plus
		// that angle.
		var x = mRadius * Mathf.Cos(-max);
		var z = mRadius * Mathf.Sin(-max);

		holder.transform.localPosition = new Vector3(x, 0.0f, z);
		holder.transform.localEulerAngles = new Vector3(0, 90.0f + (Mathf.Rad2Deg * max), 0);

		holder.name = name.ToLowerInvariant() + "_scroller_el_" + count;

		scrollerElements.Add(holder);

		loadable.uuid = (int)count;

		scrollerLoadables.Add(loadable);

		// Queues the load while mDynamicLoader.Count is at most 10; past that, each further
		// element is preloaded and LoadImmediate is called.
		if (mDynamicLoader.Count <= mMaxTextureLoaded/2) {
			mDynamicLoader.AddToLoadQueue(loadable);
		}
		else {
			loadable.Preload();
			mDynamicLoader.LoadImmediate();
		}

		count++;
	}

	public void EnableAllRenderers(bool enable) {
		foreach(var loadable in scrollerLoadables) {
			loadable.EnableRenderer(enable);
		}
		mDynamicLoader.showActivityIndicatorWhileLoading = true;
	}

	public int GetCurrentSelectedIndex() {
		return mCurrentSelected;
	}

	public GameObject GetCurrentSelected() {
		return scrollerElements[mCurrentSelected].transform.GetChild(0).gameObject;
	}

	/// <summary>
	/// Scrolling stays off until the dehighlight completes. The hover rotation starts once the 0.5
	/// s move forward is done, and its completion calls onHighlightTransitionCompletion on this
	/// object by name.
	/// </summary>
	public void HighlightSelected(Action<GameObject> onCompletion, float delay = 0.0f) {
		mCanScroll = false;
		mHighlightedCallback = onCompletion;

		GameObject selected = GetCurrentSelected();
		selected.transform.localPosition = Vector3.zero;

		Hashtable moveParms = new Hashtable();
		moveParms.Add("z", -0.2f);
		moveParms.Add("time", 0.5f);
		moveParms.Add("easetype", iTween.EaseType.easeInOutQuad);
		moveParms.Add("islocal", true);
		moveParms.Add("delay", delay);
		Hashtable hoverParms = new Hashtable();
		hoverParms.Add("y", 1f);
		hoverParms.Add("time", 1.75f);
		hoverParms.Add("easetype", iTween.EaseType.easeInOutQuad);
		hoverParms.Add("oncomplete", "onHighlightTransitionCompletion");
		hoverParms.Add("oncompletetarget", gameObject);
		hoverParms.Add("delay", delay + 0.5f);

		iTween.MoveTo(selected, moveParms);
		iTween.RotateBy(selected, hoverParms);
		
		for (int i = 0; i < scrollerElements.Count; i++) {
			scrollerElements[i].SetActive(i == mCurrentSelected);
		}

		if (slider) {
			slider.gameObject.SetActive(false);
		}
	}

	public void DehighlightSelected(bool animated = false, Action onCompletion = null, float delay = 0.0f) {
		mDehighlightedCallback = onCompletion;
		GameObject selected = GetCurrentSelected();

		// Without animation the completion runs at once, so scrolling and the hidden elements come
		// back in this same call.
		if (!animated) {
			selected.transform.localPosition = Vector3.zero;
			onDehighlightTransitionCompletion();
		}
		else {
			Hashtable moveParms = new Hashtable();
			moveParms.Add("z", 0);
			moveParms.Add("time", 0.25f);
			moveParms.Add("oncomplete", "onDehighlightTransitionCompletion");
			moveParms.Add("oncompletetarget", gameObject);
			moveParms.Add("easetype", iTween.EaseType.easeInOutQuad);
			moveParms.Add("islocal", true);
	
			if (delay > 0.0f)
				moveParms.Add("delay", delay);
	
			iTween.MoveTo(selected, moveParms);
		}
	}

	void onHighlightTransitionCompletion() {
		if (mHighlightedCallback != null)
			mHighlightedCallback(GetCurrentSelected());
	}

	void onDehighlightTransitionCompletion() {
		mCanScroll = true;

		for (int i = 0; i < scrollerElements.Count; i++) {
			scrollerElements[i].SetActive(true);
		}

		if (slider) {
			slider.gameObject.SetActive(true);
		}

		if (mDehighlightedCallback != null)
			mDehighlightedCallback();
	}

	IEnumerator scheduleLoad(int index, float delay) {
		yield return new WaitForSeconds(delay);
		// Queues the existing loadables from index-10 to index+9. Because the coroutine restarts
		// on every change, only a selection held for 0.5 s triggers loading.
		for(int i = index - mMaxTextureLoaded/2; i < index + mMaxTextureLoaded/2; i++) {
			if (i >= 0 && i < scrollerElements.Count) {
				mDynamicLoader.AddToLoadQueue(scrollerLoadables[i]);
			}
		}
	}

	bool onPreCurrentSelectedChange(float reference) {
		// Turns an angle into an index: 0.38 rad over a 0.1745 gap rounds to 2, then is clamped to
		// 0..NumObjects-1.
		var index = Mathf.Clamp(Mathf.RoundToInt(reference/mGap), 0, NumObjects-1);
		var diff = index - mCurrentSelected;
		if (diff == 0) return false;

		if (mPendingLoad != null)
			StopCoroutine(mPendingLoad);
		mPendingLoad = scheduleLoad(index, 0.5f);
		StartCoroutine(mPendingLoad);

		mCurrentSelected = index;

		return true;
	}

	void onPostCurrentSelectedChange() {

		if (OnSelected != null) {
			OnSelected(GetCurrentSelected());
		}
	}

	void scroll (float dx) {
		// With fewer than two elements max equals min, so there is no range to rotate through and
		// the slider fraction would divide by zero.
		if (count < 2f) {
			return;
		}
		offset = (dx > max) ? max : ((dx < min)? min : dx);
		scrollerRoot.localEulerAngles = new Vector3(0, -Mathf.Rad2Deg * offset, 0);

		if (onPreCurrentSelectedChange(offset)) {
			onPostCurrentSelectedChange();
		}

		if (slider != null) {
			slider.value = (offset - min) / (max - min);
		}
	}

	void Update() {
		mDynamicLoader.Update();

		if (!mCanScroll || count < 2f) {
			isAnimatingScroll = false;
			return;
		}

		if (isAnimatingScroll) {
			if (amplitude != 0f) {
				float elapsed = Time.time - timestamp;
				// elapsed is in seconds and timeConstant in milliseconds, so after 0.325 s the
				// remaining offset is about 37% of amplitude; once it falls to sensitivity, the
				// scroll lands exactly on target.
				float delta = -amplitude * Mathf.Exp(-elapsed * 1000.0f / timeConstant);
				if (Mathf.Abs(delta) > sensitivity * 1.0f) {
					this.scroll(target + delta);
				}
				else {
					isAnimatingScroll = false;
					this.scroll(target);
				}
			}
			else {
				isAnimatingScroll = false;
				if (onPreCurrentSelectedChange(target)) {
					onPostCurrentSelectedChange();
				}
			}
		}

		if (Input.touchCount == 1) {
			Touch t = Input.touches[0];
			if (t.phase == TouchPhase.Began && !pressed) {
				onDown(t.position);
			}
			else if (t.phase == TouchPhase.Moved && pressed) {
				onDrag(t.position);
			}
			else if (pressed) {
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
					onUp();	
				}
			}
		}
		else {
			if (pressed) {
				onUp();
			}
		}
	}

	void onDown(Vector2 pos) {
		// A touch that starts while the slider handle is held leaves scrolling to the slider and
		// stops any momentum.
		if (isSliderPressed) {
			pressed = false;
			isAnimatingScroll = false;
			return;
		}

		if (!SwipeActiveArea.Contains(pos)) {
			return;
		}
		pressed = true;
		reference = pos.x;

		velocity = amplitude = 0f;
		frame = offset;
		timestamp = Time.time;

		CancelInvoke("track");
		InvokeRepeating("track", 0.1f, 0.1f);
	}

	void onDrag(Vector2 pos) {
		float delta = sensitivity * (reference - pos.x);
		// Moves below the threshold add up, since reference only advances when a step is applied.
		if (Mathf.Abs(delta) > threshold) {
			reference = pos.x;
			this.scroll(offset + delta);
		}
	}

	void onUp() {
		pressed = false;
		CancelInvoke("track");
		target = offset;
		// A fast release throws the ring a further 0.8 times the velocity. The end point is then
		// snapped to an element, and amplitude becomes the distance the momentum in Update covers.
		if (Mathf.Abs(velocity) > 10.0f * sensitivity) {
			amplitude = 0.8f * velocity;
			target = offset + amplitude;
		}
		target = Mathf.Round(target/snap) * snap;
		amplitude = target - offset;
		timestamp = Time.time;
		isAnimatingScroll = true;
	}

    void track() {
        float now = Time.time;
        float elapsed = now - timestamp;
        timestamp = now;
        float delta = offset - frame;
        frame = offset;

        // With elapsed 0.1 s, a 0.02 rad change gives 20 / 101, about 0.198.
        float v = 1000.0f * delta / (1.0f + 1000.0f * elapsed);
        velocity = 0.8f * v + 0.2f * velocity; // exponential moving average to estimate current velocity
    }
}
