/*
 * Runs the pass mini-game scene. A gallery page lists two pass talents, and picking one hands
 * control to the matching PassSequencePage, which plays its video and swipe cues and returns to
 * the gallery when the sequence ends. doAwake finds the pages, the AR target and the crosshair,
 * builds the native help-view configs and the talent list, and registers for Vuforia tracking
 * changes. doStart wires the page events, gives each page its parameters and activates the
 * gallery. Tracking state then drives mCurrentPage: losing the target pauses it and shows the help
 * view and crosshair, and finding it resumes the page and hides them.
 */
using UnityEngine;
using System.Collections. Generic;
using uninterop;
using SimpleJSON;
using Vuforia;

/// <summary>
/// Vuforia can call OnTrackableStateChanged as soon as doAwake registers this handler, before
/// doStart has set mCurrentPage; the null checks on mCurrentPage cover those early calls.
/// </summary>
[Scene("scenePass", ScreenOrientation.Portrait)]
public class ScenePassManager : IScene, ITrackableEventHandler
{
    //	A flag to track the state of tracking the ARTarget.  isBeingTracked transitions from false 
    //	to true during OnTrackingFound, and from true to false during OnTrackingLost()
    private bool isBeingTracked;

    // Game Objects and variables
    private TrackableBehaviour mTrackableBehaviour;
    private GameObject mCrosshair;

    // Native code flows
    private JSONNode showARHelpConfig;
    /// <summary>
    /// Carries only an id of "help", the same name the show template is fetched with in doAwake, so
    /// hiding and showing address one native view.
    /// </summary>
    private JSONNode hideARHelpConfig;

    // UI pages
    private PassGalleryPage mPassGalleryPage;
    /// <summary>
    /// Always the gallery or one of the two sequence pages once doStart has run; tracking events
    /// pause and resume whichever page this is.
    /// </summary>
    private IPage mCurrentPage;

    // Gameplay pages
    private PassSequencePage[] mPassSequencePage = new PassSequencePage[2];

    // Passes
    private List<PassTalent> mPassTalents = new List<PassTalent>();

    /// <summary>
    /// The values are used as indices into mPassTalents in doStart, so PT_SOLO (0) selects the
    /// first talent added and PT_SHAQIRI (1) the second.
    /// </summary>
    private enum PassTalentIndex
    {
        PT_SOLO,
        PT_SHAQIRI
    }

    protected override void doAwake()
    {
        // Find game objects
        mPassSequencePage[0] = Utils.SafeFindComponent<PassSequencePage>("PassSequencePageSolo");
        mPassSequencePage[1] = Utils.SafeFindComponent<PassSequencePage>("PassSequencePageShaqiri");
        mPassGalleryPage = Utils.SafeFindComponent<PassGalleryPage>("PassGalleryPage");

        // Find Vuforia ImageTarget
        mTrackableBehaviour = Utils.SafeFindComponent<TrackableBehaviour>("ARTargetRoot");

        // Find crosshair
        mCrosshair = Utils.SafeFindGameObject("Crosshair");

        // Load templates from native code
        showARHelpConfig = UnityNativeInterop.GetNativeViewConfigInstance("help");
        // Replaces the help view's body with the arHintBody key before the view is ever shown.
        showARHelpConfig["content"]["body"] = "arHintBody";

        hideARHelpConfig = new JSONClass();
        hideARHelpConfig.Add("id", "help");


        PassSequencePage.PassSequenceParams passSequenceSolo = new PassSequencePage.PassSequenceParams();
        PassSequencePage.PassSequenceParams passSequenceShaqiri = new PassSequencePage.PassSequenceParams();

        // At 25 frames per second, ms_per_frame = 1000 / 25 = 40; it turns frame offsets into
        // milliseconds for the cues below.
        int frames_to_ms_conversion = 25;
        int ms_per_frame = 1000 / frames_to_ms_conversion;

        // Solo
        passSequenceSolo.mediaAssetName = "hopesolo.mp4";
        passSequenceSolo.swipeHintBody = "swipeHintPassBodySolo";
        passSequenceSolo.cueShift = 2;
        passSequenceSolo.cues = new List<int>();
        // Each cue is a whole-second mark plus a frame offset, pushed later by cueShift frames:
        // 12000 + (12 + 2) * 40 = 12560 ms, then 18000 + 25 * 40 = 19000 and 24000 + 5 * 40 =
        // 24200.
        passSequenceSolo.cues.Add(12000 + (12 + passSequenceSolo.cueShift) * ms_per_frame);
        passSequenceSolo.cues.Add(18000 + (23 + passSequenceSolo.cueShift) * ms_per_frame);
        passSequenceSolo.cues.Add(24000 + (3 + passSequenceSolo.cueShift) * ms_per_frame);
        passSequenceSolo.cueSafeguard = 30000;
        passSequenceSolo.ballType = FootballController.BallType.BALL_HOPE;
        // Lists as many directions as there are cues (three here); the other sequence likewise
        // pairs one cue with one direction.
        passSequenceSolo.directionSequence = new List<FootballController.BallDirection>() {
            FootballController.BallDirection.BALL_LEFT,
            FootballController.BallDirection.BALL_CENTER_RIGHT,
            FootballController.BallDirection.BALL_CENTER_LEFT
        };

        // Shaqiri
        passSequenceShaqiri.mediaAssetName = "shaqiri.mp4";
        passSequenceShaqiri.swipeHintBody = "swipeHintPassBodyShaqiri";
        passSequenceShaqiri.cueShift = 2;
        passSequenceShaqiri.cues = new List<int>();
        // The only cue of this sequence: 8000 + (1 + 2) * 40 = 8120 ms.
        passSequenceShaqiri.cues.Add(8000 + (1 + passSequenceShaqiri.cueShift) * ms_per_frame);
        passSequenceShaqiri.cueSafeguard = 45000;
        passSequenceShaqiri.ballType = FootballController.BallType.BALL_SHAQIRI;
        passSequenceShaqiri.directionSequence = new List<FootballController.BallDirection>() {
            FootballController.BallDirection.BALL_CENTER
        };

        // Create passes
        mPassTalents.Add(new PassTalent
        {
            id = "0",
            assetbundle = "passbundle",
            thumb = "shaqiri-card",
            uri = passSequenceShaqiri.mediaAssetName,
            sequenceParams = passSequenceShaqiri,
            header = "scenePassTalentTitleShaqiri"
        });
        // List order matters: the first entry (id "0") and the second (id "1") are read by index
        // through PassTalentIndex in doStart and matched by id in handleGalleryItemSelected.
        mPassTalents.Add(new PassTalent
        {
            id = "1",
            assetbundle = "passbundle",
            thumb = "hopesolo-card",
            uri = passSequenceSolo.mediaAssetName,
            sequenceParams = passSequenceSolo,
            header = "scenePassTalentTitleSolo"
        });

        // Register for tracking status changes
        mTrackableBehaviour.RegisterTrackableEventHandler(this);
    }

    /// <summary>
    /// The activity indicator stays on until the first load or error event from any of the three
    /// pages reaches handleLoad or handleLoadError.
    /// </summary>
    protected override void doStart()
    {
        // Start network activity indicator
        Singleton<UnityNativeInterop>.Instance.ShowActivityIndicator(true);

        // Register load and error handlers
        mPassSequencePage[0].OnSequenceLoadedEvent += handleLoad;
        mPassSequencePage[0].OnSequenceErrorEvent += handleLoadError;

        mPassSequencePage[1].OnSequenceLoadedEvent += handleLoad;
        mPassSequencePage[1].OnSequenceErrorEvent += handleLoadError;

        mPassGalleryPage.OnGalleryLoadedEvent += handleLoad;
        mPassGalleryPage.OnGalleryErrorEvent += handleLoadError;

        // Register for exit sequence/gallery selection events
        mPassSequencePage[0].OnSequenceEndEvent += handleSequenceEnd;
        mPassSequencePage[1].OnSequenceEndEvent += handleSequenceEnd;
        mPassGalleryPage.OnGalleryItemSelectedEvent += handleGalleryItemSelected;

        // Setup the sequences
        mPassSequencePage[0].SetParams(mPassTalents[(int)PassTalentIndex.PT_SOLO].sequenceParams);
        // Sequence pages and talents line up by index: mPassSequencePage[0] receives the params of
        // mPassTalents[0] (id "0") and [1] receives id "1". handleGalleryItemSelected uses the
        // same pairing.
        mPassSequencePage[1].SetParams(mPassTalents[(int)PassTalentIndex.PT_SHAQIRI].sequenceParams);
        mPassGalleryPage.PassTalents = mPassTalents;
        // Each Initialise call comes after its page's data has been assigned through PassTalents
        // or SetParams.
        mPassGalleryPage.Initialise();
        mPassSequencePage[0].Initialise();
        mPassSequencePage[1].Initialise();

        // Show AR instructions if the Target isn't immediately found
        displayInstructions(!isBeingTracked);

        // Setup initial UI page
        mCurrentPage = mPassGalleryPage;
        // The gallery is always the first page. It is activated even without tracking and then
        // paused straight away if the target hasn't been found yet; OnTrackingFound resumes it
        // later.
        mCurrentPage.Activate();

        if (!isBeingTracked)
        {
            mCurrentPage.Pause();
        }
    }

    /// <summary>
    /// Shared by the load events of all three pages: the first one to fire hides the indicator, and
    /// later ones repeat the same call.
    /// </summary>
    private void handleLoad(object sender)
    {
        // Stop network activity indicator
        Singleton<UnityNativeInterop>.Instance.ShowActivityIndicator(false);
    }

    /// <summary>
    /// A load failure from any page hides the indicator and shows the fatal native error
    /// "ar_network_error_msg"; msg itself is not shown.
    /// </summary>
    private void handleLoadError(object sender, string msg)
    {
        // Stop network activity indicator
        Singleton<UnityNativeInterop>.Instance.ShowActivityIndicator(false);

        UnityNativeInterop.ShowNativeErrorMessage("ar_network_error_msg", UnityNativeInterop.ErrorLevel.ERROR_FATAL);
    }

    /// <summary>
    /// Every sequence end returns to the gallery, whichever page sent it.
    /// </summary>
    private void handleSequenceEnd(object sender)
    {
        if (mCurrentPage != null)
        {
            mCurrentPage.Deactivate();
        }
        mCurrentPage = mPassGalleryPage;
        if (mCurrentPage != null)
        {
            mCurrentPage.Activate();
        }
    }

    private void handleGalleryItemSelected(object sender, PassTalent selected)
    {
        if (mCurrentPage != null)
        {
            mCurrentPage.Deactivate();            
        }

        // Routes by talent id: "0" goes to mPassSequencePage[0] and "1" to [1]. Any other id
        // leaves mCurrentPage unchanged, so the page just deactivated is activated again.
        if (selected.id == "0")
        {
            mCurrentPage = mPassSequencePage[0];
        }
        else if (selected.id == "1")
        {
            mCurrentPage = mPassSequencePage[1];
        }

        if (mCurrentPage != null)
        {
            mCurrentPage.Activate();
        }
    }

    private void displayInstructions(bool show)
    {
        // Check the object exists - if people go back to the menu whilst instructions are visible
        // then they may be destroyed already
        if (Singleton<UnityNativeInterop>.Instance == null)
        {
            return;
        }

        // The crosshair and the native help view always switch together.
        if (mCrosshair)
        {
            mCrosshair.SetActive(show);
        }
        if (show)
        {
            Singleton<UnityNativeInterop>.Instance.ShowNativeView(showARHelpConfig);
        }
        else
        {
            Singleton<UnityNativeInterop>.Instance.HideNativeView(hideARHelpConfig);
        }
    }

    // Called from OnTrackableStateChanged in which this class is registered as a EventHandler
    // To know about Vuforia tracking events
    private void OnTrackingFound()
    {
        // Set before any UI work, so if doStart runs after this it sees the target as already
        // tracked and skips hiding-then-showing the help and the initial pause.
        isBeingTracked = true;

        // Let the player know they've found the ARTarget - hide the ARHelp text box so it
        // does not confuse them further
        displayInstructions(false);

        if (mCurrentPage != null)
        {
            mCurrentPage.Resume();
        }
    }

    // Called from OnTrackableStateChanged in which this class is registered as a EventHandler
    // To know about Vuforia tracking events
    private void OnTrackingLost()
    {
        // Cleared first, so a doStart that runs later shows the instructions and pauses the
        // gallery.
        isBeingTracked = false;

        if (mCurrentPage != null)
        {
            mCurrentPage.Pause();
        }

        // The ARTarget isn't being tracked, remind the player they should still be looking for it
        displayInstructions(true);
    }


    /// <summary>
    /// Removes every handler doStart added, so page events raised after unload no longer call into
    /// this manager.
    /// </summary>
    protected override void onSceneUnload()
    {
        // PassSequencePage may not exist if user backs out of scene before it loads
        if (mPassSequencePage[0] != null && mPassSequencePage[1] != null && mPassGalleryPage != null)
        {
            mPassSequencePage[0].OnSequenceLoadedEvent -= handleLoad;
            mPassSequencePage[0].OnSequenceErrorEvent -= handleLoadError;

            mPassSequencePage[1].OnSequenceLoadedEvent -= handleLoad;
            mPassSequencePage[1].OnSequenceErrorEvent -= handleLoadError;

            mPassGalleryPage.OnGalleryLoadedEvent -= handleLoad;
            mPassGalleryPage.OnGalleryErrorEvent -= handleLoadError;

            mPassSequencePage[0].OnSequenceEndEvent -= handleSequenceEnd;
            mPassSequencePage[1].OnSequenceEndEvent -= handleSequenceEnd;
            mPassGalleryPage.OnGalleryItemSelectedEvent -= handleGalleryItemSelected;
        }
    }

    #region IMPLEMENTATION OF ITrackableEventHandler
    public void OnTrackableStateChanged(
                                    TrackableBehaviour.Status previousStatus,
                                    TrackableBehaviour.Status newStatus)
    {
        // DETECTED, TRACKED and EXTENDED_TRACKED count as found, and every other status counts as
        // lost. A repeated status runs the same branch again, so Resume or Pause can be called
        // several times in a row.
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            OnTrackingFound();
        }
        else
        {
            OnTrackingLost();
        }
    }
    #endregion
}
