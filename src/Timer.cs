/*
 * Counts down a fixed 15-second turn while coolingDown is set, draining a fill image and raising
 * static events near and at the end, tagged with mId. startTimer resets and arms the countdown;
 * stopTimer resets it and hides the image. The remaining time is also copied into a static field
 * that all instances share, so getTimer reports whichever timer wrote last.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Timer : MonoBehaviour {
    public Image timerImage;
    public bool coolingDown;
    public float timeBeforePause, timeAfterPause;
    public float onlineTimer = 15f;
    public int mId;
    public static event Action<int> onTimeOut = delegate { };
    public static event Action<int> onTimerAboutToEnd = delegate { };
    /// <summary>
    /// Shared by every Timer instance; holds the remaining seconds of the last one that updated or
    /// reset.
    /// </summary>
    private static float waitTime = 0;

    // Use this for initialization
    void Start () {

    }

    // Update is called once per frame
    void Update() {
        if (coolingDown)
        {
            onlineTimer -= Time.deltaTime;
            waitTime = onlineTimer;
            // Fill is the remaining share of 15 seconds, e.g. 7.5 s left gives 0.5; Image clamps
            // fillAmount to 0–1, so time below zero shows as 0 and triggers the timeout branch.
            timerImage.fillAmount = (onlineTimer / 15);

            if (timerImage.fillAmount == 0)
            {
                coolingDown = false;

                if (onTimeOut != null)
                {
                    onTimeOut(mId);
                }
            } else if (timerImage.fillAmount <= 0.03f && onTimerAboutToEnd != null)
            {
                onTimerAboutToEnd(mId);
            }
        }
    }

    void invokeTimeout ()
    {
}

    /// <summary>
    /// realtimeSinceStartup keeps advancing while the app is in the background, so the pause gap is
    /// subtracted from the remaining time on resume.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        Debug.Log("PAUSE********* "+isPaused);
        if (isPaused)
        {
            timeBeforePause = Time.realtimeSinceStartup;
        }
        else
        {
            timeAfterPause = Time.realtimeSinceStartup;
            var diff = Math.Abs(timeAfterPause - timeBeforePause);
            onlineTimer -= diff;
        }
    }

    public void startTimer()
    {
        // Resets through stopTimer first, then shows the image again and re-arms the countdown.
        stopTimer();
        timerImage.fillAmount = 1;
        timerImage.gameObject.SetActive(true);
        coolingDown = true;
        onlineTimer = 15f;
        waitTime = onlineTimer;
    }

    public void stopTimer()
    {
        coolingDown = false;
        timerImage.gameObject.SetActive(false);
        timerImage.fillAmount = 1;
        onlineTimer = 15f;
        waitTime = onlineTimer;
    }

    public static float getTimer()
    {
        return waitTime;
    }
}
