/*
 * When the toggle changes, saves it as "SmoothAutoBlink" and sets the face driver's eye blinker
 * smoothBlink flag; nothing is loaded at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSmoothAutoBlink : MonoBehaviour
{
    public OpenSeeVRMDriver openSeeVRMDriver = null;
    public Toggle toggle;

    void Start()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(delegate {
            OnClick();
        });
    }

    public void OnClick()
    {
        VSFConfig.SetConfig("SmoothAutoBlink", toggle.isOn);
        openSeeVRMDriver.eyeBlinker.smoothBlink = toggle.isOn;
    }
}
