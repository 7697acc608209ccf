/*
 * Drives expression detection from three toggles for full, simple or no detection, plus two
 * sliders for simple-mode smoothing and sensitivity. SettingInit restores all of them from config
 * and forces "none" when the driver reports only30Points. It then applies the choice through
 * SetExpressionDetection, which updates the expression component, the VMC receiver manager and
 * which settings objects show. A toggle change saves a mode code of 1, 2 or 0 at once. A slider
 * change takes effect at once, but FixedUpdate writes it to config only after about 60 fixed steps
 * with no further change.
 */
using UnityEngine;
using UnityEngine.UI;

[DefaultExecutionOrder(10)]
public class ToggleExpressionDetection : MonoBehaviour, ISettingInit
{
    public OpenSee.OpenSeeExpression openSeeExpression;
    public VMCReceiverManager vmcReceiverManager;
    public OpenSeeVRMDriver openSeeVRMDriver;
    public GameObject stabilizerSetting;
    public GameObject[] simpleSettings;
    public Toggle toggle;
    public Toggle simpleToggle;
    public Toggle noneToggle;
    public Slider simpleSmoothing;
    public Slider simpleSensitivity;

    /// <summary>
    /// Fixed steps counted since the last slider change; OnChangeFloat resets it.
    /// </summary>
    private int count = 0;
    /// <summary>
    /// True while slider values have not yet been written to config.
    /// </summary>
    private bool changed = false;
    private bool settingInitDone = false;
    private TagCalibration[] taggedObjects;

    // Start is called before the first frame update
    void Start()
    {
        SettingInit();
    }

    public void SetExpressionDetection(bool main, bool simple)
    {
        // The component runs in either mode; simpleMode selects which one.
        openSeeExpression.enabled = main || simple;
        vmcReceiverManager.SetExpressionDetection(openSeeExpression.enabled);
        openSeeExpression.simpleMode = simple;

        // TagCalibration objects show only in full mode, simpleSettings only in simple mode; with
        // neither, both sets are hidden.
        foreach (TagCalibration tagged in taggedObjects)
        {
            tagged.gameObject.SetActive(main);
        }

        foreach (GameObject simpleSetting in simpleSettings)
        {
            simpleSetting.SetActive(simple);
        }
    }

    public void SettingInit()
    {
        if (settingInitDone)
        {
            return;
        }
        settingInitDone = true;
        // Must be filled before SetExpressionDetection runs below, since that loops over this
        // array.
        taggedObjects = Glitchers.FindInterfaces.Find<TagCalibration>().ToArray();

        toggle = GetComponent<Toggle>();
        string conf = VSFConfig.GetConfig("ExpressionDetection", "");
        // Only "1" and "2" select a mode; any other stored value, including none at all, means no
        // detection.
        if (conf == "1")
        {
            toggle.isOn = true;
            simpleToggle.isOn = false;
            noneToggle.isOn = false;
        }
        else if (conf == "2")
        {
            simpleToggle.isOn = true;
            toggle.isOn = false;
            noneToggle.isOn = false;
        }
        else
        {
            noneToggle.isOn = true;
            simpleToggle.isOn = false;
            toggle.isOn = false;
        }
        // only30Points overrides any saved mode; the listeners below are then never attached, so
        // later clicks and slider moves do nothing here.
        if (openSeeVRMDriver.only30Points)
        {
            noneToggle.isOn = true;
            simpleToggle.isOn = false;
            toggle.isOn = false;
        }
        string savedSmoothing = VSFConfig.GetConfig("SimpleExpressionSmoothing", "");
        float parsedValue;
        if (savedSmoothing != "" && Utility.ParseFloat(savedSmoothing, out parsedValue))
        {
            // A saved value outside 0.01 to 0.99 is ignored, and the slider's own value is passed
            // on instead.
            if (parsedValue >= 0.01f && parsedValue <= 0.99f)
            {
                simpleSmoothing.value = parsedValue;
            }
        }
        openSeeExpression.simpleSmoothing = simpleSmoothing.value;
        string savedSensitivity = VSFConfig.GetConfig("SimpleExpressionSensitivity", "");
        if (savedSensitivity != "" && Utility.ParseFloat(savedSensitivity, out parsedValue))
        {
            // Same rule with a range of 0.01 to 5.
            if (parsedValue >= 0.01f && parsedValue <= 5f)
            {
                simpleSensitivity.value = parsedValue;
            }
        }
        openSeeExpression.simpleSensitivity = simpleSensitivity.value;
        SetExpressionDetection(toggle.isOn, simpleToggle.isOn);
        if (stabilizerSetting != null)
        {
            stabilizerSetting.SetActive(toggle.isOn);
        }
        if (!openSeeVRMDriver.only30Points)
        {
            toggle.onValueChanged.AddListener((a) => { OnClick(); });
            simpleToggle.onValueChanged.AddListener((a) => { OnClick(); });
            noneToggle.onValueChanged.AddListener((a) => { OnClick(); });
            simpleSmoothing.onValueChanged.AddListener((a) => { OnChangeFloat(); });
            simpleSensitivity.onValueChanged.AddListener((a) => { OnChangeFloat(); });
        }
    }

    public void OnChangeFloat()
    {
        count = 0;
        changed = true;
        openSeeExpression.simpleSmoothing = simpleSmoothing.value;
        openSeeExpression.simpleSensitivity = simpleSensitivity.value;
    }

    void FixedUpdate()
    {
        if (!changed) return;
        // Saves once count passes 60: after a change, count climbs 1 per step to 61 and the next
        // step writes; any new change restarts the count.
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("SimpleExpressionSmoothing", simpleSmoothing.value);
                VSFConfig.SetConfig("SimpleExpressionSensitivity", simpleSensitivity.value);
                changed = false;
            }
        }
        else
        {
            count += 1;
        }
    }

    public void OnClick()
    {
        // Full mode wins if more than one toggle is on; the codes 1, 2 and 0 are the ones
        // SettingInit reads back.
        if (toggle.isOn)
        {
            VSFConfig.SetConfig("ExpressionDetection", "1");
        }
        else if (simpleToggle.isOn)
        {
            VSFConfig.SetConfig("ExpressionDetection", "2");
        }
        else
        {
            VSFConfig.SetConfig("ExpressionDetection", "0");
        }
        SetExpressionDetection(toggle.isOn, simpleToggle.isOn);
        if (stabilizerSetting != null)
        {
            stabilizerSetting.SetActive(toggle.isOn);
        }
    }
}
