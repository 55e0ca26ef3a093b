/*
 * Builds a landscape carousel of shirt models and plays the chosen shirt's video. doAwake creates
 * the texture folder, prepares the native-view JSON configs and finds the UI, then doStart reads
 * the scene JSON and requests one model per shirt from an asset bundle. Each loaded model counts
 * toward numShirts, and when all have arrived onLoadingShirtsEnd fills the scroller, shows the UI
 * and a timed swipe hint. Pressing select highlights the focused shirt, waits, plays its movie
 * through the native interop, and the movie's result callback restores the carousel.
 */
using uninterop;
using abl;
using SimpleJSON;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

[Scene("sceneShirts", ScreenOrientation.LandscapeLeft)]
public class SceneShirtsManager : IScene
{
	private ShirtInfo mShirtSelection;
	private int numShirts;
	private int loaded;
	private float mDismissSwipeHintDelay = 4.0f;
	private Scroller mScroller;
	private Button mShirtSelectionBtn;
	private Text mShirtCountryLbl;
	private static string sceneShirtsDataFile = "sceneShirtsData.json";
	private static string shirtTextureImageExt = ".jpg";
	private string fullTextureLocalDir;
	private TextureCache mTextureCache;
	public TextAsset WhiteProxy;
	private JSONNode showHelpSwipeConfig = null;
	private JSONNode hideHelpConfig = null;
	private JSONNode mVideoConfig = null;
	private List<ShirtInfo> mTempSorter = null;

	/**
	 * boilerplate code to set the scene orientation
	 */
	protected override ScreenOrientation GetSceneOrientation ()
	{
		return ScreenOrientation.LandscapeLeft;
	}
		
	protected override void doAwake()
	{
		// Textures are stored under the app's persistent data path, so they survive between
		// launches.
		fullTextureLocalDir = Path.Combine (Application.persistentDataPath, UnityNativeInterop.textureLocalDir);

		/**
		 * ios 9.2 bug fix: directory not created if no local or cloudfront download, downloadImage fails
		 */
		if (!Directory.Exists (fullTextureLocalDir)) {
			Directory.CreateDirectory (fullTextureLocalDir);
		}

		// show help on loading scene show for shirts
		showHelpSwipeConfig = UnityNativeInterop.GetNativeViewConfigInstance ("float");
		// The native "float" view template gets its header and body keys set here, once, and is
		// reused each time the swipe hint is shown.
		showHelpSwipeConfig ["content"] ["header"] = "swipeHintHeader";
		showHelpSwipeConfig ["content"] ["body"] = "swipeHintShirtsBody";
		// hide help config based on config id
		hideHelpConfig = new JSONClass();
		// Hiding needs only the view id, so this config carries "id" and nothing else.
		hideHelpConfig.Add("id", "float");

		// what happens when a video id is selected
		mVideoConfig = new JSONClass ();
		JSONClass videoConfigContentNode = new JSONClass ();
		mVideoConfig.Add ("id", "movie");
		// Both URL fields start empty and are filled per shirt in deferVideoPlayback just before
		// the movie plays.
		videoConfigContentNode.Add ("fullurl", string.Empty);
		videoConfigContentNode.Add ("uri", string.Empty);
		videoConfigContentNode.Add ("bucket", UnityNativeInterop.S3Bucket);
		mVideoConfig.Add ("content", videoConfigContentNode);

		mShirtSelectionBtn = Utils.SafeFindComponent<Button>("ShirtSelectionBtn");
		mShirtCountryLbl = Utils.SafeFindComponent<Text>("ShirtCountryLbl");
		// The scroller must be found before the texture cache is built, because the cache size is
		// taken from its mMaxTextureLoaded.
		mScroller = Utils.SafeFindComponent<Scroller>("Scroller");

		Text shirtSelectionBtnLbl = mShirtSelectionBtn.GetComponentInChildren<Text> ();
		if (shirtSelectionBtnLbl != null) {
			shirtSelectionBtnLbl.text = Singleton<Localisation>.Instance["select"].ToUpper();
		}

		// init the cache AFTER scroller maxTextureLoaded
		mTextureCache = new TextureCache(mScroller.mMaxTextureLoaded + 1, WhiteProxy.bytes);

		// connect some event handlers
		mShirtSelectionBtn.onClick.AddListener(onShirtSelectionBtn);
		mScroller.OnSelected += onShirtFocused;
		UnityNativeInterop.OnNativeViewResult += onMovieEnd;
	}
		
	protected override void doStart()
	{
		// Without a scroller nothing is loaded and the scene stays empty.
		if (mScroller == null) {
			return;
		}

		// kick off the activity indicator while loading assets
		onLoadingShirtsStart ();

		// init the model while the textures are being loaded
		Utils.ParseJSONFile (Path.Combine (UnityNativeInterop.sceneDataLocalDir, sceneShirtsDataFile), this, (bool success, JSONNode root) =>
		{
			if (!success) {
				// Nothing can be shown without the data, so the load error replaces the indicator.
				Singleton<UnityNativeInterop>.Instance.ShowActivityIndicator(false);
				UnityNativeInterop.ShowNativeErrorMessage("ar_network_error_msg", UnityNativeInterop.ErrorLevel.ERROR_FATAL);
				return;
			}

			JSONArray shirtInfos = root ["shirts"].AsArray;
			// numShirts is set before any model request starts, so every bundle callback compares
			// loaded against the final total.
			this.numShirts = shirtInfos.Count;
			// Shirts collect here in whatever order their bundles finish, and are put in order
			// only once all have arrived.
			mTempSorter = new List<ShirtInfo>();
			foreach(JSONNode shirtInfoRoot in shirtInfos) {
				retrieveModelForShirtInfo(shirtInfoRoot);
			}
		});
	}

	private void retrieveModelForShirtInfo(JSONNode infoRoot)
	{
		GameObject rootObj = new GameObject();
		rootObj.transform.rotation = Quaternion.identity;
		rootObj.transform.position = Vector3.zero;
		rootObj.transform.localScale = Vector3.one;
		ShirtInfo info = rootObj.AddComponent<ShirtInfo>();
		info.loadFromJSON(infoRoot);
		rootObj.name = info.shirtname + "_root";

		Singleton<ABManager>.Instance.GetFromBundle<GameObject>(info.assetbundle, info.model, (bool absuccess, Object shirtmodel, object userdata) => {
			// onLoadingShirtsEnd runs only when every shirt's model has arrived, so a failed or
			// missing model ends the loading with the load error instead.
			if(null != shirtmodel) {
				/**
				 * CallBack for Shirt Model AB
				 */
				ShirtInfo realInfo = (ShirtInfo)userdata;
				// userdata is the ShirtInfo passed as the last argument to GetFromBundle, and its
				// root object is checked in case it was destroyed before the callback ran.
				if(null != realInfo && null != realInfo.gameObject) {
						
					GameObject shirt = Object.Instantiate(shirtmodel as GameObject, Vector3.zero, Quaternion.identity) as GameObject;
					shirt.name = realInfo.shirtname;
					shirt.transform.parent = realInfo.gameObject.transform; 
					shirt.transform.localScale = Vector3.one;
					shirt.transform.localPosition = Vector3.zero;
					shirt.transform.localRotation = Quaternion.identity;

					int loadIndex = 0;
					// For a texture named "brazil" this gives baseShirtTextureUrl + "brazil.jpg",
					// with a local copy at fullTextureLocalDir/brazil.jpg.
					string url = UnityNativeInterop.baseShirtTextureUrl + info.texture + shirtTextureImageExt;
					string path = Path.Combine(fullTextureLocalDir, info.texture + shirtTextureImageExt);

					Renderer shirtModelRenderer = realInfo.transform.GetComponentInChildren<Renderer>();
					shirtModelRenderer.material.SetFloat("_Mix", 1.0f);
					shirtModelRenderer.material.SetColor("_MainColor", Utils.HexToColor(realInfo.hexcolor));
					// The renderer stays hidden until the scroller is filled and
					// EnableAllRenderers shows every shirt together.
					shirtModelRenderer.enabled = false;

					realInfo.mLoadableTexture = new LoadableTexture(loadIndex, realInfo.shirtname, url, path, shirtModelRenderer, realInfo, mTextureCache);
					mTempSorter.Add(realInfo);

					this.loaded++;
					// Bundle callbacks may finish in any order, so whichever shirt arrives last
					// triggers the setup.
					if(this.loaded >= this.numShirts) {
						onLoadingShirtsEnd();
					}
				}
			} else {
				Singleton<UnityNativeInterop>.Instance.ShowActivityIndicator(false);
				UnityNativeInterop.ShowNativeErrorMessage("ar_network_error_msg", UnityNativeInterop.ErrorLevel.ERROR_FATAL);
			}
		}, info);
	}

	private void onLoadingShirtsStart ()
	{
		// ensure activity indicator starts
		Singleton<UnityNativeInterop>.Instance.ShowActivityIndicator(true);

		mShirtSelectionBtn.gameObject.SetActive (false);
		mShirtCountryLbl.gameObject.SetActive (false);
		mScroller.slider.gameObject.SetActive (false);
	}

	private void onLoadingShirtsEnd ()
	{
		// The scroller is given the final count before any shirt is added to it.
		mScroller.Configure(mTempSorter.Count);

		// sort into country name and ensure to load the correct first one
		mTempSorter.Sort ();
		// The final order is the reverse of ShirtInfo's own comparison, and this order decides
		// which shirt the carousel shows first.
		mTempSorter.Reverse ();

		foreach (ShirtInfo shirt in mTempSorter) {
			mScroller.Add (shirt.mLoadableTexture, shirt.shirtname);
		}

		// reset the temp sorter just to make sure
		mTempSorter.Clear ();
		mTempSorter = null;

		// force garbage collect
		System.GC.Collect ();

		mShirtSelectionBtn.gameObject.SetActive (true);
		mShirtCountryLbl.gameObject.SetActive (true);

		// The label is set by hand here because OnSelected is not raised for the first shirt.
		ShirtInfo info = mScroller.GetCurrentSelected ().GetComponent<ShirtInfo> ();
		mShirtCountryLbl.text = info.shirtname.ToUpperInvariant();
		mScroller.EnableAllRenderers (true);

		// hide
		Singleton<UnityNativeInterop>.Instance.ShowActivityIndicator(false);
		// show the swipe help
		Singleton<UnityNativeInterop>.Instance.ShowNativeView(showHelpSwipeConfig);

		mScroller.slider.gameObject.SetActive (true);

		// Invoke finds the method by its string name, so renaming deferDismissSwipeHint would
		// silently stop the hint from closing.
		Invoke("deferDismissSwipeHint", mDismissSwipeHintDelay);

		// After loading, the gyro is reset and its reset button removed.
		deferSensorStart ();
	}
		
	private void deferDismissSwipeHint ()
	{
		Singleton<UnityNativeInterop>.Instance.HideNativeView (hideHelpConfig);
	}

	private void deferSensorStart()
	{
		// initialise the gyro resetter if enabled
		SimpleGyroController simpleGyroController = FindObjectOfType<SimpleGyroController> ();
		if (null != simpleGyroController) {
			simpleGyroController.Reset ();
		}
		// hide the reset button
		GameObject gyroResetButton = GameObject.Find ("GyroResetButton");
		if (gyroResetButton)
			Object.DestroyImmediate (gyroResetButton);
	}

	private void onShirtSelectionBtn ()
	{
		// The highlight animation calls onShirtHighlighted when it ends. Until then the button and
		// label are hidden, so the user cannot select twice.
		mScroller.HighlightSelected(onShirtHighlighted, 0.0f);
		mShirtSelectionBtn.gameObject.SetActive (false);
		mShirtCountryLbl.gameObject.SetActive (false);

		ShirtInfo shirtInfo = mScroller.GetCurrentSelected().GetComponent<ShirtInfo>();
		if (null != shirtInfo) {
			string title = shirtInfo.shirtname.ToUpperInvariant ();
			Singleton<UnityNativeInterop> .Instance.SetTopBarTitle (title);
		}
	}

	private void onShirtFocused (GameObject shirtGameObject)
	{
		ShirtInfo shirtInfo = shirtGameObject.GetComponent<ShirtInfo>();
		if (null != shirtInfo) {
			mShirtCountryLbl.text = shirtInfo.shirtname.ToUpperInvariant ();
		}
	}

	private void onShirtHighlighted (GameObject shirtGameObject)
	{
		// The shirt is stored in a field because Invoke cannot pass it on to deferVideoPlayback.
		mShirtSelection = shirtGameObject.GetComponent<ShirtInfo>();

		// allow enough time for the csScroller to reset before animating. Got some bad rendering when animating while scoller moving.
		Invoke ("deferVideoPlayback", 2.0f);
	}

	private void onMovieEnd(JSONNode result)
	{
		// Any result from the native view, including an error, puts the carousel back in its
		// browsing state.
		deferShirtScrollerReset();

		// not doing anything special with the error dialog anyway :)
		string error = UnityNativeInterop.CheckNativeViewResultForError(result);
		if (!string.IsNullOrEmpty(error)) {
		}
	}

	/*
	 * Video Playback Logic: On entering sceneManager the background movie must
	 * be stopped, however this function depends on the content and resetting
	 * of the scroller widget.
	 */
	private void deferVideoPlayback  ()
	{
		if (null != mShirtSelection) {
			Debug.Log ("Shirt selected: " + mShirtSelection.shirtname);

			// play the optin movie that has skip button and stuff
			mVideoConfig["content"]["uri"] = UnityNativeInterop.videoFolderInS3Bucket + "/" + mShirtSelection.shirtvideourl;
			mVideoConfig["content"]["fullurl"] = UnityNativeInterop.baseVideoUrl + mShirtSelection.shirtvideourl;
			Singleton<UnityNativeInterop>.Instance.PlayFullScreenMovie(mVideoConfig);

			// Clearing the selection means a later deferred call with no new highlight resets the
			// scroller instead of replaying the same movie.
			mShirtSelection = null;
		} else {
			// With no selection, no movie plays and so no onMovieEnd would arrive, so the reset
			// happens here instead.
			deferShirtScrollerReset();
		}
	}

	private void deferShirtScrollerReset ()
	{
		mScroller.DehighlightSelected(false, null, 0.0f);
		mShirtSelectionBtn.gameObject.SetActive (true);
		mShirtCountryLbl.gameObject.SetActive (true);
		Singleton<UnityNativeInterop> .Instance.ResetTopBarTitle ();
	}

	protected override void onSceneUnload()
	{
		// The handler was added to a static event in doAwake. Removing it here stops movie results
		// from reaching this scene after it unloads.
		UnityNativeInterop.OnNativeViewResult -= onMovieEnd;
	}
}
