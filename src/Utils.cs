/*
 * Helpers shared by the scenes: finding named objects and components with an error logged when
 * they are missing, reading strings from JSON, loading a JSON file from StreamingAssets in a
 * coroutine, hex colours, telling a tablet from a phone, and writing JSON for the native side.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;
using SimpleJSON;

public static class Utils
{
	// Screens with a diagonal of at least this many inches count as tablets.
	private const float mTabletMinDiagonalInches = 6.5f;

	public static GameObject SafeFindGameObject(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null) {
			Debug.LogError("GameObject not found: " + name);
		}
		return go;
	}

	public static T SafeFindComponent<T>(string name) where T : Component
	{
		GameObject go;
		return SafeFindComponent<T>(name, out go);
	}

	public static T SafeFindComponent<T>(string name, out GameObject go) where T : Component
	{
		go = SafeFindGameObject(name);
		if (go == null) {
			return null;
		}
		T component = go.GetComponent<T>();
		if (component == null) {
			Debug.LogError("Component " + typeof(T).Name + " not found on " + name);
		}
		return component;
	}

	/// <summary>
	/// False for a missing node; otherwise its value as a string.
	/// </summary>
	public static bool TryGetString(JSONNode node, out string value)
	{
		value = null;
		if (node == null) {
			return false;
		}
		value = node.Value;
		return true;
	}

	/// <summary>
	/// Reads StreamingAssets/path in a coroutine on behaviour, then calls back with success and the
	/// parsed root (null on failure).
	/// </summary>
	public static void ParseJSONFile(string path, MonoBehaviour behaviour, Action<bool, JSONNode> callback)
	{
		behaviour.StartCoroutine(parseJSONFileCoroutine(Path.Combine(Application.streamingAssetsPath, path), callback));
	}

	private static IEnumerator parseJSONFileCoroutine(string fullpath, Action<bool, JSONNode> callback)
	{
		string url = fullpath.Contains("://") ? fullpath : "file://" + fullpath;
		using (WWW www = new WWW(url)) {
			yield return www;
			JSONNode root = null;
			if (string.IsNullOrEmpty(www.error)) {
				try {
					root = JSONNode.Parse(www.text);
				}
				catch (Exception e) {
					Debug.LogError("JSON parse error in " + url + ": " + e.Message);
				}
			} else {
				Debug.LogError("Cannot read " + url + ": " + www.error);
			}
			callback(root != null, root);
		}
	}

	/// <summary>
	/// "#RRGGBB" or "RRGGBBAA", with or without the hash.
	/// </summary>
	public static Color HexToColor(string hex)
	{
		hex = hex.TrimStart('#');
		float r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber) / 255f;
		float g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber) / 255f;
		float b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber) / 255f;
		float a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) / 255f : 1f;
		return new Color(r, g, b, a);
	}

	public static bool IsTablet()
	{
		float widthInches = Screen.width / Screen.dpi;
		float heightInches = Screen.height / Screen.dpi;
		return Mathf.Sqrt(widthInches * widthInches + heightInches * heightInches) >= mTabletMinDiagonalInches;
	}

	public static string SafeJSONStringify(JSONNode node)
	{
		return node != null ? node.ToString() : "{}";
	}
}
