/*
 * Grows an object in LateUpdate by the same rule BallControl uses: with maxScaleFactor 2 and
 * maxDistance 6, it scales from factor 1 at z 0 to 2 at z 6 or farther.
 */
using UnityEngine;

public class BallScale : MonoBehaviour {

	public float maxScaleFactor = 2f;
	public float maxDistance = 6f;

	private float differenceScale = 1f;
	private float f_initialScale = 1f;
	private Vector3 initialPosition;

	Vector3 v3_initialScale;

	void Awake () {
		initialPosition = transform.position;
		v3_initialScale = transform.localScale;
	}
	void Start () {
		differenceScale = maxScaleFactor - f_initialScale;
	}

	void LateUpdate () {
		float z_pos = Mathf.Clamp (transform.position.z, 
			initialPosition.z, maxDistance);
		float scaleOffset = z_pos * (differenceScale / maxDistance) + f_initialScale;
		transform.localScale = v3_initialScale * scaleOffset;
	}

}
