/*
 * Turns targetTransform about its Y axis as a finger drags sideways, then lets it coast to rest.
 * Drags change an angle offset; while the finger is down, track samples that offset every 0.1 s
 * into a velocity, which onUp turns into a target that Update eases toward.
 */
using UnityEngine;

public class DragToRotate: IInputClient {

	#region variables
	public float DragSensitivity = 5f;
	public float DampSpeed = 0.2f;

	private float DampZeroThreshold = 0.005f;
	private float DampSpeedThreshold = 1.0f;

	private float MovementThreshold = 0.1f;

	public Transform targetTransform;
	private float offset;
	private float reference;
	private float velocity;
	private float frame;
	private float timestamp;
	private float amplitude;
	private float target;
	private float timeConstant = 325; 
	private bool isAnimatingScroll;
	private float mMax;
	#endregion

	protected override void doAwake()
	{
		mMax = Screen.width;
	}
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (isAnimatingScroll) {
			if(amplitude != 0)
			{
				//add a time difference since last frame
				float elapsed = Time.time - timestamp;
				//calculate the current step
				float delta = -amplitude * Mathf.Exp(-(1000f * elapsed) / timeConstant) ;
				//check if we are close enough
				if (Mathf.Abs (delta) > DampZeroThreshold ) {
						scroll (target + delta);
				}
				else
				{
					isAnimatingScroll = false;
					scroll(target );
				}
			}
			else
			{
				isAnimatingScroll = false;

			}

		}

	}


	void scroll(float dx )
	{
		offset = dx;
		// offset is in radians and Mathf.Rad2Deg converts it to degrees, so an offset of 1 turns the
		// object about 57°.
		targetTransform.localEulerAngles = new Vector3 (0, Mathf.Rad2Deg * offset, 0);
	}
		
	protected override bool onDown(Vector2 pos) {
		reference = remap( pos.x );
		velocity = amplitude = 0;
		frame = offset;
		timestamp = Time.time;
		// Cancelling first keeps a repeated down from starting a second tracking loop.
		CancelInvoke ("track");
		InvokeRepeating ("track", 0.1f, 0.1f);
		return false;
	}

	protected override bool onMove(Vector2 pos) {
		float x = DragSensitivity * (reference - remap( pos.x ));
		if (Mathf.Abs (x) > MovementThreshold) {
			reference = remap( pos.x );
			scroll (offset  + x);
		}

		return false;
	}

	protected override bool onUp() {
		CancelInvoke ("track");
		target = offset;
		if (Mathf.Abs (velocity) > DampSpeedThreshold) {
			amplitude = DampSpeed * velocity;
			target = offset + amplitude;
		
		}
		amplitude = target - offset;
		timestamp = Time.time;
		isAnimatingScroll = true;
		return false;
	}

	void track() {
		float now = Time.time;
		float elapsed = now - timestamp;
		timestamp = now;
		float delta = offset - frame;
		frame = offset;
		// A delta of 0.05 over 0.1 s gives 50/101 ≈ 0.5, which is then blended 80/20 with the
		// previous velocity to smooth out jitter.
		float v = 1000 * delta / (1 +  1000 * elapsed);
		velocity = 0.8f * v + 0.2f * velocity;
	}

	float remap(float x){
		// On a screen 1000 px wide, x 250 maps to -0.5.
		return x * 2.0f / mMax - 1;
	}


}
