/*
 * The calls from the scripts to the native app that embeds them; AndroidNativeBridge implements it
 * over JNI.
 */
using UnityEngine;
using SimpleJSON;

public interface INativeBridge
{
	void NotifySceneLoaded(string scenename);
	void NotifySceneUnloaded();
	void NotifySceneWantsToEnd();
	void ShowNativeView(JSONNode config);
	void HideNativeView(JSONNode config);
	void RequestOrientation(ScreenOrientation orientation);
}
