/*
 * Drives one ball: it launches it with an impulse on a kick or swipe, grows it as it travels
 * forward, and hands control back to GameController. A shot puts the game in Moving. After
 * Game.maxMovingTime seconds, InitStopBallMovement reports FinishMovement and asks for the next
 * ball, whose ResetPosition returns the state to Idle. GameController writes the public fields on
 * load and must call ApplyParams after that.
 */
using UnityEngine;

public class BallControl : MonoBehaviour {

	[HideInInspector]
	public Vector3 forceVector = new Vector3(0.0f, 0.5f, 1f);

	[HideInInspector]
	public float 	power = 				8f;
	[HideInInspector]
	public float 	horizontalLimit = 		40f;
	[HideInInspector]
	public float 	verticalLimit = 		50f;
	[HideInInspector]
	public float 	maxScaleFactor = 		2f;
	[HideInInspector]
	public float 	maxDistance = 			5.5f;

	private float differenceScale = 		1f;
	private float f_initialScale = 			1f;
	private Vector3 initialPosition;
	private GameController Game;

	Vector3 v3_initialScale;

	bool mCanVibrate;

	void Awake () {
		Game = Utils.SafeFindComponent<GameController> ("GameController");
		initialPosition = transform.position;
		v3_initialScale = transform.localScale;
	}

	public void ApplyParams(){
		differenceScale = maxScaleFactor - f_initialScale;
	}

	void LateUpdate () {
		float z_pos = Mathf.Clamp (transform.position.z, 
			initialPosition.z, maxDistance);
		// With maxScaleFactor 2 and maxDistance 5.5, differenceScale is 1, so z 0 gives factor 1
		// and z 5.5 or beyond gives 2; z is clamped from the start z, not from 0.
		float scaleOffset = z_pos * (differenceScale / maxDistance) + f_initialScale;
		transform.localScale = v3_initialScale * scaleOffset;
	}

	//It is called from the game controller
	public void ResetPosition(){
		GetComponent<Rigidbody> ().isKinematic = true;
		gameObject.transform.position = initialPosition; 
		GetComponent<Rigidbody> ().isKinematic= false;

		// Drops any pending InitStopBallMovement so that an earlier shot's timer cannot end the
		// round after the reset.
		CancelInvoke ();
		if (!Game) {
			Game = Utils.SafeFindComponent<GameController> ("GameController");
		}
		Game.ChangeState (GameController.State.Idle);
	}
	private void ShootEffect(){
		float _horizontalLimit = Random.Range(-horizontalLimit, horizontalLimit);
		float _verticalLimit = Random.Range(1.5f, verticalLimit);

		_horizontalLimit = _horizontalLimit / 50;
		_verticalLimit = _verticalLimit / 50;

		Vector3 swipeVector = new Vector3( _horizontalLimit, _verticalLimit, 0.0f);
		Vector3 finalVector = Vector3.forward + swipeVector;

		float finalForce = Random.Range( power / 2 , power * 2 );

		SwipeShoot (finalVector.x, finalVector.y, finalForce);

	}

	public void KickShoot(){
		if (Game.CurrentState != GameController.State.Idle) {
			return;
		}
		Game.ChangeState (GameController.State.Moving);
		ShootAudioManager.Instance.PlayAudio (Game.CurrentBallType);
		// Only x is randomised, within ±0.25, so each kick drifts sideways by a different amount
		// while the loaded y and z stay fixed.
		forceVector.x = Random.Range (-0.25f, 0.25f);
		GetComponent<Rigidbody>().AddForce(forceVector * power, ForceMode.Impulse);
		Invoke ("InitStopBallMovement", Game.maxMovingTime);
		mCanVibrate = true;
	}
	public void SwipeShoot( float x, float y, float power = 0 ){
		
		// On a 1080 by 1920 screen with horizontalLimit 40, an x of 540 gives 20 here and 0.4
		// after the two divisions. A y of 720 lies between 480 and 1440, gives 11.25, then 0.225.
		// A y at either boundary or below the lower one leaves forceY at 0, and a power of 0
		// yields no impulse.
		float forceX = x * horizontalLimit / Screen.width;
		float middleHeight 	= Screen.height / 4f;
		float upperHeight 	= middleHeight * 3;
		float forceY = 0;
		
		if (y > middleHeight && y < upperHeight)
		{
			float _tempHeight 	= upperHeight - middleHeight;
			float _horLimit 	= 15f;
			forceY 				= _horLimit / _tempHeight * y;
		} 
		else if (y > upperHeight) {
			forceY = Random.Range (15f, verticalLimit);
		}

		forceX = forceX / 10;
		forceX = forceX / 5;
		forceY = forceY / 10;
		forceY = forceY / 5;
		Vector3 swipeVector = new Vector3( forceX, forceY, 0.0f);
		
		Vector3 finalVector = Vector3.forward + swipeVector;
		
		
		GetComponent<Rigidbody>().AddForce(finalVector * power, ForceMode.Impulse);
		ShootAudioManager.Instance.PlayAudio (Game.CurrentBallType);
		Invoke ("InitStopBallMovement", Game.maxMovingTime);
		mCanVibrate = true;
	}


	void OnCollisionEnter(Collision collision){
		if (mCanVibrate) {
			mCanVibrate = false;
			uninterop.UnityNativeInterop.Vibrate();
		}
	}
	void InitStopBallMovement(){
		// A shot cancelled by DisableGame is no longer Moving, so the timer ends here without
		// swapping balls.
		if (Game.CurrentState != GameController.State.Moving) {
			return;
		}
		GetComponent<Rigidbody> ().isKinematic = false;		
		Game.ChangeState (GameController.State.FinishMovement);
		EndStopBallMovement ();
	}
	void EndStopBallMovement(){
		Game.SetBall (Game.GetNextBall ());
	}
}
