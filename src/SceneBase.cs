/*
 * Gives every scene a common base whose hooks do nothing by default: Awake and Start are the usual
 * Unity lifecycle entry points made virtual, OnSceneUnloadRequest is empty, and
 * GetSceneOrientation answers Portrait. A subclass overrides only the hooks it needs. Because the
 * hooks are virtual, a subclass should override Awake or Start rather than hide them, and Unity
 * then runs the override in their place.
 */
using UnityEngine;

//-------------------------------------------------------------------------
// Name   : SceneBase
// Purpose: 
// ALl scenes SHOULD have a class that inherits from SceneBase and overloads 
// the virtual functions. The purpose of this behaviour is currently optional
// as such it won't do anything unless specifically overridden.
//
// However the purpose of this behaviour is to encapsulate all of the logic for a scene, 
// including pre load loading, post load loading and scene requests from lower/higher scenes.
//-------------------------------------------------------------------------
public class SceneBase : MonoBehaviour 
{	
	//-------------------------------------------------------------------------
	// Name		: Awake
	// Purpose	: Overloaded MonoBehaviour function that gets called during a
	// 			  scene's initial phase of execution.
	//-------------------------------------------------------------------------
	protected virtual void Awake() { }
	
	//-------------------------------------------------------------------------
	// Name		: Start
	// Purpose  : Overloaded MonoBehaviour function that is called after Awake.
	//-------------------------------------------------------------------------
	protected virtual void Start() { }
	
	//-------------------------------------------------------------------------
	// Name		: OnSceneUnloadRequest
	// Purpose	: Requests that this scene unload itself
	//-------------------------------------------------------------------------
	protected virtual void OnSceneUnloadRequest() { }
	
	//-------------------------------------------------------------------------
	// Name		: GetSceneOrientation
	// Purpose	: Returns this scene's orientation. By default, and therefore
	// 			  unless overloaded, it will return ScreenOrientation.Portrait.
	//-------------------------------------------------------------------------
	protected virtual ScreenOrientation GetSceneOrientation()
	{
		// Returning a value does not change the screen itself; the orientation only takes effect
		// if a caller applies it.
		return ScreenOrientation.Portrait;
	}
};
