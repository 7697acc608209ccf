using UnityEngine;

/// <summary>
/// The start button: loads the chosen avatar, applies the tracker options, starts face tracking, closes the start screen and
/// opens the main one.
/// </summary>
public class StartTracking : MonoBehaviour
{
    /// <summary>Hidden while model -1 (the fastest, 30 points) is chosen.</summary>
    public GameObject[] disableForToaster;
    public ToggleFaceTracking toggleFaceTracking;
    public GameObject startScreen;
    public GameObject mainScreen;
    public LoadVRMButton loadVRMButton;

    public void OnClick()
    {
        var aliveWatch = toggleFaceTracking.aliveWatch;
        loadVRMButton.LoadSelectedAvatar();
        toggleFaceTracking.switchTrackerOptions.ApplySettings();
        // With network tracking the tracker runs elsewhere, so no local tracker has to stay alive.
        aliveWatch.mustAlive = aliveWatch.openSeeLauncher.StartTracker();
        startScreen.SetActive(false);
        mainScreen.SetActive(true);
    }
}
