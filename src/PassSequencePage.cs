/*
 * Plays a pass-training video and stops it at cue points so the user can swipe to play a ball
 * animation. Initialise resolves the video's local path through MAManager; Activate then loads the
 * video into the media player, either at once if the path is ready or as soon as loading finishes.
 * While running, Update polls the seek position, and at each cue it pauses the video, shows the
 * ball and the swipe hint, and waits. A finished swipe plays the pass animation and resumes the
 * video, and the end of the animation returns to polling. Player, recognizer and football handlers
 * are added for one step and removed in the next, and PassState records the active step so Pause,
 * Resume and Deactivate can undo or restore it.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

using uninterop;
using abl;

public class PassSequencePage : MonoBehaviour, IPage {

	//---------------------------------------------------------------------------
	#region sequence events
	public delegate void OnSequenceLoadedDelegate(object sender);
	/// <summary>
	/// Raised once the media path has been resolved and the page is ready to start.
	/// </summary>
	public event OnSequenceLoadedDelegate OnSequenceLoadedEvent;

	public delegate void OnSequenceErrorDelegate(object sender, string error);
	/// <summary>
	/// Raised with "Network Error" when the media path cannot be resolved; the page then stays
	/// NOT_READY.
	/// </summary>
	public event OnSequenceErrorDelegate OnSequenceErrorEvent;

	public delegate void OnSequenceStartDelegate(object sender);
	/// <summary>
	/// Raised from onReady each time a run begins, before playback starts.
	/// </summary>
	public event OnSequenceStartDelegate OnSequenceStartEvent;

	public delegate void OnSequenceEndDelegate(object sender);
	/// <summary>
	/// Raised when the video reaches its end, after the page is back in READY.
	/// </summary>
	public event OnSequenceEndDelegate OnSequenceEndEvent;
	#endregion

	//----------------------------------------------------------------------------
	#region SequenceParams
	public struct PassSequenceParams
	{
		public string mediaAssetName;
		/// <summary>
		/// Seek positions, in the media player's own units, at which the video stops for a swipe;
		/// they are checked one at a time in list order.
		/// </summary>
		public List<int> cues;
		public int cueShift;
		/// <summary>
		/// A position at or beyond this value never triggers a cue, even when one is due.
		/// </summary>
		public int cueSafeguard;
		/// <summary>
		/// One direction per pass, used in order by each cue and swipe, so the list needs at least
		/// as many entries as cues.
		/// </summary>
		public List<FootballController.BallDirection> directionSequence;
		public FootballController.BallType ballType;
		public string swipeHintBody;
	}

	[HideInInspector]
	public void SetParams(PassSequenceParams sequenceParams)
	{
		// Parameters are fixed once Initialise has run; later calls are logged and dropped.
		if( initializeCalled)
		{
			Debug.LogWarning("Set params after initialization not allowed.");
			return;
		}

		mParams = sequenceParams;
	}

	private PassSequenceParams mParams;
	#endregion

	//---------------------------------------------------------------------------
	#region State machine
	private enum PassState {
		/// <summary>
		/// NOT_READY until the media path is resolved, READY between runs, RUNNING while cues are
		/// polled, WAITING_FOR_BALL while stopped for a swipe, and BALL_ANIMATION while the pass
		/// plays.
		/// </summary>
		NOT_READY,		
		READY,
		RUNNING,
		WAITING_FOR_BALL,
		BALL_ANIMATION,
		WAITING_FOR_RESET
	};

	private string mediaAssetLocalPath;	
	private Renderer mVideoPlane;
	private MediaPlayerCtrl mMediaPlayer;
	private Coroutine mWaitCoroutine;
	private PassState mState = PassState.NOT_READY;

	private bool initializeCalled = false;
	private bool startRequested = false;
	/// <summary>
	/// Read by onReady, so a run that becomes ready during a pause does not start playing.
	/// </summary>
	private bool isPaused = false;
	
	/// <summary>
	/// Index of the next cue to check, or -1 once every cue of the run has fired.
	/// </summary>
	private int mNextCueIndex;
	#endregion

	//---------------------------------------------------------------------------
	#region Swipe gesture
	private SwipeRecognizer mSwipeRecognizer;
	#endregion

	//---------------------------------------------------------------------------
	#region animation related
	private FootballController mFootballController;
	/// <summary>
	/// Index into directionSequence for the next pass; each completed swipe advances it.
	/// </summary>
	private int mNextBallDirection;
    private JSONNode showSwipeUpHelpConfig;
    private JSONNode hideSwipeUpHelpConfig;
    private GameObject swipeUpHelpIcon;
	#endregion

    //---------------------------------------------------------------------------
    #region Unity part
    void Awake()
	{
		mVideoPlane = Utils.SafeFindComponent<Renderer>("VideoPlane");
		mMediaPlayer = Utils.SafeFindComponent<MediaPlayerCtrl>("VideoPlane");
		mSwipeRecognizer = Utils.SafeFindComponent<SwipeRecognizer>("FingerGestures");
		mFootballController = Utils.SafeFindComponent<FootballController>("football");

		swipeUpHelpIcon = Utils.SafeFindGameObject ("SwipeUpHelpIcon");
		showSwipeUpHelpConfig = UnityNativeInterop.GetNativeViewConfigInstance ("float");
		showSwipeUpHelpConfig ["content"] ["header"] = "swipeHintHeader";
		// Initialise overwrites this body with mParams.swipeHintBody.
		showSwipeUpHelpConfig["content"]["body"] = "swipeHintPassBody";
		hideSwipeUpHelpConfig = new JSONClass();
		hideSwipeUpHelpConfig["id"] = "float";
    }

	// Use this for initialization
	void Start()
	{
		// The video plane and swipe input stay off until a run is ready or a cue is reached.
		mVideoPlane.enabled = false;
		mSwipeRecognizer.enabled = false;

		swipeUpHelpIcon.SetActive (false);
	}
	
	// Update is called once per frame
	void Update()
	{
        // let's strategically use this instead of a callback event...
		if (mState == PassState.RUNNING)
		{
			if( mNextCueIndex >= 0)
			{
				// Example: with cues [3000, 8000] and cueSafeguard 20000, cue 0 fires at position
				// 3100 and the index becomes 1. Cue 1 fires at 8050 and the index becomes -1, so
				// no more checks happen in this run. A position of 20000 or more never fires a
				// cue.
				int currentPosition = mMediaPlayer.GetSeekPosition();

				if(currentPosition>= mParams.cues[mNextCueIndex] && currentPosition < mParams.cueSafeguard)
				{
					mState = PassState.WAITING_FOR_BALL;

					// The video is held at the cue until onSwipe resumes it.
					mMediaPlayer.Pause();

					mFootballController.ResetPassAnimation();
					mFootballController.Show(true, mParams.directionSequence[mNextBallDirection] );

					doShowInstructions(true);
					mSwipeRecognizer.enabled = true;

					// Added for each cue and removed by onSwipe when the swipe ends.
					mSwipeRecognizer.OnGesture += onSwipe;


					mNextCueIndex ++;
					if( mNextCueIndex >= mParams.cues.Count)
					{
						mNextCueIndex = -1;
					}
				}
			}
		}
	}


	#endregion

    public void Initialise()
    {
		if( initializeCalled)
		{
			Debug.LogWarning("Multiple initializations not allowed.");
			return;
		}

        // The hint body comes from the params, so SetParams has to be called before Initialise.
        showSwipeUpHelpConfig["content"]["body"] = mParams.swipeHintBody;
   
		initializeCalled = true;
		doLoad();



    }

    public void Activate()
    {
		// Before loading finishes, the start is remembered and doLoad's callback carries it out;
		// in any state other than NOT_READY or READY the call has no effect.
		if( mState == PassState.NOT_READY)
		{
			startRequested = true; 
		}else if( mState == PassState.READY)
		{
			doStart();
		}
    }

    public void Deactivate()
    {
		startRequested = false;
		
		// Before loading there is nothing to undo; otherwise every run state returns to READY so
		// the next Activate can start again.
		if( mState != PassState.NOT_READY)
		{
			mFootballController.Show(false, FootballController.BallDirection.BALL_CENTER);	
			mMediaPlayer.Stop();			
			// Hidden with playback stopped; onReady shows it again on the next run.
			mVideoPlane.enabled = false;
			doShowInstructions(false);
			// A run left mid-way drops its swipe, ball and player handlers, so nothing of it
			// reaches the page after this.
			mSwipeRecognizer.enabled = false;
			mSwipeRecognizer.OnGesture -= onSwipe;
			mFootballController.OnAnimationEnd -= onFootballAnimationEnd;
			mMediaPlayer.OnReady -= onReady;
			mMediaPlayer.OnEnd -= onEnd;
			mState = PassState.READY;	
		}	

    }

    public void Pause()
    {
		// Set even when no state below matches, so a run that becomes ready during the pause waits
		// for Resume.
		isPaused = true;

		if( mState == PassState.RUNNING)
		{
			mMediaPlayer.Pause();
			
			if( mVideoPlane != null)
			{
				mVideoPlane.enabled = false;
			}			
		}else if( mState == PassState.WAITING_FOR_BALL)
		{
			mVideoPlane.enabled = false;
			mFootballController.Show(false, FootballController.BallDirection.BALL_CENTER);
			doShowInstructions(false);
			mSwipeRecognizer.enabled = false;
		}else if( mState == PassState.WAITING_FOR_RESET)
		{
			mVideoPlane.enabled = false;
			if( mWaitCoroutine != null)
			{
				StopCoroutine(mWaitCoroutine);
			}
		}else if( mState == PassState.BALL_ANIMATION)
		{
			// The pass animation and the video are paused together here and resumed together in
			// Resume.
			mFootballController.Show(false, FootballController.BallDirection.BALL_CENTER);
			mFootballController.PausePassAnimation();
			mMediaPlayer.Pause();			
			mVideoPlane.enabled = false;
		}
    }

    public void Resume()
    {
		isPaused = false;

		if( mState == PassState.RUNNING)
		{
			mMediaPlayer.Play();
			mVideoPlane.enabled = true;
		}else if( mState == PassState.WAITING_FOR_BALL)
		{
			mVideoPlane.enabled = true;
			// Ball is restored at the direction of the pass about to be played, as at the cue.
			mFootballController.Show(true, mParams.directionSequence[mNextBallDirection]);
			doShowInstructions(true);
			mSwipeRecognizer.enabled = true;
		}else if( mState == PassState.WAITING_FOR_RESET)
		{
			// Restarts the run by loading the video again.
			mState = PassState.READY;
			doStart();
		}else if( mState == PassState.BALL_ANIMATION)
		{
			mFootballController.Show(true, FootballController.BallDirection.BALL_CENTER);
			mFootballController.ResumePassAnimation();
			mMediaPlayer.Play();			
			mVideoPlane.enabled = true;
		}
    }

	//---------------------------------------------------------------------------
	// internal methods

	void doLoad()
	{
        Singleton<MAManager>.Instance.GetMovieAssetFullPath(mParams.mediaAssetName, (bool success, string fullpath) =>
		{
            // A failed or null path leaves the state NOT_READY, so Activate keeps only recording
            // start requests.
            if( success && fullpath != null)
            {
                mediaAssetLocalPath = fullpath;
                mState = PassState.READY;
                if (OnSequenceLoadedEvent != null)
                {
                    OnSequenceLoadedEvent(this);
                }

                if (startRequested)
                {
                    doStart();
                }
            }
            else
            {
                if (OnSequenceErrorEvent != null)
                {
                    OnSequenceErrorEvent(this, "Network Error");
                }
            }
            
		});
	}

	#region media player events
	void onEnd()
	{
		// One-shot: onReady adds this handler for each run.
		mMediaPlayer.OnEnd -= onEnd;

		mMediaPlayer.Stop();
		mMediaPlayer.SeekTo(0);

		doShowInstructions(false);

		mFootballController.Show(false, FootballController.BallDirection.BALL_CENTER);

		mVideoPlane.enabled = false;

		mState = PassState.READY;

		if (OnSequenceEndEvent != null)
		{
			OnSequenceEndEvent(this);
		}
	}
	#endregion
	
	#region gesture event
	void onSwipe(SwipeGesture gesture)
	{	
		// Only a completed swipe counts; other gesture states are ignored and the wait goes on.
		if( gesture.State == GestureRecognitionState.Ended)
		{
			mSwipeRecognizer.enabled = false;
			mSwipeRecognizer.OnGesture -= onSwipe;

			doShowInstructions(false);
	
			//trigger football showtime
			mFootballController.OnAnimationEnd += onFootballAnimationEnd;
			// Plays the pass for the current direction, then moves on to the next one.
			mFootballController.PlayPassAnimation(mParams.directionSequence[mNextBallDirection]);
			mNextBallDirection ++;

			// The video runs during the animation; Update skips cue checks until
			// onFootballAnimationEnd sets RUNNING again.
			mMediaPlayer.Play();

			mState = PassState.BALL_ANIMATION;
		}
	}
	#endregion
	
	#region football animation

	void onFootballAnimationEnd()
	{
		mFootballController.OnAnimationEnd -= onFootballAnimationEnd;
		mFootballController.ResetPassAnimation();
		mFootballController.Show(false, FootballController.BallDirection.BALL_CENTER);

		// Back to RUNNING so Update resumes checking for the next cue.
		mState = PassState.RUNNING;
	}
	#endregion
	
	#region media player events
	void onReady()
	{
		// One-shot: doStart adds this handler before each Load.
		mMediaPlayer.OnReady -= onReady;

		doShowInstructions(false);

		mFootballController.ResetPassAnimation();
		mFootballController.SetBallType(mParams.ballType);
		mFootballController.Show(false, FootballController.BallDirection.BALL_CENTER);

		// Each run starts from the first cue and the first direction.
		mNextCueIndex = 0;
		mNextBallDirection = 0;

		mMediaPlayer.SeekTo(0);
		mMediaPlayer.OnEnd += onEnd;
		mState = PassState.RUNNING;

		if( OnSequenceStartEvent != null)
		{
			OnSequenceStartEvent(this);
		}

		// If paused, the state is still RUNNING, so Resume starts playback and shows the plane.
		if( !isPaused)
		{
			mMediaPlayer.Play();
			mVideoPlane.enabled =true;
		}
	}
	#endregion
	
	void doStart()
	{
		// Only READY starts a run; a start in NOT_READY goes through startRequested instead.
		if( mState != PassState.READY)
		{
			Debug.Log("Warning: attemp to start when not ready.");
			return;
		}

		startRequested = false;
		
		// Subscribing before Load puts onReady in place whenever the player reports ready.
		mMediaPlayer.OnReady += onReady;
		mMediaPlayer.Load(mediaAssetLocalPath);
	}

	void doShowInstructions(bool show)
	{
        // The icon is optional; the native hint view is shown or hidden either way.
        if(swipeUpHelpIcon) {
			swipeUpHelpIcon.SetActive(show);
		}
		if(show) {
			Singleton<UnityNativeInterop>.Instance.ShowNativeView(showSwipeUpHelpConfig);
		} else {
			Singleton<UnityNativeInterop>.Instance.HideNativeView(hideSwipeUpHelpConfig);
		}
	}
}
