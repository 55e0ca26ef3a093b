// The host's part of the app, shared by the console example and the tests: sets the engine
// stand-in up as the device and the native app would, registers the scene builders, boots.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class HostApp
{
	public const string BootScene = "boot";
	public const string InteropObject = "UnityNativeInterop";

	/// <summary>Every call that reached the native activity, as "method arg".</summary>
	public static readonly List<string> NativeCalls = new List<string>();

	public static void Setup(string dataDir, Action<string> print)
	{
		Host.Reset();
		NativeCalls.Clear();
		Screen.width = 1080;
		Screen.height = 1920;
		Screen.dpi = 420;
		Application.persistentDataPath = dataDir;
		Host.OnNativeCall = (method, args) => {
			string line = method + " " + string.Join(" ", args);
			lock (NativeCalls) NativeCalls.Add(line);
			print("[native] " + line);
			return null;
		};
		Host.OnLog = (type, message) => print("[" + type.ToString().ToLowerInvariant() + "] " + message);
		Host.OnDevice = what => print("[device] " + what);
		Host.RegisterScene(BootScene, () => new GameObject("SceneManager").AddComponent<DummySceneManager>());
		Scenes.Register();
	}

	public static void Boot()
	{
		SceneManager.LoadScene(BootScene);
	}

	/// <summary>A message from the native app, delivered as UnitySendMessage does to the interop's object.</summary>
	public static bool SendToInterop(string method, string arg)
	{
		GameObject interop = GameObject.Find(InteropObject);
		if (interop == null) return false;
		interop.SendMessage(method, arg);
		return true;
	}
}
