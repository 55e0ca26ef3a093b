/*
 * Edit-mode-capable component whose Log method discards the given string.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorConsoleDisplay  : MonoBehaviour {
	
	public void Log(string s) {
	}

}
