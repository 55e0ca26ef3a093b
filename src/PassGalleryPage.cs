/*
 * Shows a swipeable gallery of pass cards, one per PassTalent, and reports which one the user
 * picks. Initialise loads each talent's thumbnail from an asset bundle in its own callback, builds
 * a card from passCardPrefab and adds it to the KineticFlow. Once every thumbnail has arrived, the
 * loaded event fires and the flow starts, either at once or on the next Activate or Resume. While
 * the page is active, native overlay views show the current card's header and a select button; the
 * first activation shows a swipe hint instead, until the first touch. A tap on the select button
 * raises the selection event with the talent at the flow's current index.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

using uninterop;
using abl;

public class PassGalleryPage : MonoBehaviour, IPage {

	//---------------------------------------------------------------------------	
	#region Pass gallery events
	public delegate void OnGalleryErrorDelegate(object sender, string error);
	/// <summary>
	/// Raised with "Network error" for each thumbnail that fails to load, so several failures raise
	/// it several times.
	/// </summary>
	public event OnGalleryErrorDelegate OnGalleryErrorEvent;

	public delegate void OnGalleryLoadedDelegate(object sender);
	/// <summary>
	/// Raised once all thumbnails of an Initialise run have loaded, before the flow is started.
	/// </summary>
	public event OnGalleryLoadedDelegate OnGalleryLoadedEvent;

	public delegate void OnGalleryItemSelectedDelegate(object sender, PassTalent selected);
	/// <summary>
	/// Carries the talent at the flow's current index when the native select button reports a tap.
	/// </summary>
	public event OnGalleryItemSelectedDelegate OnGalleryItemSelectedEvent;
	#endregion

	//---------------------------------------------------------------------------
	#region Vars
	public GameObject passCardPrefab;

	private KineticFlow mKineticFlow;
	private bool mIsPaused = false;
	private bool mIsActive = false;
	private bool mIsDataLoaded = false;
	/// <summary>
	/// Counts the thumbnails loaded in the current Initialise run; onPostInitialize runs when it
	/// reaches the talent count. Failed loads are not counted.
	/// </summary>
	private int foundCounter = 0;
	// floating button efect
	private JSONNode showFloatConfig;
	/// <summary>
	/// Hide configs carry only a view id. This one and hideSwipeHelpConfig both name "float", so
	/// the header and the swipe hint are hidden through the same id.
	/// </summary>
	private JSONNode hideFloatConfig;
	// select button
	private JSONNode showSelectButtonConfig;
	private JSONNode hideSelectButtonConfig;
	// swipe help icon
	private JSONNode showSwipeHelpConfig;
	private JSONNode hideSwipeHelpConfig;
	private GameObject swipeLeftRightHelpIcon;

	bool isShowingSwipeHelp = false;
	/// <summary>
	/// Set by Pause from isShowingSwipeHelp and cleared when Resume acts on it.
	/// </summary>
	bool willResumeSwipeHelp = false;

	/// <summary>
	/// Set when loading finishes while the page is inactive or paused; Activate or Resume then
	/// starts the flow.
	/// </summary>
	private bool shouldInitFlow = false;

	/// <summary>
	/// True until the first Activate, so the swipe hint appears only on the page's first
	/// activation.
	/// </summary>
	private bool shouldShowHelp = true;

	private List<PassTalent> mPassTalents;
	/// <summary>
	/// Must hold a non-empty list before Initialise, which throws otherwise; card selection indexes
	/// this list by the flow's current position.
	/// </summary>
	public List<PassTalent> PassTalents
	{
		set {
			mPassTalents = value;
		}		
	}
	#endregion

	//---------------------------------------------------------------------------
	#region Unity part
	// Use this for initialization
	void Awake()
	{
		// Native view configs are built once here and reused; showNativeUI rewrites the header of
		// showFloatConfig each time it shows it.
		showFloatConfig = UnityNativeInterop.MakeNativeViewFloatConfig(string.Empty, string.Empty);
		hideFloatConfig = new JSONClass();
		hideFloatConfig["id"] = "float";

		showSelectButtonConfig = new JSONClass();
		JSONClass content = new JSONClass();
		content["label"] = "select";
		showSelectButtonConfig["id"] = "select";
		showSelectButtonConfig["content"] = content;

		hideSelectButtonConfig = new JSONClass();
		hideSelectButtonConfig["id"] = "select";

		swipeLeftRightHelpIcon = Utils.SafeFindGameObject ("SwipeLeftRightHelpIcon");
		// Stays hidden until showSwipeHelp turns it on.
		swipeLeftRightHelpIcon.SetActive (false);
		showSwipeHelpConfig = UnityNativeInterop.GetNativeViewConfigInstance ("float");
		showSwipeHelpConfig ["content"] ["header"] = "swipeHintHeader";
		showSwipeHelpConfig ["content"] ["body"] = "swipeHintPassBodyLR";
		hideSwipeHelpConfig = new JSONClass();
		hideSwipeHelpConfig["id"] = "float";

		mKineticFlow = Utils.SafeFindComponent<KineticFlow>("PassGallery");
		GameObject button = GameObject.Find ("SelectBtn");
		if (button != null) {
			GameObject.DestroyImmediate(button);
		}


	}
	#endregion

    public void Initialise()
    {
		// A null or empty list throws before any state is reset or any load is started.
		if( mPassTalents == null || mPassTalents.Count <=0)
		{
			throw new System.NullReferenceException("PassTalent list null or empty");
		}
		
		// Clears the flags and the loaded counter so a new run counts from zero.
		onPreInitialize();
		
		foreach( PassTalent pt in mPassTalents)
		{
			string thumbasset = pt.thumb;
			// Only successful loads count toward the talent total, so a single failure keeps the
			// loaded event from firing in this run. Example: 3 talents with 2 loaded and 1 failed
			// leave foundCounter at 2 and raise one error event.
			Singleton<ABManager>.Instance.GetFromBundle<Texture2D>(pt.assetbundle, thumbasset, (bool success, UnityEngine.Object tex, System.Object userdata) => {

				if(success && tex != null) {
						//create instance
						GameObject passKitGalleryObj = Instantiate(passCardPrefab, Vector3.zero, Quaternion.identity) as GameObject;
						// The thumbnail goes on the renderer of the card's first child.
						passKitGalleryObj.transform.GetChild(0).GetComponent<Renderer>().material.mainTexture = tex as Texture2D;

						mKineticFlow.Add(passKitGalleryObj);
						
						foundCounter ++;
						
						if( foundCounter >= mPassTalents.Count)
						{
							onPostInitialize();
						}
				}
				else {
					if (OnGalleryErrorEvent != null)
					{
						OnGalleryErrorEvent(this, "Network error");
					}
				}
			});
		}
		
		// The flow stays hidden until initFlow, Activate or Resume turns it on after loading.
		mKineticFlow.gameObject.SetActive(false);

    }

    private void onPreInitialize()
    {
        mIsPaused = false;
        mIsActive = false;
        foundCounter = 0;
    }

    /// <summary>
    /// Runs when the last thumbnail arrives. If the page is active and not paused, the flow starts
    /// now; otherwise shouldInitFlow defers it to the next Activate or Resume.
    /// </summary>
    private void onPostInitialize()
    {
        mIsDataLoaded = true;

        if (OnGalleryLoadedEvent != null)
        {
            OnGalleryLoadedEvent(this);
        }

        if (mIsActive && !mIsPaused)
        {
            initFlow();
        }
        else
        {
            shouldInitFlow = true;
        }
    }

    void initFlow()
    {
        shouldInitFlow = false;
        mKineticFlow.gameObject.SetActive(true);
        mKineticFlow.Init();
    }

    public void Activate()
    {
        mIsActive = true;

        if (shouldInitFlow)
        {
            initFlow();
        }

        // Removed again in Deactivate, so each Activate/Deactivate pair leaves one subscription.
        mKineticFlow.OnKineticFlow += onScrollerEvent;

        if (mIsDataLoaded)
        {
            mKineticFlow.gameObject.SetActive(true);
        }

        // On the first activation the header and select button stay hidden while the swipe hint
        // shows; onFirstTouch swaps them back.
        if (shouldShowHelp)
        {
            shouldShowHelp = false;
            showNativeUI(false);

            FindObjectOfType<InputProvider>().AddDownListener(onFirstTouch);
            showSwipeHelp(true);
        }
        else
        {
            showNativeUI(true);
        }
    }

    public void Deactivate()
    {
        showNativeUI(false);

        mKineticFlow.OnKineticFlow -= onScrollerEvent;

        mKineticFlow.gameObject.SetActive(false);

        mIsActive = false;

        // Drops a pending first-touch listener in case the swipe hint was still showing.
        FindObjectOfType<InputProvider>().RemoveDownListener(onFirstTouch);
        showSwipeHelp(false);
    }

    public void Pause()
    {
        // Pause and Resume do nothing while the page is not active.
        if (!mIsActive)
        {
            return;
        }

        mIsPaused = true;

        if (mKineticFlow != null)
        {
            mKineticFlow.gameObject.SetActive(false);
        }

        showNativeUI(false);

        // Remembered so Resume restores the help, or else the header and select button.
        willResumeSwipeHelp = isShowingSwipeHelp;
        InputProvider input = FindObjectOfType<InputProvider>();
        if (input != null)
        {
            input.RemoveDownListener(onFirstTouch);
        }
        showSwipeHelp(false);
    }

    public void Resume()
    {
        if (!mIsActive)
        {
            return;
        }

        mIsPaused = false;

        if (shouldInitFlow)
        {
            initFlow();
        }

        if (mIsDataLoaded)
        {
            mKineticFlow.gameObject.SetActive(true);
        }
        // Restores what Pause recorded: either the hint with its first-touch listener, or the
        // header and select button.
        if (willResumeSwipeHelp)
        {
            willResumeSwipeHelp = false;
            showSwipeHelp(true);
            FindObjectOfType<InputProvider>().AddDownListener(onFirstTouch);
        }
        else
        {
            showNativeUI(true);
        }
    }

    void onSelectBtn(JSONNode result)
    {
        // Results that arrive while the page is inactive, or that lack a result object, are logged
        // and ignored.
        if (!mIsActive || result == null || result["result"] == null)
        
        {
            Debug.LogError("Error parsing native view result");
            return;
        }

        string id = result["id"];
        string state = result["result"]["state"];
        string what = result["result"]["what"];
        // Only a successful tap on the view with id "select" counts; every other native view
        // result is ignored.
        if (id == "select" && state == "success" && what == "tap")
        {
            if (OnGalleryItemSelectedEvent != null)
            {
                OnGalleryItemSelectedEvent(this, mPassTalents[mKineticFlow.GetCurrent()]);
            }           
        }
    }

    void onScrollerEvent(KineticFlow.KineticFlowEvent evt, int index)
    {
        // Each step to the next or previous card shows the native views again, so the header
        // matches the new current card.
        if (evt == KineticFlow.KineticFlowEvent.KINETIC_FLOW_NEXT || evt == KineticFlow.KineticFlowEvent.KINETIC_FLOW_PREVIOUS)
        {
            showNativeUI(true);
        }
    }

    void showNativeUI(bool show)
    {
        if (UnityNativeInterop.Instance == null)
        {
            return;
        }

        // Showing needs loaded data because the header comes from the talent at the flow's current
        // index; a show request made before loading falls through to the hide branch.
        if (show && mIsDataLoaded)
        {
            PassTalent li = mPassTalents[mKineticFlow.GetCurrent()];

			showFloatConfig["content"]["header"] = li.header;
			showFloatConfig["content"]["body"] = string.Empty;
			UnityNativeInterop.Instance.ShowNativeView(showFloatConfig);

            // Removed before it is added, so repeated shows without a hide keep one subscription.
            UnityNativeInterop.OnNativeViewResult -= onSelectBtn;
            UnityNativeInterop.OnNativeViewResult += onSelectBtn;
            UnityNativeInterop.Instance.ShowNativeView(showSelectButtonConfig);
        }
        else
        {
            UnityNativeInterop.Instance.HideNativeView(hideFloatConfig);

            // Unsubscribing on hide means select taps are handled only while the button is shown.
            UnityNativeInterop.OnNativeViewResult -= onSelectBtn;
            UnityNativeInterop.Instance.HideNativeView(hideSelectButtonConfig);
        }
    }

    private bool onFirstTouch(Vector2 pos)
    {
        // One-shot: the listener removes itself on the first touch-down.
        FindObjectOfType<InputProvider>().RemoveDownListener(onFirstTouch);

        showSwipeHelp(false);
        showNativeUI(true);
        return false;
    }

    void showSwipeHelp(bool show)
    {
        // With no native interop or no help icon nothing changes, not even isShowingSwipeHelp.
        if(UnityNativeInterop.Instance == null || swipeLeftRightHelpIcon == null) {
            return;
        }

        isShowingSwipeHelp = show;

        swipeLeftRightHelpIcon.SetActive(show);
        if (show) {
            UnityNativeInterop.Instance.ShowNativeView (showSwipeHelpConfig);
        } else {
            UnityNativeInterop.Instance.HideNativeView (hideSwipeHelpConfig);
        }
    }
}
