/*
 * Runs the trophy AR scene. It maps six hotspot objects by id, then loads their JSON configs and
 * the trophy prefab in parallel. Each load sets its own flag and calls OnPostStart, which acts
 * only once both flags are set, whatever order they arrive in, and then shows the content and
 * starts the instructions. Tracking changes show or hide the AR content root. Tapping a hotspot
 * pauses the instructions while its native content shows, and a native view result resumes them.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Vuforia;
using abl;
using uninterop;

[SceneAttribute("sceneTrophy", ScreenOrientation.Portrait)]
public class SceneTrophyManager: IScene, ITrackableEventHandler
{
	/// <summary>
	/// Hotspot objects are looked up as "trophyHotspot1" through "trophyHotspot6" and keyed "1" to
	/// "6", the same keys read under trophyHotspots in the JSON.
	/// </summary>
	int hotspotCount = 6;

	GameObject trophy;
	string trophyAssetBundleName = "scenetrophybundle";
	string trophyAssetRootName = "trophyRoot";
	GameObject hotspotsRoot;
	
	//Hotspots
	Dictionary<string, GameObject> mTrophyHotspots;
	
	Transform mObjectsParent;
	GameObject mARContentRoot;

	bool isBeingTracked;
	TrackableBehaviour mTrackableBehaviour;
	DragToRotate mDragToRotate;
	TapToSelect mTapToSelect;

	InstructionController mInstructionController;
	
	bool mHasLoadedHotspots = false;
	bool mHasLoadedTrophy = false;
	
	protected override void doAwake() {
		mTrackableBehaviour = Utils.SafeFindComponent<TrackableBehaviour>("ARTargetRoot");
		mObjectsParent = Utils.SafeFindComponent<Transform>("ARContentRoot", out mARContentRoot);
		mDragToRotate = Utils.SafeFindComponent<DragToRotate>("SceneManager");
		mTapToSelect = Utils.SafeFindComponent<TapToSelect>("SceneManager");
		hotspotsRoot = Utils.SafeFindGameObject("trophyHotspotsRoot");

		// Dragging rotates the whole content root, with the trophy inside it.
		mDragToRotate.targetTransform = mObjectsParent;
		
		mTrophyHotspots = new Dictionary<string, GameObject>();
		for(int i=1; i<=hotspotCount; ++i)
		{
			// A name with no matching object stores null under its key.
			GameObject go = GameObject.Find("trophyHotspot"+i);
			mTrophyHotspots.Add(i.ToString(), go);
		}

		mInstructionController = new InstructionController(this);
	}
	
	protected override void doStart () {
		UnityNativeInterop.Instance.ShowActivityIndicator (true);
		
		// Content and hotspots stay hidden until OnPostStart runs with both loads done.
		mARContentRoot.SetActive(false);
		hotspotsRoot.SetActive(false);

		mInstructionController.Setup();
		
		Utils.ParseJSONFile(Path.Combine (UnityNativeInterop.sceneDataLocalDir, "sceneTrophyData.json"), this, delegate(bool success, JSONNode root) {
			if(!success) {
				// On a parse failure the hotspot flag never gets set and the scene never starts,
				// so the load error is shown instead.
				UnityNativeInterop.Instance.ShowActivityIndicator (false);
				UnityNativeInterop.ShowNativeErrorMessage("ar_network_error_msg", UnityNativeInterop.ErrorLevel.ERROR_FATAL);
				return;
			}
			JSONNode trophyHotspots = root ["trophyHotspots"];
			foreach (KeyValuePair<string, GameObject> pair in mTrophyHotspots) {
				JSONNode hotspotNode = trophyHotspots [pair.Key];
				// Hotspots with no JSON entry get no info component and are not added as tappable.
				if (hotspotNode != null) {
					TrophyHotspotInfo hotspotInfo = pair.Value.AddComponent<TrophyHotspotInfo> ();
					hotspotInfo.id = pair.Key;
					hotspotInfo.LoadTrophyHotspotConfig (hotspotNode);
					mTapToSelect.AddTappable (pair.Value.GetComponent<Collider>());
				}
			}
					
			mHasLoadedHotspots = true;
			OnPostStart();
		});

		ABManager.Instance.GetFromBundle<GameObject>(trophyAssetBundleName, trophyAssetRootName, delegate(bool success, Object go, object userdata) {
			if(success && go != null) {
				trophy = Instantiate(go as GameObject, Vector3.zero, Quaternion.identity) as GameObject;
				trophy.name = "trophy";
				if(mObjectsParent != null)
				{
					trophy.transform.parent = mObjectsParent;
					trophy.transform.localScale = Vector3.one;
					trophy.transform.localPosition = Vector3.zero;
					trophy.transform.localRotation = Quaternion.identity;
				}

				mHasLoadedTrophy = true;
				OnPostStart();
			} else {
				UnityNativeInterop.ShowNativeErrorMessage("ar_network_error_msg", UnityNativeInterop.ErrorLevel.ERROR_FATAL);
			}
		}, null);
	}

	void OnPostStart()
	{
		// Both flags are reset after use, so this block runs again only if both loads report
		// again.
		if(mHasLoadedHotspots && mHasLoadedTrophy) {
			UnityNativeInterop.Instance.ShowActivityIndicator (false);

			// Content shows at once only if a found status already arrived during loading.
			mARContentRoot.SetActive(isBeingTracked);
			hotspotsRoot.SetActive(false);
			
			mInstructionController.SetNextState(InstructionController.State.INSTRUCTIONS_SWIPE);
			mInstructionController.Start(isBeingTracked);	
			
			hotspotsRoot.SetActive(true);

			mHasLoadedHotspots = false;
			mHasLoadedTrophy = false;
		}
	}
	
	void onHotspotsTap(GameObject go)
	{
		// Instructions pause (hidden, their state kept) while content is open and resume in
		// onContentEnd when the native view reports a result.
		mInstructionController.Pause();

		TrophyHotspotInfo hotspotInfo = go.GetComponent<TrophyHotspotInfo>();
		hotspotInfo.ShowContent();
	}

	void onContentEnd(JSONNode result)
	{
		mInstructionController.Resume();
	}
	
	/// <summary>
	/// Paired with OnDisable, so each enable adds one tracking, tap and native-result handler and
	/// each disable removes them.
	/// </summary>
	private void OnEnable() {
		mTrackableBehaviour.RegisterTrackableEventHandler(this);
		mTapToSelect.OnTap += onHotspotsTap;
		UnityNativeInterop.OnNativeViewResult += onContentEnd;
	}

	private void OnDisable() {
		mTrackableBehaviour.UnregisterTrackableEventHandler(this);
		mTapToSelect.OnTap -= onHotspotsTap;
		UnityNativeInterop.OnNativeViewResult -= onContentEnd;
	}
	
	void OnTrackingFound()
	{
		// The content root is visible only while tracked, and the instruction controller is told
		// of each change.
		isBeingTracked = true;
		mARContentRoot.SetActive(isBeingTracked);
		mInstructionController.OnARTargetFound ();
	}
	
	void OnTrackingLost()
	{
		isBeingTracked = false;
		mARContentRoot.SetActive(isBeingTracked);
		mInstructionController.OnARTargetLost ();
	}

	protected override void onSceneUnload()
	{
		
	}
	
	public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
	{
		// Same split as in the shoot scene: these three statuses count as found, and all others
		// count as lost.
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
