using UnityEngine;
using System.Collections;
using System;
using uninterop;

public class InternetChecker : MonoBehaviour {

    /// <summary>
    /// Starting above the two-second threshold makes the first check run on the first frame.
    /// </summary>
    private float m_CheckTimer = 5.0f;
    /// <summary>
    /// The address each check asks; set in the inspector to point the check at another server.
    /// </summary>
    public string pingUrl = "https://www.google.com";
    private bool stopCheck = false;

    void Update()
    {
        // A check starts once more than two seconds have passed, and never again after a failed
        // check sets stopCheck.
        if (m_CheckTimer > 2.0f && !stopCheck)
        {
            PingService();
            m_CheckTimer = 0.0f;
        }

        m_CheckTimer += Time.deltaTime;
    }

    // Ping the service. Do this every two seconds until a failed check stops it
    private void PingService()
    {
        StartCoroutine(CheckPingUrl());
    }

    // Check that pingUrl answers within two seconds.
    // If not, notify the native side that there is no internet connection
    private IEnumerator CheckPingUrl()
    {
        // The random query value varies the address so a cached answer is less likely to be
        // reused.
        WWW ping = new WWW(pingUrl + "?t="+UnityEngine.Random.Range(0,100000));
        float timer=0.0f;
        // Waits at most two seconds; when the loop ends, timer shows whether the request finished
        // or timed out.
        while (!ping.isDone && (timer < 2.0f) )
        {
            yield return null;
            timer += Time.deltaTime;
        }

        Debug.Log(timer);
        // Under two seconds means the request finished, so only an error counts as a failure;
        // otherwise it timed out.
        if (timer<2.0f)
        {
            if (!string.IsNullOrEmpty (ping.error))
            {
                stopCheck = true;
                UnityNativeInterop.Instance.TriggerNoInternet();
                yield break;
            }
        }
        else
        {
            stopCheck = true;
            UnityNativeInterop.Instance.TriggerNoInternet();
            yield break;
        }

        yield return null;
    }
}
