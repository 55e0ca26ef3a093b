/*
 * Owns the shooting round. Load binds scene ball objects to BallControl components and fills the
 * ball list, EnableGame and DisableGame switch the environment and input on and off, and
 * ChangeState tracks Idle, Moving, FinishMovement and Canceled while raising the static movement
 * events. A BallType value is used directly as an index into the ball list, so the order produced
 * by Load decides which object each type picks. Shots go through KickShoot and SwipeShoot, which
 * act only when the matching input flag is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameController : MonoBehaviour
{
    public delegate void MovementStartedEventHandler(BallType ballType);

    public delegate void MovementFinishedEventHandler(BallType ballType);

    public float maxMovingTime = 6f;
    public BallType InitialBall = BallType.Philippines;

    public State CurrentState
    {
        get { return currentState; }
    }

    public BallType CurrentBallType
    {
        get { return currentBallType; }
    }

    public enum InputType
    {
        None,
        Kick,
        Swipe
    }

    public enum BallType
    {
        Serbia = 0,
        Philippines = 1,
        Spain = 2,
        Malawi = 3,

        Brazil = 4
    }

    public enum State
    {
        Inactive,
        Idle,
        Moving,
        FinishMovement,
        Canceled
    }

    GameObject environment;
    private List<GameObject> balls = new List<GameObject>();

    [HideInInspector] public GameObject currentBall;

    BallControl ballControl;

    bool swipeControls;
    bool kickControls;
    bool loaded;
    public BallControl BallControl
    {
        get { return ballControl; }
    }
    State currentState;
    BallType currentBallType;
    InputType inputType;

    /// <summary>
    /// Each event starts with an empty handler, so the On methods can invoke it without a null
    /// check.
    /// </summary>
    public static event MovementStartedEventHandler MovementStarted = ((a) =>
    {
        return;
    });

    public static event MovementFinishedEventHandler MovementFinished = ((a) =>
    {
        return;
    });

    protected virtual void OnMovementStarted(BallType ballType)
    {
        MovementStarted(ballType);
    }

    protected virtual void OnMovementFinished(BallType ballType)
    {
        MovementFinished(ballType);
    }

    public InputType GetInputType()
    {
        return inputType;
    }
    public bool Load(Dictionary<string, BallData> data)
    {
        environment = GameObject.Find("ShootEnvironment");
        if (environment == null)
            return false;
        // Entries whose object is missing or lacks a Rigidbody or Collider are skipped. Kept balls
        // are appended in the dictionary's enumeration order, and ApplyParams must follow the
        // field copies so the scale range uses the loaded maxScaleFactor.
        foreach (KeyValuePair<string, BallData> pair in data)
        {
            GameObject ball = GameObject.Find(pair.Value.unityname);
            if (ball != null && ball.GetComponent<Rigidbody>() != null && ball.GetComponent<Collider>() != null)
            {
                BallControl bc = ball.GetComponent<BallControl>();
                if (bc == null)
                    bc = ball.AddComponent<BallControl>();

                bc.forceVector = pair.Value.forcevector;
                bc.power = pair.Value.Power;
                bc.horizontalLimit = pair.Value.HorLimit;
                bc.verticalLimit = pair.Value.VerLimit;
                bc.maxScaleFactor = pair.Value.MaxScaleFactor;
                bc.maxDistance = pair.Value.MaxDistance;
                balls.Add(ball);
                bc.ApplyParams();
            }
        }

        // An empty list throws here, and SetBall(BallType.Brazil) below reads index 4, so at least
        // five loaded balls are needed.
        currentBall = balls[0];
        ballControl = currentBall.GetComponent<BallControl>();
        foreach (GameObject ball in balls)
        {
            ball.SetActive(false);
        }
        currentBall.SetActive(true);

        environment.SetActive(false);
        swipeControls = kickControls = false;
        SetBall(BallType.Brazil);
        Init();
        loaded = true;
        return true;
    }

    void ResetGame()
    {
        Init();
    }

    public void Init()
    {
    }

    public void ChangeState(State newState)
    {
        switch (newState)
        {
            case State.Idle:
                break;
            case State.Moving:
                OnMovementStarted(CurrentBallType);
                break;
            case State.FinishMovement:
                OnMovementFinished(CurrentBallType);
                break;
            case State.Canceled:
                break;
            default:
                break;
        }
        // The events fire before the field is updated, so handlers still read the previous
        // CurrentState.
        currentState = newState;
    }

    public void SetIntBall(int intBallType)
    {
        // With five balls, 7 becomes 2 (Spain); C# % keeps the sign, so a negative input stays
        // negative.
        intBallType %= balls.Count;
        SetBall((BallType) intBallType);
    }
    public void SetBall(BallType ballType)
    {
        currentBallType = ballType;
        currentBall.SetActive(false);

        currentBall = balls[(int)ballType];

        currentBall.SetActive(true);

        ballControl = currentBall.GetComponent<BallControl>();
        // ResetPosition also puts the state back to Idle, ready for the next shot.
        ballControl.ResetPosition();
    }

    public void KickShoot()
    {
        if (kickControls)
        {
            BallControl.KickShoot();
            // BallControl.KickShoot already set Moving, so MovementStarted fires a second time here.
            ChangeState(State.Moving);
        }
    }

    public void SwipeShoot(float x, float y, float power = 0)
    {
        if (swipeControls)
        {
            BallControl.SwipeShoot(x, y, power);
            ChangeState(State.Moving);
        }
    }
    public BallType GetNextBall()
    {
        int nextBall = (int)CurrentBallType;
        // Wraps around: Brazil (4) with five balls gives 0, which is Serbia.
        nextBall = (nextBall + 1) % balls.Count;
        return (BallType)nextBall;
    }

    /// <summary>
    /// None clears neither flag; DisableGame clears both and EnableGame turns the chosen input
    /// back on.
    /// </summary>
    public void SetInputType(InputType input, bool active = true)
    {
        // Each call sets at most one flag, so switching from Swipe to Kick leaves swipeControls at
        // its earlier value.
        inputType = input;
        if (input == InputType.Swipe)
        {
            swipeControls = active;
        }
        if (input == InputType.Kick)
        {
            kickControls = active;
        }
    }

    public void EnableGame()
    {
        if (!loaded)
            return;
        environment.SetActive(true);
        SetInputType(inputType, true);
        ChangeState(State.Idle);
        // SetBall already resets the ball and sets Idle; the ResetPosition after it repeats that
        // for the same ball.
        SetBall(InitialBall);
        BallControl.ResetPosition();
    }
    public void DisableGame()
    {
        if (!loaded)
            return;
        swipeControls = kickControls = false;
        // Canceled makes a pending InitStopBallMovement return without picking the next ball.
        ChangeState(State.Canceled);
        if (environment)
        {
            environment.SetActive(false);
        }
    }
}
