/*
 * Moves on-screen instructions between three states: none, a swipe hint, and an AR hint with a
 * crosshair. SetInstructionState turns the DragHint and Crosshair objects on or off and shows or
 * hides native views through UnityNativeInterop, using JSON configs built in the constructor.
 * While paused, requests are stored in mNextState instead of applied, and Start, Resume and
 * OnARTargetFound apply the stored state and then clear it. Losing the AR target forces the AR
 * hint. In the swipe state a listener waits for the first touch, then a coroutine on the owning
 * MonoBehaviour hides all instructions after mHideDelay seconds.
 */
using uninterop;
using UnityEngine;
using System.Collections;
using SimpleJSON;


public class InstructionController {
    public enum State {
        INSTRUCTIONS_NONE,
        INSTRUCTIONS_SWIPE,
        INSTRUCTIONS_AR,
    }

    /// <summary>
    /// MonoBehaviour that runs the delayed-hide coroutine.
    /// </summary>
    private MonoBehaviour mTarget;
    /// <summary>
    /// Seconds between the first touch in the swipe state and hiding the instructions.
    /// </summary>
    private float mHideDelay = 2f;
    private GameObject mCrosshair;
    private GameObject mDragHint;

    private JSONNode showSwipeHelpConfig;
    private JSONNode showARHelpConfig;
    private JSONNode hideSwipeHelpConfig;
    private JSONNode hideARHelpConfig;

    private bool mIsARTargetTracked;
    private bool mIsPaused;
    /// <summary>
    /// State to apply on leaving pause or on finding the AR target; it is reset to
    /// INSTRUCTIONS_NONE once applied.
    /// </summary>
    private State mNextState;
    private State mCurrentState;
    private Coroutine mCurrentCoroutine;


    public InstructionController(MonoBehaviour target) {
        mTarget = target;
        // Starting paused means requests made before Start are only stored.
        mIsPaused = true;

        mCrosshair = Utils.SafeFindGameObject("Crosshair");

        mDragHint = GameObject.Find("DragHint");

        showSwipeHelpConfig = UnityNativeInterop.GetNativeViewConfigInstance("float");
        showSwipeHelpConfig["content"]["header"] = "swipeHintHeader";
        showSwipeHelpConfig["content"]["body"] = "swipeHintBody";

        showARHelpConfig = UnityNativeInterop.GetNativeViewConfigInstance("help");
        showARHelpConfig["content"]["body"] = "arHintBody";

        // Hide requests carry only an id, using the same strings passed to
        // GetNativeViewConfigInstance for the show configs.
        hideARHelpConfig = new JSONClass();
        hideARHelpConfig.Add("id", "help");

        hideSwipeHelpConfig = new JSONClass();
        hideSwipeHelpConfig.Add("id", "float");
    }
    
    public void Setup() {
        mIsPaused = true;
        if (mDragHint != null) {
            mDragHint.SetActive(false);
        }
        mCrosshair.SetActive(false);
    }

    public void SetNextState(State state) {
        mNextState = state;
    }

    public void Start(bool tracked) {
        mIsARTargetTracked = tracked;
        mIsPaused = false;

        // With the target tracked, the stored state is shown; otherwise the AR hint is shown and
        // the stored state stays queued for OnARTargetFound.
        if (mIsARTargetTracked) {
            SetInstructionState(mNextState);
            mNextState = State.INSTRUCTIONS_NONE;
        } else
            SetInstructionState(State.INSTRUCTIONS_AR);
    }

    public void OnARTargetFound() {
        mIsARTargetTracked = true;
        SetInstructionState(mNextState);
        mNextState = State.INSTRUCTIONS_NONE;
    }

    public void OnARTargetLost() {
        mIsARTargetTracked = false;
        SetInstructionState(State.INSTRUCTIONS_AR);
    }

    public void Pause() {
        // Remembers what was shown so Resume can restore it, unless a request made while paused
        // replaces it.
        mNextState = mCurrentState;
        // This runs before mIsPaused is set, so everything really hides instead of the request
        // being queued.
        SetInstructionState(State.INSTRUCTIONS_NONE);
        mIsPaused = true;
    }

    public void Resume() {
        mIsPaused = false;
        SetInstructionState(mNextState);
        mNextState = State.INSTRUCTIONS_NONE;
    }

    public void SetInstructionState(State state) {
        // Every request cancels any pending delayed hide, even one that then returns early.
        if (mCurrentCoroutine != null)
            mTarget.StopCoroutine(mCurrentCoroutine);

        // While paused every request is queued, even one for the state now shown, so the last one
        // wins on Resume.
        if (state == mCurrentState && !mIsPaused)
            return;

        if (mIsPaused) {
            mNextState = state;
            return;
        }

        if (state == State.INSTRUCTIONS_NONE) {
            if (mDragHint != null) {
                mDragHint.SetActive(false);
            }
            if (mCrosshair) {
                mCrosshair.SetActive(false);
            }
            UnityNativeInterop.Instance.HideNativeView(hideARHelpConfig);
            UnityNativeInterop.Instance.HideNativeView(hideSwipeHelpConfig);
        }
        else if (state == State.INSTRUCTIONS_SWIPE) {
            if (mDragHint != null) {
                mDragHint.SetActive(true);
            }
            if (mCrosshair) {
                mCrosshair.SetActive(false);
            }
            UnityNativeInterop.Instance.ShowNativeView(showSwipeHelpConfig);
            UnityNativeInterop.Instance.HideNativeView(hideARHelpConfig);

            // Touching the screen ends the swipe hint through onFirstTouch.
            GameObject.FindObjectOfType<InputProvider>().AddDownListener(onFirstTouch);
        }
        else if (state == State.INSTRUCTIONS_AR) {
            if (mDragHint != null) {
                mDragHint.SetActive(false);
            }
            if (mCrosshair) {
                mCrosshair.SetActive(true);
            }
            UnityNativeInterop.Instance.ShowNativeView(showARHelpConfig);
            UnityNativeInterop.Instance.HideNativeView(hideSwipeHelpConfig);
        }

        mCurrentState = state;
    }

    private bool onFirstTouch(Vector2 pos) {
        // Touches in any other state are ignored, and the listener stays registered.
        if (mCurrentState == State.INSTRUCTIONS_SWIPE) {
            GameObject.FindObjectOfType<InputProvider>().RemoveDownListener(onFirstTouch);
            // Keeping the handle lets a later SetInstructionState cancel this hide.
            mCurrentCoroutine = mTarget.StartCoroutine(DeferHideInstructions(true));
        }
        return false;   // not handled
    }

    public IEnumerator DeferHideInstructions(bool useless) {
        yield return new WaitForSeconds(mHideDelay);

        SetInstructionState(State.INSTRUCTIONS_NONE);
    }
}
