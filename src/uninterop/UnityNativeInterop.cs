/*
 * The one way between the scripts and the native app. Calls go out through an AndroidNativeBridge
 * made with this object's name, which the native app uses to send messages back: load a scene,
 * unload the current one, and the result of a native view. Native views are JSON configs with an
 * id and a content object. The URL and folder settings are read from Resources/InteropSettings
 * when the interop wakes.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;

namespace uninterop
{
	public class UnityNativeInterop : Singleton<UnityNativeInterop>
	{
		public enum ErrorLevel
		{
			ERROR_WARNING,
			ERROR_FATAL
		}

		public static event Action<JSONNode> OnNativeViewResult;

		public static string S3Bucket;
		public static string baseRGBAAssetUrl;
		public static string baseShirtTextureUrl;
		public static string baseVideoUrl;
		public static string basePicUrl;
		public static string baseAudioUrl;
		public static string baseAssetBundleUrl;
		public static string videoFolderInS3Bucket;
		public static string pictureFolderInS3Bucket;
		public static string audioFolderInS3Bucket;
		public static string sceneDataLocalDir = "SceneData";
		public static string textureLocalDir;

		private static string mSettingsResource = "InteropSettings";

		private INativeBridge mBridge;

		void Awake()
		{
			loadSettings();
			mBridge = new AndroidNativeBridge(gameObject.name);
		}

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape)) {
				mBridge.NotifySceneWantsToEnd();
			}
		}

		/// <summary>
		/// Each public static string field takes the settings value under its own name.
		/// </summary>
		private static void loadSettings()
		{
			TextAsset settings = Resources.Load(mSettingsResource) as TextAsset;
			JSONNode root = JSONNode.Parse(settings.text);
			foreach (FieldInfo field in typeof(UnityNativeInterop).GetFields(BindingFlags.Public | BindingFlags.Static)) {
				if (field.FieldType == typeof(string) && root[field.Name] != null) {
					field.SetValue(null, (string)root[field.Name]);
				}
			}
		}

		/* Scene life cycle */

		public void RequestOrientation(ScreenOrientation orientation)
		{
			mBridge.RequestOrientation(orientation);
		}

		public void NotifySceneLoaded(string sceneName)
		{
			mBridge.NotifySceneLoaded(sceneName);
		}

		/* Native views */

		public static JSONNode GetNativeViewConfigInstance(string id)
		{
			JSONClass config = new JSONClass();
			config.Add("id", id);
			config.Add("content", new JSONClass());
			return config;
		}

		public static JSONNode MakeNativeViewFloatConfig(string header, string body)
		{
			JSONNode config = GetNativeViewConfigInstance("float");
			config["content"]["header"] = header;
			config["content"]["body"] = body;
			return config;
		}

		public void ShowNativeView(JSONNode config)
		{
			mBridge.ShowNativeView(config);
		}

		public void HideNativeView(JSONNode config)
		{
			mBridge.HideNativeView(config);
		}

		public void ShowActivityIndicator(bool show)
		{
			JSONNode config = GetNativeViewConfigInstance("activityindicator");
			if (show) {
				ShowNativeView(config);
			} else {
				HideNativeView(config);
			}
		}

		public void SetTopBarTitle(string title)
		{
			JSONNode config = GetNativeViewConfigInstance("topbar");
			config["content"]["title"] = title;
			ShowNativeView(config);
		}

		public void ResetTopBarTitle()
		{
			HideNativeView(GetNativeViewConfigInstance("topbar"));
		}

		/// <summary>
		/// The config carries its own id ("movie") and the movie's fullurl, uri and bucket.
		/// </summary>
		public void PlayFullScreenMovie(JSONNode config)
		{
			ShowNativeView(config);
		}

		public static void ShowNativeErrorMessage(string key, ErrorLevel level)
		{
			JSONNode config = GetNativeViewConfigInstance("error");
			config["content"]["message"] = key;
			config["content"]["level"] = level.ToString();
			Instance.ShowNativeView(config);
		}

		public void TriggerNoInternet()
		{
			ShowNativeView(GetNativeViewConfigInstance("nointernet"));
		}

		/// <summary>
		/// The error a native view result carries in result.error, or null without one.
		/// </summary>
		public static string CheckNativeViewResultForError(JSONNode result)
		{
			if (result == null || result["result"] == null) {
				return null;
			}
			return result["result"]["error"];
		}

		public static void Vibrate()
		{
			Handheld.Vibrate();
		}

		/* Messages from the native app, one string argument each */

		public void LoadScene(string sceneName)
		{
			SceneManager.LoadScene(sceneName);
		}

		public void UnloadScene(string unused)
		{
			SceneBase scene = FindObjectOfType<SceneBase>();
			if (scene != null) {
				scene.gameObject.SendMessage("OnSceneUnloadRequest");
			}
			foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) {
				Destroy(root);
			}
			mBridge.NotifySceneUnloaded();
		}

		public void NativeViewResult(string json)
		{
			JSONNode result;
			try {
				result = JSONNode.Parse(json);
			}
			catch (Exception e) {
				Debug.LogError("Native view result is not JSON: " + e.Message);
				return;
			}
			if (OnNativeViewResult != null) {
				OnNativeViewResult(result);
			}
		}
	}
}
