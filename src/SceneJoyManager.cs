/*
 * Runs the Joy AR scene. SceneJoyManager reads the talent list from a JSON file, initialises a
 * gallery page and a clip page, and registers for AR target tracking. It then asks for every
 * clip's full path and opens the gallery. When tracking is found, the current page resumes and the
 * AR hint hides; when tracking is lost, the page pauses and the hint and crosshair return. The
 * gallery loads each talent's thumbnail into a KineticFlow card scroller and reports the current
 * index on a select tap; the manager then swaps to the clip page, which plays that talent's uri
 * and hands back to the gallery. mediaAssetPaths and mediaAssetTempActions are shared between the
 * manager and the clip page.
 */
using Vuforia;
using System.Collections.Generic;
using abl;
using uninterop;
using SimpleJSON;
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Page that plays the selected talent's clip on the VideoPlane. It waits for the clip's resolved
/// path in sceneManager.mediaAssetPaths and hands control back through
/// sceneManager.onJoyClipEnded when playback ends or the path fails to load.
/// </summary>
public class JoyClipPage : MonoBehaviour, IPage {

    /// <summary>
    /// JOY_SHOULD_START marks a clip whose path became ready while the page was paused, so Resume
    /// starts it; JOY_PAUSED lets Resume continue playback instead.
    /// </summary>
    private enum IntroPageState {
        JOY_NOT_STARTED,
        JOY_SHOULD_START,
        JOY_PLAYING,
        JOY_PAUSED,
        JOY_ENDED,
        JOY_ERROR
    }
    
    [HideInInspector]
    public SceneJoyManager sceneManager;
    Renderer mVideoPlane;
    MediaPlayerCtrl mMediaPlayer;

    /// <summary>
    /// Only Initialise clears mIsPaused, so a page activated while paused defers its clip to
    /// Resume.
    /// </summary>
    private bool mIsPaused;
    private bool mIsActive;
    private IntroPageState mState;


    [HideInInspector]
    public string ClipName;

    /// <summary>
    /// Both the renderer and the player are taken from the same "VideoPlane" object; the plane
    /// stays hidden until the clip reports it is ready.
    /// </summary>
    void Awake() {
        mVideoPlane = Utils.SafeFindComponent<Renderer>("VideoPlane");
        mMediaPlayer = Utils.SafeFindComponent<MediaPlayerCtrl>("VideoPlane");
        mVideoPlane.enabled = false;
    }

    public void Initialise() {
        mIsPaused = false;
        mIsActive = false;
        mState = IntroPageState.JOY_NOT_STARTED;
        mVideoPlane.enabled = false;
    }
    public void Activate() {
        mIsActive = true;
        mState = IntroPageState.JOY_NOT_STARTED;
        mVideoPlane.enabled = false;
        // Wait for the media asset if its path is not known yet
        if (!sceneManager.mediaAssetPaths.ContainsKey(ClipName) || sceneManager.mediaAssetPaths[ClipName] == null) {
            // Stored under ClipName, replacing any earlier waiter; on success it calls Activate
            // again, which now finds the path and starts or defers the clip.
            sceneManager.mediaAssetTempActions[ClipName] = delegate(bool success) {
                if (success) {
                    Activate();
                } else {
                    mState = IntroPageState.JOY_ERROR;
                    UnityNativeInterop.Instance.ShowActivityIndicator(false);
                    UnityNativeInterop.ShowNativeErrorMessage("ar_content_error_msg", UnityNativeInterop.ErrorLevel.ERROR_WARNING);
                    sceneManager.onJoyClipEnded();
                }
            };
            UnityNativeInterop.Instance.ShowActivityIndicator(true);
            // A lookup that already failed left a null path, so the error is reported at once.
            if (sceneManager.mediaAssetPaths.ContainsKey(ClipName)) {
                sceneManager.mediaAssetTempActions[ClipName](false);
            }

        } else {
            if (mIsPaused) {
                mState = IntroPageState.JOY_SHOULD_START;
            } else {
                startClip();
            }
        }
    }
    public void Deactivate() {
        mVideoPlane.enabled = false;
        // Stopping the player here means a clip left on screen does not keep playing behind the
        // gallery.
        mMediaPlayer.Stop();
        mState = IntroPageState.JOY_NOT_STARTED;
        mIsActive = false;
    }
    public void Pause() {
        if (!mIsActive) {
            return;
        }
        mIsPaused = true;
        // Only a playing clip is hidden and paused; in other states just mIsPaused is recorded,
        // which makes a later Activate wait for Resume.
        if (mState == IntroPageState.JOY_PLAYING) {
            if (mVideoPlane != null) {
                mVideoPlane.enabled = false;
            } 
            if (mMediaPlayer != null) {
                mMediaPlayer.Pause();
            }
            mState = IntroPageState.JOY_PAUSED;
        }
    }
    public void Resume() {
        if (!mIsActive) {
            return;
        }
        mIsPaused = false;
        // A clip deferred by Activate starts fresh here, while a paused one is shown again and
        // continues.
        if (mState == IntroPageState.JOY_SHOULD_START) {
            startClip();
        } else if (mState == IntroPageState.JOY_PAUSED) {
            mVideoPlane.enabled = true;
            mMediaPlayer.Play();
            mState = IntroPageState.JOY_PLAYING;
        }
    }


    /// <summary>
    /// OnReady and OnEnd are removed before they are added, so each clip run has one pair of
    /// handlers.
    /// </summary>
    private void startClip() {
        mMediaPlayer.OnReady -= onClipReady;
        mMediaPlayer.OnReady += onClipReady;
        mMediaPlayer.OnEnd -= onClipEnd;
        mMediaPlayer.OnEnd += onClipEnd;
        // State becomes JOY_PLAYING right after Load, before the clip is ready, so a Pause during
        // loading still pauses the player.
        mMediaPlayer.Load(sceneManager.mediaAssetPaths[ClipName]);
        mMediaPlayer.Play();
        mState = IntroPageState.JOY_PLAYING;
    }

    /// <summary>
    /// The plane is revealed only here, once the player is ready, and this hides the activity
    /// indicator that Activate showed while waiting for the path.
    /// </summary>
    private void onClipReady() {
        mMediaPlayer.Play();
        mVideoPlane.enabled = true;
        UnityNativeInterop.Instance.ShowActivityIndicator(false);
    }

    /// <summary>
    /// The manager deactivates this page and activates the gallery from inside this handler.
    /// </summary>
    private void onClipEnd() {
        mState = IntroPageState.JOY_ENDED;
        sceneManager.onJoyClipEnded();
    }

}





/// <summary>
/// Gallery page with one card per talent in a KineticFlow scroller, plus a native caption and
/// select button for the current card; on its first activation a swipe hint stays up until the
/// first touch.
/// </summary>
public class JoyGalleryPage : MonoBehaviour, IPage {
    
    [HideInInspector]
    public SceneJoyManager sceneManager;
    
    public GameObject joyCardPrefab;

    private KineticFlow mKineticFlow;
    
    private bool mIsPaused;
    private bool mIsActive;
    private bool mIsDataLoaded;
    /// <summary>
    /// Counts thumbnails loaded; when it reaches joyTalents.Count, onPostInitialize runs.
    /// </summary>
    private int foundCounter = 0;
    
    private JSONNode showFloatConfig;
    private JSONNode hideFloatConfig;

    private JSONNode showSelectButtonConfig;
    private JSONNode hideSelectButtonConfig;

    private JSONNode showSwipeHelpConfig;
    private JSONNode hideSwipeHelpConfig;

    private GameObject swipeLeftRightHelpIcon;
    private bool isShowingSwipeHelp;
    private bool willResumeSwipeHelp;

    /// <summary>
    /// Set when data finishes loading while the page is inactive or paused, so the next Activate or
    /// Resume runs initFlow.
    /// </summary>
    private bool shouldInitFlow = false;

    /// <summary>
    /// True only until the first Activate, so the swipe hint appears once per page instance.
    /// </summary>
    private bool shouldShowHelp = true;
    

    void Awake() {
        // The header and body are filled in for the current card each time showNativeUI shows the
        // caption.
        showFloatConfig = UnityNativeInterop.MakeNativeViewFloatConfig(string.Empty, string.Empty);
        hideFloatConfig = new JSONClass();
        hideFloatConfig.Add("id", "float");

        showSelectButtonConfig = new JSONClass();
        JSONClass selectBtnContent = new JSONClass();
        selectBtnContent.Add("label", "select");

        showSelectButtonConfig.Add("id", "select");
        showSelectButtonConfig.Add("content", selectBtnContent);

        hideSelectButtonConfig = new JSONClass();
        hideSelectButtonConfig.Add("id", "select");

        swipeLeftRightHelpIcon = Utils.SafeFindGameObject("SwipeLeftRightHelpIcon");
        swipeLeftRightHelpIcon.SetActive(false);

        showSwipeHelpConfig = UnityNativeInterop.GetNativeViewConfigInstance("float");
        showSwipeHelpConfig["content"]["header"] = "swipeHintHeader";
        showSwipeHelpConfig["content"]["body"] = "swipeHintJoyBody";

        hideSwipeHelpConfig = new JSONClass();
        hideSwipeHelpConfig.Add("id", "float");

        mKineticFlow = Utils.SafeFindComponent<KineticFlow>("JoyGallery");

        // Any scene object named "SelectBtn" is destroyed; selection goes through the native
        // select view.
        GameObject btn = GameObject.Find("SelectBtn");
        if (btn != null) {
            DestroyImmediate(btn);
        }
    }

    public void Initialise () {
        onPreInitialize();
        foreach (JoyTalent jt in sceneManager.joyTalents) {
            string assetBundle = jt.assetbundle;
            string assetName = jt.thumb;
            ABManager.Instance.GetFromBundle<Texture2D>(
                assetBundle, 
                assetName,
                delegate(bool success, UnityEngine.Object tex, object userdata) {
                    if (success && tex != null) {
                        GameObject card = Instantiate(joyCardPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                        card.transform.GetChild(0).GetComponent<Renderer>().material.mainTexture = tex as Texture2D;
                        mKineticFlow.Add(card);
                        foundCounter++;
                        // With three talents, the third successful load brings the count to 3 and
                        // finishes setup; a failed load shows a fatal error and is not counted, so
                        // setup then does not finish.
                        if (foundCounter >= sceneManager.joyTalents.Count) onPostInitialize();
                    } else {
                        UnityNativeInterop.ShowNativeErrorMessage("ar_network_error_msg", UnityNativeInterop.ErrorLevel.ERROR_FATAL);
                    }
                }, null);
        }

        // The flow stays hidden until the data is loaded and the page is shown.
        mKineticFlow.gameObject.SetActive(false);
    }

    void onPreInitialize() {
        mIsPaused = false;
        mIsActive = false;
        UnityNativeInterop.Instance.ShowActivityIndicator(true);
        foundCounter = 0;
    }

    void onPostInitialize() {
        mIsDataLoaded = true;
        UnityNativeInterop.Instance.ShowActivityIndicator(false);
        // The flow starts now only if the page is visible and not paused; otherwise it waits for
        // Activate or Resume.
        if (mIsActive && !mIsPaused) {
            initFlow();
        } else {
            shouldInitFlow = true;
        }
    }

    /// <summary>
    /// Call to init KineticFlow when textures are properly loaded, and the Scene has stabilised.
    /// </summary>
    void initFlow() {
        shouldInitFlow = false;
        mKineticFlow.gameObject.SetActive(true);
        mKineticFlow.Init();

    }
    public void Activate() {
        mIsActive = true;
        if (shouldInitFlow) {
            initFlow();
        }
        // Subscribed on each Activate and removed in Deactivate, so the pair keeps one
        // subscription across page swaps.
        mKineticFlow.OnKineticFlow += onScrollerEvent;
        if (mIsDataLoaded) {
            mKineticFlow.gameObject.SetActive(true);
        }

        // On the first activation the caption and select button stay hidden, and a touch listener
        // clears the swipe hint and then shows them.
        if (shouldShowHelp) {
            // show help icon
            shouldShowHelp = false;
            showNativeUI(false);
            GameObject.FindObjectOfType<InputProvider>().AddDownListener(onFirstTouch);
            showSwipeHelp(true);
        }
        else {
            showNativeUI(true);
        }
    }
    public void Deactivate() {
        showNativeUI(false);
        mKineticFlow.OnKineticFlow -= onScrollerEvent;
        mKineticFlow.gameObject.SetActive(false);
        mIsActive = false;
        GameObject.FindObjectOfType<InputProvider>().RemoveDownListener(onFirstTouch);
        showSwipeHelp(false);
    }

    public void Pause() {
        if (!mIsActive) {
            return;
        }
        mIsPaused = true;
        
        if (mKineticFlow != null) {
            mKineticFlow.gameObject.SetActive(false);
        }
        showNativeUI(false);
        // Recorded so Resume shows the hint again only if it was up, and otherwise the caption
        // and select button.
        willResumeSwipeHelp = isShowingSwipeHelp;
        InputProvider inputProvider = GameObject.FindObjectOfType<InputProvider>();
        if (inputProvider != null) {
            inputProvider.RemoveDownListener(onFirstTouch);
        }
        showSwipeHelp(false);
    }
    public void Resume() {
        if (!mIsActive) {
            return;
        }
        
        mIsPaused = false;
        if (shouldInitFlow) {
            initFlow();
        }
        if (mIsDataLoaded) {
            mKineticFlow.gameObject.SetActive(true);
        }
        if (willResumeSwipeHelp) {
            willResumeSwipeHelp = false;
            showSwipeHelp(true);
            GameObject.FindObjectOfType<InputProvider>().AddDownListener(onFirstTouch);
        }
        else {
            showNativeUI(true);
        }
    }

    void onSelectBtn(JSONNode result) {
        // Results arriving while the page is inactive, or without a "result" object, are logged
        // and ignored.
        if (!mIsActive || result == null || result["result"] == null) {
            Debug.LogError("Error parsing native view result");
            return;
        }

        string id = result["id"];
        string state = result["result"]["state"];
        string what = result["result"]["what"];

        // Only a successful tap on the select view counts; the flow's current index goes to
        // onJoyCardSelected, which clamps it.
        if (id == "select" && state == "success" && what == "tap") {
            sceneManager.onJoyCardSelected(mKineticFlow.GetCurrent());
        }
    }

    void onScrollerEvent(KineticFlow.KineticFlowEvent evt, int index) {
        // Scrolling to the next or previous card refreshes the caption for the new card.
        if (evt == KineticFlow.KineticFlowEvent.KINETIC_FLOW_NEXT || evt == KineticFlow.KineticFlowEvent.KINETIC_FLOW_PREVIOUS) {
            showNativeUI(true);
        }

    }

    void showNativeUI(bool show) {
        if (UnityNativeInterop.Instance == null) {
            return;
        }
        // A show request before the data has loaded takes the hide branch, because there is no
        // current card to describe yet.
        if (show && mIsDataLoaded) {
            JoyTalent jt = sceneManager.joyTalents[mKineticFlow.GetCurrent()];
            showFloatConfig["content"]["header"] = jt.header;
            showFloatConfig["content"]["body"] = jt.body;
            UnityNativeInterop.Instance.ShowNativeView(showFloatConfig);

            // Removed before it is added, so repeated shows without a hide keep one subscription.
            UnityNativeInterop.OnNativeViewResult -= onSelectBtn;
            UnityNativeInterop.OnNativeViewResult += onSelectBtn;
            UnityNativeInterop.Instance.ShowNativeView(showSelectButtonConfig);
        }
        else {
            UnityNativeInterop.Instance.HideNativeView(hideFloatConfig);
            UnityNativeInterop.OnNativeViewResult -= onSelectBtn;
            UnityNativeInterop.Instance.HideNativeView(hideSelectButtonConfig);
        }
    }

    bool onFirstTouch(Vector2 pos) {
        // The listener removes itself, so only the first touch ends the hint.
        GameObject.FindObjectOfType<InputProvider>().RemoveDownListener(onFirstTouch);
        showSwipeHelp(false);
        
        showNativeUI(true);

        return false;
    }

    void showSwipeHelp(bool show)
    {
        if (UnityNativeInterop.Instance == null || swipeLeftRightHelpIcon == null)
            return;
        // Recorded so Pause can copy it into willResumeSwipeHelp.
        isShowingSwipeHelp = show;
        swipeLeftRightHelpIcon.SetActive(show);
        if (show)
            UnityNativeInterop.Instance.ShowNativeView(showSwipeHelpConfig);
        else
            UnityNativeInterop.Instance.HideNativeView(hideSwipeHelpConfig);
    }
}


public class JoyTalent
{
    public string id = null;
    public string assetbundle = null;
    public string thumb = null;
    public string uri = null;
    public string header = null;
    public string body = null;

    /// <summary>
    /// All six string fields are required, and the method returns false at the first one missing;
    /// jt is then non-null but only partly filled, and it is null only when node is null.
    /// </summary>
    public static bool FromJSON(JSONNode node, out JoyTalent jt)
    {
        jt = null;
        if (node == null)
            return false;
        jt = new JoyTalent();

        if (!Utils.TryGetString(node["id"], out jt.id))
            return false;
        if (!Utils.TryGetString(node["assetbundle"], out jt.assetbundle))
            return false;
        if (!Utils.TryGetString(node["thumb"], out jt.thumb))
            return false;
        if (!Utils.TryGetString(node["uri"], out jt.uri))
            return false;
        if (!Utils.TryGetString(node["header"], out jt.header))
            return false;
        if (!Utils.TryGetString(node["body"], out jt.body))
            return false;

        return true;
    }
}

[Scene("SceneJoy", ScreenOrientation.Portrait)]
public class SceneJoyManager : IScene, ITrackableEventHandler {
    private static string sceneJoyDataFile = "sceneJoyData.json";

    /// <summary>
    /// Set by the tracking handlers and read in onJSONLoad, which decides whether to show the AR
    /// hint and pause the gallery.
    /// </summary>
    private bool isBeingTracked;
    private TrackableBehaviour mTrackableBehaviour;
    private GameObject mCrosshair;

    private JSONNode showARHelpConfig;
    private JSONNode hideARHelpConfig;

    private JoyGalleryPage mGalleryPage;
    private JoyClipPage mJoyClipPage;

    private IPage mCurrentPage = null;

    [HideInInspector]
    public List<JoyTalent> joyTalents = new List<JoyTalent>();

    [HideInInspector]
    public Dictionary<string, string> mediaAssetPaths = new Dictionary<string, string>();
    [HideInInspector]
    public Dictionary<string, Action<bool>> mediaAssetTempActions = new Dictionary<string, Action<bool>>();

    protected override void doAwake() {
        mGalleryPage = Utils.SafeFindComponent<JoyGalleryPage>("JoyGalleryPage");
        mJoyClipPage = Utils.SafeFindComponent<JoyClipPage>("JoyClipPage");
        mTrackableBehaviour = Utils.SafeFindComponent<TrackableBehaviour>("ARTargetRoot");
        mCrosshair = Utils.SafeFindGameObject("Crosshair");
        showARHelpConfig = UnityNativeInterop.GetNativeViewConfigInstance("help");
        showARHelpConfig["content"]["body"] = "arHintBody";
        hideARHelpConfig = new JSONClass();
        hideARHelpConfig.Add("id", "help");
        
        // Both pages need this reference before any of their IPage methods run.
        mGalleryPage.sceneManager = this;
        mJoyClipPage.sceneManager = this;
    }

    protected override void doStart() {
        // The file is read from the native scene data directory, and onJSONLoad receives the
        // result.
        Utils.ParseJSONFile(Path.Combine(UnityNativeInterop.sceneDataLocalDir, sceneJoyDataFile), this, onJSONLoad);
    }

    void onJSONLoad(bool parsed, JSONNode root) {
        // If parsing fails, nothing else is set up: no pages, no tracking registration and no clip
        // lookups.
        if (!parsed) {
            return;
        }

        // Entries that FromJSON rejects are skipped, so joyTalents holds only complete talents.
        JSONArray jtArray = root["joyTalents"].AsArray;

        foreach (JSONNode node in jtArray) {
            JoyTalent jt;
            if (JoyTalent.FromJSON(node, out jt)) {
                joyTalents.Add(jt);
            }
        }
        
        // activate galley library, but keep it paused
        mGalleryPage.Initialise();
        
        // initialise video player
        mJoyClipPage.Initialise();

        // Register SceneJoyManager with ARTarget
        mTrackableBehaviour.RegisterTrackableEventHandler(this);


        // load the video assets
        foreach (JoyTalent jt in joyTalents) {
            string assetPath = jt.uri;
            // Keyed by the raw uri, which JoyClipPage uses as ClipName. A failed lookup stores a
            // null path and fires any waiting callback with false.
            MAManager.Instance.GetMovieAssetFullPath(assetPath, delegate(bool success, string fullpath) {
                mediaAssetPaths[assetPath] = (success && fullpath != null) ? fullpath : null;
                // The waiting callback fires once and is then cleared, so a later result for the
                // same uri does not run it again.
                if (mediaAssetTempActions.ContainsKey(assetPath) && mediaAssetTempActions[assetPath] != null) {
                    mediaAssetTempActions[assetPath].Invoke(success && fullpath != null);
                    mediaAssetTempActions[assetPath] = null;
                }
            });
        }
        

        // If the target is not tracked yet, the hint is shown and the gallery is activated but
        // paused, so the flow waits until tracking resumes the page.
        displayInstructions(!isBeingTracked);   
        mCurrentPage = mGalleryPage;
        mCurrentPage.Activate();
        if (!isBeingTracked) 
            mCurrentPage.Pause();
    }

    public void onJoyCardSelected(int index) {
        // Keeps the index inside the list; with five talents, 7 becomes 4 and -1 becomes 0.
        index = Mathf.Clamp(index, 0, joyTalents.Count -1 );
        // ClipName must be set before Activate, because Activate looks up its path at once.
        mJoyClipPage.ClipName = joyTalents[index].uri;

        if (mCurrentPage != null) {
            mCurrentPage.Deactivate();
        }
        mCurrentPage = mJoyClipPage;
        mCurrentPage.Activate();
    }

    /// <summary>
    /// Reached on clip end and on a failed path; the gallery's Activate shows the caption again,
    /// since its swipe hint has already been used.
    /// </summary>
    public void onJoyClipEnded() {
        if (mCurrentPage != null) {
            mCurrentPage.Deactivate();
        }
        mCurrentPage = mGalleryPage;
        mCurrentPage.Activate();
    }

    private void displayInstructions(bool show) {
        if (UnityNativeInterop.Instance == null) {
            return;
        }
        if (mCrosshair) {
            mCrosshair.SetActive(show);
        }
        if (show) {
            UnityNativeInterop.Instance.ShowNativeView(showARHelpConfig);
        }
        else {
            UnityNativeInterop.Instance.HideNativeView(hideARHelpConfig);
        }
    }

    public void showError(bool show) {
    }
	
    /// <summary>
    /// If tracking is found before onJSONLoad has run, mCurrentPage is still null and only the flag
    /// is set.
    /// </summary>
    private void OnTrackingFound() {
        isBeingTracked = true;
        displayInstructions(false);
        if (mCurrentPage != null) {
            mCurrentPage.Resume();
        }
    }


    private void OnTrackingLost() {
        isBeingTracked = false;
        if (mCurrentPage != null) {
            // The page pauses before the hint appears, so the gallery's native views are hidden
            // before the AR help is shown.
            mCurrentPage.Pause();
        }
        displayInstructions(true);
    }

    protected override void onSceneUnload() {
    }

    public void OnTrackableStateChanged(
                                    TrackableBehaviour.Status previousStatus,
                                    TrackableBehaviour.Status newStatus) {
        
        // DETECTED, TRACKED and EXTENDED_TRACKED count as found; any other status counts as lost.
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
            OnTrackingFound();
        }
        else {
            OnTrackingLost();
        }
    }


}
