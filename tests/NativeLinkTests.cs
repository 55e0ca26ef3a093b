// The native link: the interop wakes with the first scene, scene life cycle calls reach the
// native activity, native view results reach subscribers; and asset bundles load.
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using uninterop;
using abl;
using Xunit;

public class NativeLinkTests : HostTest
{
	[Fact]
	public void SceneWakesInteropAndNotifiesNativeSide()
	{
		Host.RegisterScene("sceneLandscape", () => new GameObject("SceneManager").AddComponent<LandscapeScene>());
		UnityEngine.SceneManagement.SceneManager.LoadScene("sceneLandscape");
		// The first scene load creates the interop, which reports its init before the scene's
		// load.
		Assert.Equal(new[] { "onUnityInit UnityNativeInterop", "onUnitySceneLoaded sceneLandscape" }, Calls);
		// The orientation comes from the Scene attribute on the scene's manager.
		Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
		Assert.NotNull(GameObject.Find("UnityNativeInterop"));
	}

	[Scene("sceneLandscape", ScreenOrientation.LandscapeRight)]
	class LandscapeScene : DummySceneManager { }

	[Fact]
	public void NativeViewResultReachesSubscriberAsJson()
	{
		Boot();
		JSONNode got = null;
		UnityNativeInterop.OnNativeViewResult += r => got = r;
		Native("{\"id\":\"movie\",\"result\":{\"state\":\"error\",\"error\":\"no network\"}}");
		Assert.Equal("movie", (string)got["id"]);
		// For a result whose state is error, this returns the error text.
		Assert.Equal("no network", UnityNativeInterop.CheckNativeViewResultForError(got));
	}

	[Fact]
	public void BootLoadBackAndUnload()
	{
		Boot();
		Load("boot");
		Host.PressBack();
		Host.Frame();
		// Boot and Load each report a load of boot. The back press only produces its unload
		// request after a frame has run.
		Assert.Equal(new[] { "onUnityInit UnityNativeInterop", "onUnitySceneLoaded boot", "onUnitySceneLoaded boot", "onUnityWantsToUnloadScene boot" }, Calls);
		Host.RegisterScene("sceneUnload", () => new GameObject("SceneManager").AddComponent<UnloadScene>());
		Load("sceneUnload");
		HostApp.SendToInterop("UnloadScene", "");
		// The UnloadScene message reaches the scene manager's onSceneUnload, is reported with an
		// empty scene name, and removes the scene's objects but not the interop.
		Assert.True(UnloadScene.Requested);
		Assert.Equal("onUnitySceneUnloaded ", Calls[Calls.Count - 1]);
		Assert.Null(GameObject.Find("SceneManager"));
		Assert.NotNull(GameObject.Find("UnityNativeInterop"));
	}

	class UnloadScene : DummySceneManager
	{
		/// <summary>
		/// Static, and never cleared between tests.
		/// </summary>
		public static bool Requested;
		protected override void onSceneUnload() { Requested = true; }
	}

	[Fact]
	public void BundleAssetsLoadOnceAndMissingOnesFail()
	{
		Boot();
		UnityNativeInterop.baseAssetBundleUrl = "file://" + Path.Combine(AppContext.BaseDirectory, "content", "bundles") + "/";
		List<string> results = new List<string>();
		ABManager ab = ABManager.Instance;
		// The last argument is passed through unchanged to the callback as data.
		ab.GetFromBundle<GameObject>("shootbundle", "ShootEnvironmentContainer", (ok, asset, data) => results.Add(ok + " " + asset.name + " " + data), "u");
		ab.GetFromBundle<AudioClip>("shootbundle", "nope", (ok, asset, data) => results.Add(ok + " " + (asset == null)));
		ab.GetFromBundle<AudioClip>("nobundle", "sound_spain", (ok, asset, data) => results.Add(ok + " " + (asset == null)));
		Assert.True(RunUntil(() => results.Count == 3));
		// A missing asset in an existing bundle and a missing bundle both fail with a null asset.
		// Results arrive in request order.
		Assert.Equal(new[] { "True ShootEnvironmentContainer u", "False True", "False True" }, results);
	}
}
