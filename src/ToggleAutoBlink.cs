/*
 * Shows the manual blink controls when automatic blinking is off, and the smooth auto-blink
 * control when it is on. Start lays out the controls from the toggle's current state. OnClick does
 * the same layout and also saves "AutoBlink" and sets the driver's autoBlink flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleAutoBlink : MonoBehaviour
{
    public OpenSeeVRMDriver openSeeVRMDriver;
    public GameObject toggleLinkBlinks;
    public GameObject blinkSensitivity;
    public GameObject smoothAutoBlink;
    public ToggleLookDownCompensation lookDownCompensation;
    public GameObject lookDownThreshold;
    public GameObject blinkSmoothing;
    public Toggle toggle;

    void Start()
    {
        toggle = GetComponent<Toggle>();
        toggleLinkBlinks.SetActive(!toggle.isOn);
        blinkSensitivity.SetActive(!toggle.isOn);
        lookDownCompensation.gameObject.SetActive(!toggle.isOn);
        lookDownThreshold.SetActive(!toggle.isOn);
        blinkSmoothing.SetActive(!toggle.isOn);
        smoothAutoBlink.SetActive(toggle.isOn);

        toggle.onValueChanged.AddListener((a) =>
        {
            OnClick();
        });

        // With auto blink off, look-down compensation's OnClick is invoked after its object has
        // been activated above.
        if (!toggle.isOn)
        {
            lookDownCompensation.OnClick();
        }
    }

    public void OnClick()
    {
        VSFConfig.SetConfig("AutoBlink", toggle.isOn);
        toggleLinkBlinks.SetActive(!toggle.isOn);
        blinkSensitivity.SetActive(!toggle.isOn);
        smoothAutoBlink.SetActive(toggle.isOn);
        lookDownCompensation.gameObject.SetActive(!toggle.isOn);
        lookDownThreshold.SetActive(!toggle.isOn);
        blinkSmoothing.SetActive(!toggle.isOn);
        // Only this click path updates the driver; Start leaves autoBlink as it is.
        openSeeVRMDriver.autoBlink = toggle.isOn;

        if (!toggle.isOn)
        {
            lookDownCompensation.OnClick();
        }
    }
}
