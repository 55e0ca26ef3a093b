/*
 * Base of every scene manager. Awake has the native interop apply the scene's orientation and tell
 * the native app the scene loaded, under the name it was loaded by, then runs doAwake; Start runs
 * doStart, and an unload request runs onSceneUnload.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using uninterop;

public abstract class IScene : SceneBase
{
	protected override void Awake()
	{
		UnityNativeInterop interop = Singleton<UnityNativeInterop>.Instance;
		interop.RequestOrientation(GetSceneOrientation());
		interop.NotifySceneLoaded(SceneManager.GetActiveScene().name);

		doAwake();
	}

	protected override void Start()
	{
		doStart();
	}

	protected override void OnSceneUnloadRequest()
	{
		onSceneUnload();
	}

	/// <summary>
	/// The orientation given in the class's [Scene] attribute, or SceneBase's default without one.
	/// </summary>
	protected override ScreenOrientation GetSceneOrientation()
	{
		SceneAttribute scene = (SceneAttribute)Attribute.GetCustomAttribute(GetType(), typeof(SceneAttribute));
		return scene != null ? scene.orientation : base.GetSceneOrientation();
	}

	protected abstract void doAwake();
	protected abstract void doStart();
	protected abstract void onSceneUnload();
}
