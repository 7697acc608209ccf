/*
 * The button marks the IK target for calibration and asks WatchKeys to reset the skeleton; it does
 * nothing if no IK target is assigned.
 */
using OpenSee;
using UnityEngine;
using UnityEngine.UI;

public class SetCalibrate : MonoBehaviour
{
    public OpenSeeIKTarget openSeeIKTarget;
    public WatchKeys watchKeys;

    void Start()
    {
        Button button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        if (openSeeIKTarget == null)
            return;

        openSeeIKTarget.calibrate = true;
        watchKeys.resetSkeleton = true;
    }
}
