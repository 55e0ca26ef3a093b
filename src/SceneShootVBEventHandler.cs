using UnityEngine;
using Vuforia;
using System.Collections.Generic;

/// <summary>
/// Routes Vuforia virtual-button presses to the game; only the button named KickZone shoots.
/// </summary>
public class SceneShootVBEventHandler : MonoBehaviour, IVirtualButtonEventHandler
{
	GameController Game;
	static Dictionary<string, int> VBButtonTable;
	void Awake(){
		Game = Utils.SafeFindComponent<GameController>("GameController");
	}

	// Use this for initialization
	void Start ()
	{
		// Register with the virtual buttons TrackableBehaviour
		VirtualButtonBehaviour[] vbs = GetComponentsInChildren<VirtualButtonBehaviour>();

		// Every virtual button under this object reports here, so names other than KickZone are
		// ignored.
		for (int i = 0; i < vbs.Length; ++i)
		{
			vbs[i].RegisterEventHandler(this);	
		}
	}
	
	/// Called when the virtual button is pressed
	public void OnButtonPressed(VirtualButtonAbstractBehaviour vb)
	{
		switch( vb.VirtualButtonName ){
		case "KickZone" :
			Game.KickShoot();
			break;
		}
	}

	/// Called when the virtual button is released
	public void OnButtonReleased(VirtualButtonAbstractBehaviour vb)
	{
		// we don't do anything here on release
		
	}
}
