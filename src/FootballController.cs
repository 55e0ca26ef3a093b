/*
 * Plays a pass animation for a football and keeps it lined up with the main camera. Awake puts the
 * "FootballCamera" camera on top of the main camera and aligns a CamSpaceAlign with it. It also
 * checks that every pass clip exists, collects the two ball objects (hidden), and records the
 * starting local transform. Callers choose a ball with SetBallType, pose and reveal it with Show,
 * then play, pause, resume or reset the clip for a direction. mCurrentAnimationClip is the state
 * these calls share. onAnimationStart and onAnimationEnd forward to the public events only when
 * someone has subscribed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class FootballController : MonoBehaviour {

    /// <summary>
    /// Each value maps to a clip name in mAnimationClips, and Awake requires every mapped clip to
    /// exist on the Animation component.
    /// </summary>
    public enum BallDirection {
        BALL_CENTER,
        BALL_CENTER_LEFT,
        BALL_LEFT,
        BALL_CENTER_RIGHT
    }
    /// <summary>
    /// Keys into mBalls, which holds a type only if Awake found its scene object.
    /// </summary>
    public enum BallType {
        BALL_HOPE,
        BALL_SHAQIRI
    }
    public delegate void OnAnimationStartEvent();
    public event OnAnimationStartEvent OnAnimationStart;
    public delegate void OnAnimationEndEvent();
    public event OnAnimationEndEvent OnAnimationEnd;

    private Animation mAnimation;
    /// <summary>
    /// Holds the clip that PlayPassAnimation started, or null before any play and after a reset;
    /// pause, resume and reset do nothing while it is null.
    /// </summary>
    private string mCurrentAnimationClip;

    /// <summary>
    /// Captured in Awake so ResetPassAnimation can put the object back where it started after a
    /// clip has moved it.
    /// </summary>
    private Vector3 mLocalPosition;
    private Quaternion mLocalRotation;
    private Vector3 mLocalScale;

    private GameObject mCurrentBall;
    private Dictionary<BallDirection, string> mAnimationClips = new Dictionary<BallDirection, string>() {
        { BallDirection.BALL_CENTER, "PassC" },
        { BallDirection.BALL_LEFT, "PassL" },
        { BallDirection.BALL_CENTER_LEFT, "PassCL" },
        { BallDirection.BALL_CENTER_RIGHT, "PassCR" }
    };
    private Dictionary<BallType, GameObject> mBalls = new Dictionary<BallType, GameObject>();

    void Awake() {

        // align football camera and SS template
        GameObject go = null;
        Camera cam1 = Camera.main;
        Camera cam2 = null;
        go = GameObject.Find("FootballCamera");
        if (go != null) {
            cam2 = go.GetComponent<Camera>();
        }
        // The main camera draws first at depth 0, and the football camera draws one depth step
        // above it, on top.
        if (cam1 != null && cam2 != null) {
            cam1.clearFlags = CameraClearFlags.SolidColor;
            cam1.depth = 0.0f;
            cam2.clearFlags = CameraClearFlags.Depth | CameraClearFlags.SolidColor;
            cam2.depth = cam1.depth + 1.0f;
            cam2.fieldOfView = 45;
            
            // Runs only when both cameras were found, and after the field of view is set, so the
            // alignment uses the 45-degree football camera.
            go = GameObject.Find("FootballSSCtrl");
            if (go != null) {
                CamSpaceAlign csa = go.GetComponent<CamSpaceAlign>();
                if (csa != null) {
                    csa.cam = cam2;
                    csa.Align();
                }
            }
        }

        mAnimation = GetComponent<Animation>();
        // Looks up every direction's clip up front, so a missing clip throws here rather than
        // later in PlayPassAnimation or Show.
        foreach (KeyValuePair<BallDirection, string> kvp in mAnimationClips) {
            if (mAnimation[kvp.Value] == null) {
                throw new NullReferenceException("Animation clip not found " + Enum.GetName(typeof(BallDirection), kvp.Key));
            }
        }

        // Each ball starts hidden until Show; a ball missing from the scene leaves its type out of
        // mBalls, and SetBallType then keeps the previous ball.
        go = GameObject.Find("orange_football");
        if (go != null) {
            mBalls.Add(BallType.BALL_SHAQIRI, go);
            go.SetActive(false);
        }

        go = GameObject.Find("white_football");
        if (go != null) {
            mBalls.Add(BallType.BALL_HOPE, go);
            go.SetActive(false);
        }

        mLocalPosition = transform.localPosition;
        mLocalRotation = transform.localRotation;
        mLocalScale = transform.localScale;
    }

    public void PlayPassAnimation(BallDirection ballDirection = BallDirection.BALL_CENTER) {

        // Every enum value has a clip, so the else branch is reached only for a cast value outside
        // the enum; clearing the clip makes pause and resume do nothing.
        if (mAnimationClips.ContainsKey(ballDirection)) {
            mCurrentAnimationClip = mAnimationClips[ballDirection];
            mAnimation.Play(mCurrentAnimationClip);
        }
        else {
            mCurrentAnimationClip = null;
        }
    }

    public void PausePassAnimation() {
        if (mCurrentAnimationClip != null) {
            // Speed zero freezes the clip at its current time instead of stopping it, so
            // ResumePassAnimation continues from the same frame.
            mAnimation[mCurrentAnimationClip].speed = 0.0f;
        }
    }

    public void ResumePassAnimation() {
        if (mCurrentAnimationClip != null) {
            mAnimation[mCurrentAnimationClip].speed = 1.0f;
        }
    }

    public void ResetPassAnimation() {
        transform.localPosition = mLocalPosition;
        transform.localRotation = mLocalRotation;
        transform.localScale = mLocalScale;

        if (mCurrentAnimationClip != null) {
            // Stop and then Rewind puts the clip time back to the start for the next play.
            mAnimation.Stop(mCurrentAnimationClip);
            mAnimation.Rewind(mCurrentAnimationClip);
        }
        mCurrentAnimationClip = null;
    }

    public void Show(bool show, BallDirection ballDirection = BallDirection.BALL_CENTER) {
        if (mCurrentBall != null) {
            // Samples frame 0 of the chosen direction's clip onto this object, so the ball appears
            // in the pass's start pose; nothing happens until SetBallType has picked a ball.
            if (mAnimationClips.ContainsKey(ballDirection)) {
                mAnimation.GetClip(mAnimationClips[ballDirection]).SampleAnimation(gameObject, 0.0f);
            }
            mCurrentBall.SetActive(show);
        }
    }

    public void SetBallType(BallType type) {
        if (mBalls.ContainsKey(type)) {
            mCurrentBall = mBalls[type];
        }
    }

    void onAnimationStart() {
        if (OnAnimationStart != null) {
            OnAnimationStart();
        }
    }

    void onAnimationEnd() {
        if (OnAnimationEnd != null) {
            OnAnimationEnd();
        }
    }

    // Green - Up
    // Red - Right  
    // Blue - Forward
    void OnDrawGizmos() {
        Gizmos.color = Color.blue;
        // TransformDirection turns each local axis into world space, so the half-unit rays follow
        // the object's rotation.
        Vector3 direction = transform.TransformDirection(Vector3.forward);
        Gizmos.DrawRay(transform.position, 0.5f * direction);

        Gizmos.color = Color.red;
        direction = transform.TransformDirection(Vector3.right);
        Gizmos.DrawRay(transform.position, 0.5f * direction);

        Gizmos.color = Color.green;
        direction = transform.TransformDirection(Vector3.up);
        Gizmos.DrawRay(transform.position, 0.5f * direction);
    }
}
