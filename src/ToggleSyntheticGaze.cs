/*
 * Replaces tracked eye gaze with a VRM look-at target. A toggle turns synthetic gaze on or off,
 * and a dropdown picks mode 1 (lookAtTarget) or mode 2 (lookAtCamera). "SyntheticGaze" stores the
 * mode, or "0" when off. ApplyChanges switches the look overdrive, tracked gaze and unrelated
 * objects, and restarts the tracker when the on/off state changes. When the driver has
 * only30Points without iFacialMocapGaze, synthetic gaze is forced on regardless of the toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using VRM;
using OpenSee;

public class ToggleSyntheticGaze: MonoBehaviour, IAvatarProperty, ISettingInit
{
    public OpenSeeLauncher openSeeLauncher;
    public OpenSeeVRMDriver openSeeVRMDriver = null;
    public SwitchTrackerOptions switchTrackerOptions;
    public int mode = 1;
    public Transform lookAtTarget;
    public Transform lookAtCamera;
    public AvatarLoader avatarLoader;
    public GameObject[] unrelated;
    public bool ifmMode;
    public Dropdown gazeType;
    public Toggle toggle;
    bool settingInitDone;
    /// <summary>
    /// Holds the last applied on/off state, which ApplyChanges compares against to decide whether
    /// the tracker needs a restart.
    /// </summary>
    bool wasSynthetic;

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
        {
            // A repeat call reapplies the settings only in the forced 30-point case.
            if(openSeeVRMDriver.only30Points && !openSeeVRMDriver.iFacialMocapGaze)
            {
                ApplyChanges();
            }
            return;
        }
        settingInitDone = true;

        toggle = GetComponent<Toggle>();
        toggle.isOn = false;

        string mode_str = VSFConfig.GetConfig("SyntheticGaze", "");
        int mode;
        // Only 1 and 2 are accepted. For example, "2" selects dropdown entry 1 and the camera
        // target, while "", "0" or "3" leave synthetic gaze off.
        if (mode_str != "" && int.TryParse(mode_str, out mode) && mode > 0 && mode < 3)
        {
            this.mode = mode;
            gazeType.value = mode - 1;
            // This is set to match the toggle before ApplyChanges, so loading never triggers a
            // tracker restart.
            wasSynthetic = true;
            toggle.isOn = true;
        } else
        {
            wasSynthetic = false;
            toggle.isOn = false;
        }

        ApplyChanges();

        // The listeners are added after the loaded values are assigned, so loading fires neither
        // OnClick nor SetValue.
        toggle.onValueChanged.AddListener(delegate {
            OnClick();
        });

        gazeType.onValueChanged.AddListener(delegate {
            SetValue();
        });
    }

    void OnClick()
    {
        ApplyChanges();
    }

    public void SetValue()
    {
        // Dropdown entries 0 and 1 map to modes 1 and 2.
        mode = gazeType.value + 1;
        ApplyChanges();
    }

    public void ApplyChanges()
    {
        // In the forced path, gaze tracking stays off whatever the toggle says. Nothing is saved,
        // the unrelated objects and wasSynthetic are left untouched, and any mode other than 2
        // aims at lookAtTarget.
        if(openSeeVRMDriver.only30Points && !openSeeVRMDriver.iFacialMocapGaze)
        {
            avatarLoader.lookOverdrive.gameObject.SetActive(true);
            avatarLoader.openSeeVRMDriver.gazeTracking = false;
            VRMLookAtHead lookAt = avatarLoader.avatarAnimator.gameObject.GetComponent<VRMLookAtHead>();
            // A model without a VRMLookAtHead is left alone.
            if (lookAtTarget != null && lookAt != null)
            {
                lookAt.enabled = true;
                lookAt.UpdateType = UpdateType.LateUpdate;
                switch (mode)
                {
                    case 1:
                        lookAt.Target = lookAtTarget;
                        break;
                    case 2:
                        lookAt.Target = lookAtCamera;
                        break;
                    default:
                        lookAt.Target = lookAtTarget;
                        break;
                }
            }
            return;
        }
        avatarLoader.lookOverdrive.gameObject.SetActive(toggle.isOn);
        avatarLoader.openSeeVRMDriver.gazeTracking = !toggle.isOn;
        foreach (var u in unrelated)
        {
            u.SetActive(!toggle.isOn);
        }
        VRMLookAtHead lookAtHead = avatarLoader.avatarAnimator.gameObject.GetComponent<VRMLookAtHead>();
        if (toggle.isOn)
        {
            VSFConfig.SetConfig("SyntheticGaze", mode.ToString());
            if (lookAtHead != null)
            {
                lookAtHead.enabled = true;
                lookAtHead.UpdateType = UpdateType.LateUpdate;
                // Unlike the forced path, a mode outside 1 and 2 leaves the current target in
                // place.
                switch (mode)
                {
                    case 1:
                        lookAtHead.Target = lookAtTarget;
                        break;
                    case 2:
                        lookAtHead.Target = lookAtCamera;
                        break;
                }
            }
        }
        else
        {
            VSFConfig.SetConfig("SyntheticGaze", "0");
            if (lookAtHead != null)
            {
                lookAtHead.enabled = false;
                lookAtHead.Target = null;
            }
        }

        // Only on/off transitions restart the tracker, so changing the mode alone does not. With
        // ifmMode set, the restart is skipped.
        if (toggle.isOn != wasSynthetic && !ifmMode)
        {
            // Refresh the tracker
            openSeeLauncher.StopTracker();
            switchTrackerOptions.ApplySettings();
            openSeeLauncher.StartTracker();
        }

        wasSynthetic = toggle.isOn;
    }
}
