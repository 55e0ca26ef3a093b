/*
 * Runs the seat-reading scene: Vuforia text recognition writes each detected word into the
 * RecoResult UI text. A screen-centred detection rectangle (the loupe) covers the whole screen on
 * phones and the middle half of each dimension on tablets. It is computed in doStart, applied when
 * the text tracker reports OnInitialized, and applied again from Update after the video background
 * reports a config change.
 */
using UnityEngine;
using uninterop;
using SimpleJSON;
using Vuforia;
using UnityEngine.UI;

[Scene("sceneSeat", ScreenOrientation.LandscapeLeft)]
public class SceneSeatManager : IScene, ITextRecoEventHandler, IVideoBackgroundEventHandler
{
    private TextRecoBehaviour mTextRecoBehaviour = null;
    private VuforiaBehaviour mVuforiaBehaviour = null;

    // Keep track of whether using a tablet, for NUX purposes, as tablets
    // automatically have a wider camera aperture 
    // NOTE: Assumes screen width/height < 16/9 (i.e. non-widescreen)
    private bool mIsTablet = false;

    // The ratio of the loupe width and height relative to the camera viewport
    private float mLoupeWidth = 1.0f;
    private float mLoupeHeight = 1.0f;

    // Text reco region of interest and set at initialization time
    private Rect mTrackingRect = new Rect(0, 0, 1, 1);
    private Rect mDetectionRect = new Rect(0, 0, 1, 1);

    /// <summary>
    /// Gates Update, so region changes are only pushed after OnInitialized has run.
    /// </summary>
    private bool mIsInitialized = false;

    // Tracks whether we need to refresh the text tracking rectangle because of 
    // changes in video background (and therefore viewport) size and/or orientation
    private bool mVideoBackgroundChanged = false;

    private bool isBeingTracked;

    #region ITextRecoEventHandler_IMPLEMENTATION

    /// <summary>
    /// Recomputes the loupe and sets the region of interest once recognition is ready. The scene is
    /// marked initialized even when no TextTracker is found, so a later background change lets
    /// Update try again.
    /// </summary>
    public void OnInitialized()
    {
        TextTracker textTracker = TrackerManager.Instance.GetTracker<TextTracker>();
        if (textTracker != null)
        {
            CalculateLoupeRegion();

            // We can set our preferred tracking window, so we chose 
            // to set it as big as possible to allow for a large 
            // variety of camera aspect ratios
            textTracker.SetRegionOfInterest(mDetectionRect, mDetectionRect);
            Debug.Log("TextRecognition initialized");
        }

        mIsInitialized = true;
    }

    public void OnWordDetected(WordResult wordResult)
    {
        // Overwrites the RecoResult text each time, so only the most recent word is shown.
        GameObject.Find("RecoResult").GetComponent<Text>().text = wordResult.Word.StringValue;

        Debug.Log("Text: New word: " + wordResult.Word.StringValue + "(" + wordResult.Word.ID + ")");
    }


    /// <summary>
    /// A lost word leaves the last detected text on screen.
    /// </summary>
    public void OnWordLost(Word word)
    {
    }
    #endregion // ITextRecoEventHandler_IMPLEMENTATION

    // This function needs to be called by the VuforiaBehaviour in order to confirm that
    // the video background has changed
    public void OnVideoBackgroundConfigChanged()
    {
        // Only raises a flag; the region is recomputed on the next Update, and only once
        // initialization has happened.
        mVideoBackgroundChanged = true;
    }

    protected override ScreenOrientation GetSceneOrientation()
    {
        // Matches the LandscapeLeft orientation given in the Scene attribute.
        return ScreenOrientation.LandscapeLeft;
    }

    protected override void doAwake()
    {
        // Find game objects
        mTextRecoBehaviour = Utils.SafeFindComponent<TextRecoBehaviour>("TextRecognition");
        mVuforiaBehaviour = FindObjectOfType<VuforiaBehaviour>();

        // Determine whether or running on a tablet (like iPad)
        mIsTablet = Utils.IsTablet();
    }

    protected override void doStart()
    {
        // if running in the editor assume the device is a mobile Phone
        if (VuforiaRuntimeUtilities.IsPlayMode())
        {
            mIsTablet = false;
        }

        // Tablets get a 0.5 ratio in each dimension; phones keep 1.0, so the loupe fills the
        // screen.
        if (mIsTablet)
        {
            mLoupeWidth = 0.5f;
            mLoupeHeight = 0.5f;
        }

        // Set the initial text reco rectangles
        CalculateLoupeRegion();

        // Register our SceneSeatManager instance as an event handler for text reco
        // events (to be notified when the recognition is initialized and when
        // words are detected)
        if (mTextRecoBehaviour)
        {
            mTextRecoBehaviour.RegisterTextRecoEventHandler(this);
        }

        // Register our SceneSeatManager instance as an event handler for background 
        // video configuration events (to be notified when the configuration changes,
        // so we can adjust the text tracking window)
        if (mVuforiaBehaviour)
        {
            mVuforiaBehaviour.RegisterVideoBgEventHandler(this);
        }
    }


    protected override void onSceneUnload()
    {
    }

    // Called every frame.
    // Check whether the screen size or orientation has changed
    private void Update()
    {
        // The flag is cleared even when no TextTracker is found, so one config change triggers at
        // most one refresh attempt.
        if (mIsInitialized && mVideoBackgroundChanged)
        {
            TextTracker textTracker = TrackerManager.Instance.GetTracker<TextTracker>();
            if (textTracker != null)
            {
                CalculateLoupeRegion();

                // We can set our preferred tracking window, so we chose 
                // to set it as big as possible to allow for a large 
                // variety of camera aspect ratios
                textTracker.SetRegionOfInterest(mDetectionRect, mDetectionRect);
                Debug.Log("TextRecognition region set");
            }

            mVideoBackgroundChanged = false;
        }
    }

    /// <summary>
    /// Centres a box that is mLoupeWidth by mLoupeHeight of the screen, in pixels. On a 2048 x 1536
    /// screen with 0.5 ratios it is 1024 x 768 at x = (2048 - 1024) * 0.5 = 512 and y = 384; with
    /// 1.0 ratios it is the full screen at (0, 0). Only mDetectionRect is written here.
    /// </summary>
    private void CalculateLoupeRegion()
    {
        float loupeWidth = mLoupeWidth * Screen.width;
        float loupeHeight = mLoupeHeight * Screen.height;

        float loupeBoxX = (Screen.width - loupeWidth) * 0.5f;
        float loupeBoxY = (Screen.height - loupeHeight) * 0.5f;

        // Display NUX window within which user must fit target text
        mDetectionRect = new Rect(loupeBoxX, loupeBoxY, loupeWidth, loupeHeight);
    }
}
