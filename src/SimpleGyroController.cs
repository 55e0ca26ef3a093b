/*
 * Turns the object to follow the device gyroscope. AttachGyro records a calibration from the
 * device's current heading and a yaw-only base from the object's current facing, then folds them
 * into referenceRotation. Update then eases the rotation toward cameraBase times the converted,
 * recalibrated attitude. Without a gyroscope the object is set to the identity rotation and never
 * moves.
 */
using UnityEngine;
using System;

public class SimpleGyroController : MonoBehaviour
{
    const float lowPassFilterFactor = 0.2f;

    private bool gyroEnabled;
    private bool gyroAvailable;
    private readonly Quaternion baseIdentity = Quaternion.Euler(90f, 0, 0);
    private Quaternion cameraBase = Quaternion.identity;

    private Quaternion calibration = Quaternion.identity;

    private Quaternion baseOrientation = Quaternion.Euler(90f, 0, 0);
    private Quaternion referenceRotation = Quaternion.identity;

    private void Awake()
    {
        gyroAvailable = SystemInfo.supportsGyroscope;
    }

    private void Start()
    {
        if (gyroAvailable)
        {
            AttachGyro();
        }
        else
        {
            transform.rotation = Quaternion.identity;
        }
    }

    // Update rotation every frame. 
    // Convert from sensor to unity coordinates and apply a low-pass filter. 
    private void Update()
    {
        if (gyroEnabled && gyroAvailable)
        {
            // A Slerp factor of 0.2 covers 20% of the remaining angle each frame, so a sudden turn
            // is smoothed over several frames.
            transform.rotation = Quaternion.Slerp(transform.rotation, cameraBase * ConvertRotation(referenceRotation * Input.gyro.attitude), lowPassFilterFactor);
        }
    }

    public void AttachGyro()
    {
        if (!gyroAvailable)
        {
            return;
        }

        // Order matters here: calibration must be updated before RecalculateReferenceRotation
        // reads it.
        gyroEnabled = true;
        Input.compensateSensors = true;
        Input.gyro.enabled = true;
        Input.gyro.updateInterval = 0.01f;
        ResetBaseOrientation();
        UpdateCalibration(true);
        UpdateCameraBaseRotation(true);
        RecalculateReferenceRotation();
    }

    public void DetachGyro()
    {
        if (!gyroAvailable)
        {
            return;
        }

        // Only stops Update from steering the object; Input.gyro itself stays enabled.
        gyroEnabled = false;
    }

    public void Reset()
    {
        if (!gyroAvailable)
        {
            return;
        }

        // Setting identity first means UpdateCameraBaseRotation inside AttachGyro sees a forward
        // of (0, 0, 1), so cameraBase becomes identity.
        transform.rotation = Quaternion.identity;
        DetachGyro();
        AttachGyro();
    }


    private void UpdateCalibration(bool onlyHorizontal)
    {
        if (onlyHorizontal)
        {
            // Projects the device's rotated backward axis onto the x-y plane. If that axis points
            // straight along z, the projection is zero and calibration falls back to identity.
            Vector3 fw = (Input.gyro.attitude) * (-Vector3.forward);
            fw.z = 0;
            if (fw == Vector3.zero)
            {
                calibration = Quaternion.identity;
            }
            else
            {
                calibration = (Quaternion.FromToRotation(Vector3.up, fw));
            }
        }
        else
        {
            calibration = Input.gyro.attitude;
        }
    }

    private void UpdateCameraBaseRotation(bool onlyHorizontal)
    {
        if (onlyHorizontal)
        {
            Vector3 fw = transform.forward;
            // Keeps only the horizontal part of the facing, so cameraBase is a turn about y;
            // facing straight up or down gives identity.
            fw.y = 0;
            if (fw == Vector3.zero)
            {
                cameraBase = Quaternion.identity;
            }
            else
            {
                cameraBase = (Quaternion.FromToRotation(Vector3.forward, fw));
            }
        }
        else
        {
            cameraBase = transform.rotation;
        }
    }

    private static Quaternion ConvertRotation(Quaternion q)
    {
        // Negating z and w equals negating x and y, because q and -q are the same rotation; this
        // mirrors the gyro attitude into Unity's axes.
        return new Quaternion(q.x, q.y, -q.z, -q.w);
    }

    private void ResetBaseOrientation()
    {
        baseOrientation = baseIdentity;
    }

    private void RecalculateReferenceRotation()
    {
        // Multiplied in before the attitude in Update, where it undoes the calibration and the
        // 90-degree x tilt of baseOrientation.
        referenceRotation = Quaternion.Inverse(baseOrientation) * Quaternion.Inverse(calibration);
    }

}
