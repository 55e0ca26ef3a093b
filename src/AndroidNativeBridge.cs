/*
 * Forwards Unity scene and native-view events to an Android activity over JNI, passing one string
 * argument each, with view configs sent as JSON text. The activity object is looked up lazily on
 * the first call, through a static getActivity method of the named Java class. Once it is found,
 * the activity is told the Unity message target through onUnityInit. Every forwarded call goes
 * through CallActivityMethod, which returns false when the activity is unavailable or the Java
 * side throws, so callers never see the exception. Orientation requests are handled in Unity
 * without JNI.
 */
using UnityEngine;
using SimpleJSON;

public class AndroidNativeBridge : INativeBridge {

	const string mPlayerActivityClass = "com.zenviria.arcomponents.UnityPlayerActivity";
	AndroidJavaObject mPlayerActivity = null;
	string unityMessageTarget = string.Empty;

	public AndroidNativeBridge(string inUnityMessageTarget) {
		unityMessageTarget = inUnityMessageTarget;
	}

	/* INativeBridge methods */

	public void NotifySceneLoaded(string scenename) {
		CallActivityMethod("onUnitySceneLoaded", scenename);
	}

	public void NotifySceneUnloaded() {
		CallActivityMethod("onUnitySceneUnloaded", string.Empty);
	}

	public void NotifySceneWantsToEnd() {
		string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		CallActivityMethod("onUnityWantsToUnloadScene", sceneName);
	}

	public void ShowNativeView(JSONNode config) {
		CallActivityMethod("onUnityShowNativeView", Utils.SafeJSONStringify(config));
	}

	public void HideNativeView(JSONNode config) {
		CallActivityMethod("onUnityHideNativeView", Utils.SafeJSONStringify(config));
	}

	public void RequestOrientation(ScreenOrientation orientation) {
		Screen.orientation = orientation;
	}

	/* JNI helper methods */

	void ConnectToActivity() {
		if (mPlayerActivity == null) {
			// On failure mPlayerActivity stays null, and each call reports false until a later
			// lookup succeeds.
			try {
				using (AndroidJavaClass playerActivityClass = new AndroidJavaClass (mPlayerActivityClass)) {
					mPlayerActivity = playerActivityClass.CallStatic<AndroidJavaObject> ("getActivity");
				}
			}
			catch (AndroidJavaException exc) {
				Debug.LogError("Cannot access UnityPlayerActivity. " + exc);
			}

			// The nested CallActivityMethod calls ConnectToActivity again, but mPlayerActivity is
			// already set by then, so the lookup does not repeat.
			if (mPlayerActivity != null) {
				CallActivityMethod("onUnityInit", unityMessageTarget);
			}
		}
	}

	bool CallActivityMethod(string name, params object[] args) {
		try {
			ConnectToActivity();
			if (mPlayerActivity == null) {
				return false;
			}
			mPlayerActivity.Call(name, args);

			return true;
		}
		catch (AndroidJavaException exc) {
			Debug.LogError("Exception calling activity method " + name + ": " + exc);
			return false;
		}
	}

	/// <summary>
	/// On failure, result keeps the value the caller passed in.
	/// </summary>
	bool CallActivityMethod<T>(ref T result, string name, params object[] args) {
		try {
			ConnectToActivity();
			if (mPlayerActivity == null) {
				return false;
			}
			result = mPlayerActivity.Call<T>(name, args);

			return true;
		}
		catch (AndroidJavaException exc) {
			Debug.LogError("Exception calling activity method " + name + ": " + exc);
			return false;
		}
	}
}
