/*
 * Places this object at the horizontal centre of the camera's view, marginBottomPercentage up the
 * viewport and worldSpaceDist in front, on start and enable, also in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CamSpaceAlign : MonoBehaviour {
	public Camera cam;
	public float marginBottomPercentage;
	public int marginBottomPx = 20;
	public float worldSpaceDist = 200f;

	// Use this for initialization
	void Start () {
		Align ();

	}

	void OnEnable () {
		Align ();
	}

	public void Align () {
		if (cam != null) {
			transform.position = cam.ViewportToWorldPoint(new Vector3(0.5f, marginBottomPercentage, worldSpaceDist));
		}
	}
}
