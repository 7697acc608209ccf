/*
 * Each LateUpdate starts a coroutine that waits for the end of the frame and then brings VSync and
 * the target frame rate into line with the UI settings. When VSync is off, it measures the real
 * time since its previous run. After more than ten consecutive frames faster than 95% of the
 * target interval, it sleeps the main thread for the remaining time.
 */
using System.Collections;
using UnityEngine;
using System.Threading;

public class EnforceFramerateCap : MonoBehaviour
{
    public SetTargetFramerate setTargetFramerate;
    public SetVSync setVSync;

    /// <summary>
    /// Real time at the end of the previous measured frame. It is zero before the first
    /// measurement.
    /// </summary>
    private float lastTime;
    /// <summary>
    /// Number of consecutive fast frames, which stops growing at 20.
    /// </summary>
    private int speedingCount = 0;
    /// <summary>
    /// Shared counter of handled frames. It limits both log messages to the first 199 events.
    /// </summary>
    private int loggedEvents = 0;

    void Start()
    {
        // Initialising both settings here lets the toggle and fpsCap hold values before the first
        // coroutine reads them.
        setVSync.SettingInit();
        setTargetFramerate.SettingInit();
    }

    public IEnumerator VeryLateUpdate()
    {
        yield return new WaitForEndOfFrame();

        bool enableVSync = setVSync.toggle.isOn;
        int fpsCap = setTargetFramerate.fpsCap;

        // An existing nonzero vSyncCount is left as it is. A zero count is set to 1.
        if (enableVSync) // VSync enabled, make sure it is switched on
        {
            if (QualitySettings.vSyncCount == 0)
                QualitySettings.vSyncCount = 1;
        }
        else if (!enableVSync && QualitySettings.vSyncCount != 0 && fpsCap > 3 && fpsCap < 10000) // VSync disabled, but cap not zero, remove VSync and actually set the limit manually
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = fpsCap;
        }

        // This also runs when VSync was already off, even though targetFrameRate was only set on
        // the switch above.
        if (QualitySettings.vSyncCount == 0 && fpsCap > 3)
        {
            // Example: at fpsCap 60, targetTick = 0.95 / 60 ≈ 0.0158 s, so frames shorter than
            // about 15.8 ms count as speeding.
            float targetTick = 0.95f / (float)fpsCap;
            float currentTime = Time.realtimeSinceStartup;
            if (currentTime - lastTime < targetTick)
            {
                if (speedingCount < 20)
                {
                    speedingCount++;
                    loggedEvents++;
                    if (speedingCount > 3 && loggedEvents < 200)
                        Debug.Log("Speeding detected.");
                }
            }
            else
            {
                loggedEvents++;
                if (speedingCount > 10 && loggedEvents < 200)
                    Debug.Log("Speeding stopped.");
                speedingCount = 0;
            }
            // Example: with 10 ms elapsed at 60 fps, sleepTime ≈ 5.8 ms, which rounds to a 6 ms
            // sleep.
            if (speedingCount > 10)
            {
                // If the target framerate is not being honoured, bring it back in line.
                float sleepTime = targetTick - (currentTime - lastTime);
                System.Threading.Thread.Sleep((int)Mathf.Round(sleepTime * 1000));
            }

            // The time is read after any sleep, so the sleep counts toward the next interval.
            lastTime = Time.realtimeSinceStartup;
        }
    }

    void LateUpdate()
    {
        // Starts a new coroutine every frame so the check runs after rendering.
        StartCoroutine(VeryLateUpdate());
    }
}
