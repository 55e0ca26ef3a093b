/*
 * Turns a one-finger swipe into a shot while the game is Idle. It records where and when a touch
 * began and ended, then passes the drag vector and a force scaled by swipe duration to
 * GameController.SwipeShoot.
 */
using UnityEngine;

public class SceneShootInputManager : MonoBehaviour {

	Vector2 initialPosition;
	Vector2 finalPosition;
	Vector2 direction;
	bool directionChosen;

	float initialTime;
	float finalTime;
	float totalTime;

	bool ignoreTouch;

	GameController Game;

	// Use this for initialization
	void Awake () {
		Game = Utils.SafeFindComponent<GameController> ("GameController");
		directionChosen = false;
	}
	void Start () {
		if( !Game ){
			Debug.LogWarning ("Game - GameController not found");
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (!Game || Game.CurrentState != GameController.State.Idle) {
			return;
		}
		CheckSwipePhases ();
	}

	void CheckSwipePhases( ){
		if (Input.touchCount == 1) {
			Touch usedTouch = Input.GetTouch (0);
			switch (usedTouch.phase) {
			case TouchPhase.Began:
				TouchPhaseBegan (usedTouch);
				break;
			case TouchPhase.Ended:
				TouchPhaseEnded (usedTouch);
				break;
			default:
				break;
			}
		}
	}

	void TouchPhaseBegan( Touch touch ){
		// Unity screen y grows upward, so touches that start in the upper half are flagged and
		// their end is ignored.
		if (touch.position.y > Screen.height / 2) {
			ignoreTouch = true;
			return;
		}
		initialTime = Time.time;
		initialPosition = touch.position;
		directionChosen = false;
		ignoreTouch = false;
	}
	void TouchPhaseEnded( Touch touch ){
		if (ignoreTouch) {
			return;
		}
		finalTime = Time.time;
		finalPosition = touch.position;
		directionChosen = true;
		direction = finalPosition - initialPosition;
		totalTime = finalTime - initialTime;
		SwipeFinished ();
	}

	//For now direction chosen is no needed as is only used after swipe end.
	void SwipeFinished(){
		// Drops swipes shorter than 0.1 seconds and those where neither x nor y grew by at least
		// 50 pixels.
		if (totalTime < 0.1f || (direction.x < 50 && direction.y < 50) ) {
			return;
		}
		if (directionChosen) {
			directionChosen = false;

			float finalForce = Game.BallControl.power;

			float tooSlowTime 		= 4f;
			float slowTime 			= 1.5f;
			float normalTime 		= 0.5f;

			// Slower swipes hit softer: with power 8, a 2 second swipe passes 4.8, and one of 0.5
			// seconds or less passes the full 8.
			if (totalTime > tooSlowTime) {
				finalForce *= 0.4f;
			} else if (totalTime > slowTime) {
				finalForce *= 0.6f;
			} else if (totalTime > normalTime) {
				finalForce *= 0.8f;
			}

			Game.SwipeShoot (direction.x, direction.y, finalForce);
		}
	}
}
