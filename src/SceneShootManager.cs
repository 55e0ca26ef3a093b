/*
 * Runs the ball-kicking AR scene. doAwake finds the scene objects and prepares the native view
 * configs, doStart begins the JSON load, and onJSONLoad fills ballsData, registers the tracking
 * and virtual-button handlers and requests the environment prefab. The game controller and audio
 * manager are loaded only once that prefab arrives, and shooting is enabled then only if the
 * target is already tracked. After that, tracking changes switch shooting on or off and swap AR
 * help for swipe help, while GameController's kick start and end events show and hide the ball
 * info view.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Vuforia;
using uninterop;
using abl;

[SceneAttribute("sceneShoot", ScreenOrientation.Portrait)]
public class SceneShootManager: IScene, ITrackableEventHandler, IVirtualButtonEventHandler {

	private static string sceneShootDataFile = "sceneShootData.json";
	/// <summary>
	/// Public and static because ShootAudioManager loads the ball sounds from this same bundle.
	/// </summary>
	public static string shootAssetBundleName = "shootbundle";
	private string shootAssetRootName = "ShootEnvironmentContainer";
   
    private bool isBeingTracked;
    private TrackableBehaviour mTrackableBehaviour;

	[HideInInspector]
	public Dictionary<string, BallData> ballsData = new Dictionary<string, BallData> ();
	
	//swipe up help
	private JSONNode showSwipeUpHelpConfig;
	private JSONNode hideSwipeUpHelpConfig;
	private JSONNode showARHelpConfig;
	private JSONNode hideARHelpConfig;
	GameObject swipeUpHelpIcon;
	GameObject arHelpIcon;
	/// <summary>
	/// Set whenever AR help has replaced the swipe help, so the next found status brings the swipe
	/// help back instead of hiding all help.
	/// </summary>
	bool shouldShowSwipeHelp;
	
	private JSONNode showBallInfoConfig;
	private JSONNode hideBallInfoConfig;

	private GameObject shootAssetContainer;
	private GameObject shootAssetRoot;

	/// <summary>
	/// Picks which help icon and matching native view showHelp shows; HELP_NONE hides both.
	/// </summary>
	enum HelpType
	{
		HELP_AR,
		HELP_SWIPEUP,
		HELP_NONE
	}

	GameController mShootController;
	private VirtualButtonBehaviour mKickVB;

	protected override void doAwake () {
		mTrackableBehaviour = Utils.SafeFindComponent<TrackableBehaviour>("ARTargetRoot");
		mShootController = Utils.SafeFindComponent<GameController>("GameController");
		mKickVB = Utils.SafeFindComponent<VirtualButtonBehaviour>("KickVirtualButton");

		swipeUpHelpIcon = Utils.SafeFindGameObject("SwipeUpHelpIcon");
		arHelpIcon = Utils.SafeFindGameObject("Crosshair");
		shootAssetContainer = Utils.SafeFindGameObject("ARContentRoot");

		swipeUpHelpIcon.SetActive (false);
		arHelpIcon.SetActive (false);

		showSwipeUpHelpConfig = UnityNativeInterop.GetNativeViewConfigInstance ("float");
		showSwipeUpHelpConfig ["content"] ["header"] = "swipeHintHeader";
		showSwipeUpHelpConfig ["content"] ["body"] = "kickHintShootBody";

		// Hide configs carry only an id, and this one and hideBallInfoConfig both use "float".
		hideSwipeUpHelpConfig = new JSONClass();
		hideSwipeUpHelpConfig.Add("id", "float");

		showARHelpConfig = UnityNativeInterop.GetNativeViewConfigInstance ("help");
		showARHelpConfig ["content"] ["body"] = "arHintBody";

		hideARHelpConfig = new JSONClass();
		hideARHelpConfig.Add ("id", "help");

		// Header and body start empty and are filled for the kicked ball in showBallInfo before
		// each show.
		showBallInfoConfig = UnityNativeInterop.MakeNativeViewFloatConfig (string.Empty, string.Empty);
		hideBallInfoConfig = new JSONClass();
		hideBallInfoConfig.Add("id", "float");
	}
	
	protected override void doStart()
	{
		UnityNativeInterop.Instance.ShowActivityIndicator (true);
        // Results arrive in onJSONLoad. The activity indicator stays on until the bundle callback
        // or an error turns it off.
        Utils.ParseJSONFile(Path.Combine(UnityNativeInterop.sceneDataLocalDir, sceneShootDataFile), this, onJSONLoad);
	}

    private void onJSONLoad(bool parsed, JSONNode root)
    {
        if (!parsed)
        {
            Debug.Log("ERROR IN JSON PARSING??");
			UnityNativeInterop.Instance.ShowActivityIndicator (false);
			UnityNativeInterop.ShowNativeErrorMessage("ar_network_error_msg", UnityNativeInterop.ErrorLevel.ERROR_FATAL);
			return;
        }

        // Balls that FromJSON rejects are skipped. Ids become dictionary keys, so a repeated id
        // makes Add throw.
        JSONArray jarray = root["shootBalls"].AsArray;
        foreach(JSONNode node in jarray)
        {
            BallData bd;
            if (BallData.FromJSON(node, out bd))
            {
                ballsData.Add(bd.id, bd);
            }
        }
		
		// The handlers are registered before the prefab request, so tracking can change while the
		// prefab loads. The callback below reads isBeingTracked to pick its starting state.
		mTrackableBehaviour.RegisterTrackableEventHandler(this);
		mKickVB.RegisterEventHandler(this);

		ABManager.Instance.GetFromBundle<GameObject>(shootAssetBundleName, shootAssetRootName, delegate(bool success, Object go, object userdata) {
			if(success && go != null) {
				shootAssetRoot = Instantiate(go as GameObject, Vector3.zero, Quaternion.identity) as GameObject;
				shootAssetRoot.name = shootAssetRootName;

				if(shootAssetContainer != null)
				{
					shootAssetRoot.transform.parent = shootAssetContainer.transform;
					shootAssetRoot.transform.localScale = Vector3.one;
					shootAssetRoot.transform.localPosition = Vector3.zero;
					shootAssetRoot.transform.localRotation = Quaternion.identity;
				}
				
				mShootController.Load(ballsData);
				ShootAudioManager.Instance.Load(ballsData);
				mShootController.SetInputType(GameController.InputType.Swipe, true);

				// Disabling first drops any kick subscriptions a found status made while the
				// prefab was loading, so the branch below alone decides whether shooting is on.
				disableShooting();

				UnityNativeInterop.Instance.ShowActivityIndicator (false);


				if(isBeingTracked) {
					showHelp (HelpType.HELP_SWIPEUP);
					enableShooting();
				} else {
					// Not yet tracked: AR help shows now, and the flag makes OnTrackingFound
					// switch to swipe help later.
					shouldShowSwipeHelp = true;
					showHelp (HelpType.HELP_AR);
				}
			} else {
				Debug.Log("ERROR IN ASSET BUNDLE RETRIEVAL??");
				UnityNativeInterop.Instance.ShowActivityIndicator (false);
				UnityNativeInterop.ShowNativeErrorMessage("ar_network_error_msg", UnityNativeInterop.ErrorLevel.ERROR_FATAL);
			}
		}, null);
    }

	public void OnButtonPressed(VirtualButtonAbstractBehaviour vb) 
	{
		switch(vb.VirtualButtonName)
		{
		// Only the "KickZone" button is acted on; presses under any other name are ignored.
		case "KickZone":
			mShootController.KickShoot();
			break;
		}
	}
    
	public void OnButtonReleased(VirtualButtonAbstractBehaviour vb) {
	}

    void OnTrackingFound()
    {
        // Swipe help shows only when the flag was set, as it is after any lost status. A found
        // status that follows another found one hides all help instead.
        isBeingTracked = true;
		if(shouldShowSwipeHelp) {
			shouldShowSwipeHelp = false;
			showHelp(HelpType.HELP_SWIPEUP);
		}
		else {
			showHelp(HelpType.HELP_NONE);
		}
		enableShooting();
    }

    void OnTrackingLost()
    {
        // Reached for every status not counted as found. It hides the ball info, shows AR help and
        // sets the flag so the next found status shows swipe help.
        isBeingTracked = false;
		shouldShowSwipeHelp = true;
		showBallInfo(false);
		showHelp(HelpType.HELP_AR);
		disableShooting();
    }

    protected override void onSceneUnload()
    {
		// The controller's events are static, so they would otherwise outlive this scene.
		GameController.MovementStarted -= OnKickBegin;
		GameController.MovementFinished -= OnKickEnd;
	}

	// put in their own functions so we can call them on anything we need to
	private void enableShooting(){
		if (mShootController != null) 
		{
			mShootController.EnableGame();
			// Removed first, so a found status that follows another keeps one subscription.
			GameController.MovementStarted -= OnKickBegin;
			GameController.MovementStarted += OnKickBegin;
			GameController.MovementFinished -= OnKickEnd;
			GameController.MovementFinished += OnKickEnd;
		}
	}

	private void disableShooting(){
		if (mShootController != null) 
		{
			try {
				mShootController.DisableGame();
				GameController.MovementStarted -= OnKickBegin;
				GameController.MovementFinished -= OnKickEnd;
			} catch(System.NullReferenceException) {
				
			}
		}
	}
	
	/// <summary>
	/// Runs through GameController.MovementStarted while subscribed: help is hidden and the kicked
	/// ball's header and body are shown.
	/// </summary>
	void OnKickBegin(GameController.BallType ballType) {
		showHelp (HelpType.HELP_NONE);
		showBallInfo (true, ballType);
		Debug.Log ("OnMovementStarted ball: " + ballType);
	}
	
	/// <summary>
	/// Once the kick finishes, the ball info goes away and swipe help returns for the next kick.
	/// </summary>
	void OnKickEnd(GameController.BallType ballType) {
		Debug.Log ("OnMovementFinished ball: " + ballType);
		showBallInfo(false);
		showHelp (HelpType.HELP_SWIPEUP);
	}

	//helpers
	private void showHelp(HelpType type)
	{
		// Unity's object truth test also fails for destroyed icons, so once those are gone no view
		// changes are made.
		if(!swipeUpHelpIcon || !arHelpIcon || !UnityNativeInterop.Instance) {
			return;
		}

		if(type == HelpType.HELP_SWIPEUP) {
			swipeUpHelpIcon.SetActive (true);
			arHelpIcon.SetActive(false);
			UnityNativeInterop.Instance.ShowNativeView(showSwipeUpHelpConfig);
			UnityNativeInterop.Instance.HideNativeView(hideARHelpConfig);
		}
		else if(type == HelpType.HELP_AR) {
			arHelpIcon.SetActive(true);
			swipeUpHelpIcon.SetActive (false);
			UnityNativeInterop.Instance.HideNativeView(hideSwipeUpHelpConfig);
			UnityNativeInterop.Instance.ShowNativeView(showARHelpConfig);
		}
		else {
			swipeUpHelpIcon.SetActive (false);
			arHelpIcon.SetActive(false);
			UnityNativeInterop.Instance.HideNativeView(hideSwipeUpHelpConfig);
			UnityNativeInterop.Instance.HideNativeView(hideARHelpConfig);
		}
	}

	private void showBallInfo(bool show, GameController.BallType ball = GameController.BallType.Brazil) {
		if(UnityNativeInterop.Instance == null) {
			return;
		}
		
		if(show) {
			string id = BallTypeToID(ball);
			// The id comes from BallTypeToID, so ballsData must hold it. For example, Spain maps
			// to "3" and reads ballsData["3"].
			BallData bd = ballsData[id];

			showBallInfoConfig ["content"] ["header"] = bd.header;
			showBallInfoConfig ["content"] ["body"] = bd.body;

			UnityNativeInterop.Instance.ShowNativeView (showBallInfoConfig);
		}
		else {
			UnityNativeInterop.Instance.HideNativeView (hideBallInfoConfig);
		}
	}

	/// <summary>
	/// Fixed mapping from ball type to JSON id; a type not listed returns an empty string.
	/// </summary>
	private string BallTypeToID(GameController.BallType ball)
	{
		switch(ball) {
		case GameController.BallType.Brazil:
			return "5";
		case GameController.BallType.Malawi:
			return "4";
		case GameController.BallType.Philippines:
			return "2";
		case GameController.BallType.Serbia:
			return "1";
		case GameController.BallType.Spain:
			return "3";
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Inverse of BallTypeToID. A non-numeric id or a number outside 1 to 5 falls back to Brazil,
	/// so "7" gives Brazil.
	/// </summary>
	private GameController.BallType IDToBallType(string id)
	{
		int i;
		if(!int.TryParse(id, out i)) {
			return GameController.BallType.Brazil;
		}
		
		switch(i){
		case 1:
			return GameController.BallType.Serbia;
		case 2:
			return GameController.BallType.Philippines;
		case 3:
			return GameController.BallType.Spain;
		case 4:
			return GameController.BallType.Malawi;
		case 5:
			return GameController.BallType.Brazil;
		default:
			return GameController.BallType.Brazil;
		}
	}
	
    public void OnTrackableStateChanged(
                                    TrackableBehaviour.Status previousStatus,
                                    TrackableBehaviour.Status newStatus)
    {
        // DETECTED, TRACKED and EXTENDED_TRACKED count as found, and every other status counts as
        // lost.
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
}
