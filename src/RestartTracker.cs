/*
 * Restarts the face tracker with the current options, but only while the face-tracking toggle is
 * both active in the hierarchy and switched on.
 */
using UnityEngine;

public class RestartTracker : MonoBehaviour
{
    private ToggleFaceTracking toggleFaceTracking;

    void Start()
    {
        toggleFaceTracking = GetComponent<ToggleFaceTracking>();
    }

    public void Restart()
    {
        if (toggleFaceTracking.gameObject.activeInHierarchy && toggleFaceTracking.toggle.isOn)
        {
            // The tracker is stopped before the options are applied, and started after, so it
            // relaunches with the new settings.
            toggleFaceTracking.aliveWatch.openSeeLauncher.StopTracker();
            toggleFaceTracking.switchTrackerOptions.ApplySettings();
            toggleFaceTracking.aliveWatch.openSeeLauncher.StartTracker();
        }
    }
}
