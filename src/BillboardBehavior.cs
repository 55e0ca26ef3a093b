/*
 * Each frame, gives this object the main camera's rotation so that it always faces the viewer.
 */
using UnityEngine;

public class BillboardBehavior : MonoBehaviour {

	public Camera m_Camera;

	void Start(){
		m_Camera = Camera.main;
	}

	void Update () {
		if (m_Camera != null) {
			transform.LookAt (transform.position + m_Camera.transform.rotation * Vector3.forward,
				m_Camera.transform.rotation * Vector3.up);
		}
	}

}
