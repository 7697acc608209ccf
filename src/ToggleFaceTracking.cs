/*
 * Sets the face-tracking toggle from a manual click and from three sources (VMC, IFM and
 * expression), each reported through its own setter. It tells aliveWatch to start or stop tracking
 * whenever the resulting state changes. A manual choice stays in force while any reported source
 * disagrees with it; once every reported source matches, it is dropped and the sources decide
 * together. Start hides the toggle and its related objects when there is no launcher, or when the
 * tracker is not alive and the last camera entry is selected. OnEnable repeats that second check.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleFaceTracking : MonoBehaviour
{
    public AliveWatch aliveWatch;
    public SwitchTrackerOptions switchTrackerOptions;
    public Dropdown cameraDropdown;
    public GameObject[] related;
    public Toggle toggle;

    /// <summary>
    /// Makes repeated calls of the public Start do nothing.
    /// </summary>
    private bool started = false;
    /// <summary>
    /// State last sent to aliveWatch, so SetTarget runs only when the state changes.
    /// </summary>
    private bool lastState = true;
    private bool manualValue = true;
    private bool vmcValue = true;
    private bool ifmValue = true;
    /// <summary>
    /// The have flags mark which inputs have reported; each AbsorbManual flag marks a source whose
    /// last value matched the manual choice.
    /// </summary>
    private bool haveManual = false;
    private bool haveVMC = false;
    private bool haveIFM = false;
    private bool haveExp = false;
    private bool vmcAbsorbManual = false;
    private bool ifmAbsorbManual = false;
    private bool expValue = false;
    private bool expAbsorbManual = false;

    public void Start()
    {
        if (started) return;
        started = true;
        toggle = GetComponent<Toggle>();
        lastState = toggle.isOn;
        toggle.onValueChanged.AddListener((a) => { OnClick(this); });
        // E.g. with 3 camera options and value 2 (the last entry) and no live tracker, the toggle
        // hides itself.
        if (aliveWatch.openSeeLauncher == null || (!aliveWatch.openSeeLauncher.trackerAlive && cameraDropdown.options.Count - 1 == cameraDropdown.value))
        {
            gameObject.SetActive(false);
            foreach(GameObject r in related)
            {
                r.SetActive(false);
            }
        }
        manualValue = true;
        vmcValue = true;
        ifmValue = true;
    }

    void OnEnable()
    {
        // The VMC receiver runs Start at start-up, before a camera is chosen, so the check for a
        // tracker to switch is made again when the main screen shows the toggle.
        if (started && aliveWatch.openSeeLauncher != null && !aliveWatch.openSeeLauncher.trackerAlive && cameraDropdown.options.Count - 1 == cameraDropdown.value)
        {
            gameObject.SetActive(false);
            foreach (GameObject r in related)
            {
                r.SetActive(false);
            }
        }
    }

    public void SetEnableVMC(bool enable)
    {
        vmcValue = enable;
        if (haveManual && enable == manualValue)
        {
            vmcAbsorbManual = true;
        }
        else
        {
            vmcAbsorbManual = false;
        }
        haveVMC = true;
        ApplyState();
    }

    public void SetEnableIFM(bool enable)
    {
        ifmValue = enable;
        if (haveManual && enable == manualValue)
        {
            ifmAbsorbManual = true;
        }
        else
        {
            ifmAbsorbManual = false;
        }
        haveIFM = true;
        ApplyState();
    }

    public void SetEnableExpression(bool enable)
    {
        expValue = enable;
        if (haveManual && enable == manualValue)
        {
            expAbsorbManual = true;
        }
        else
        {
            expAbsorbManual = false;
        }
        haveExp = true;
        ApplyState();
    }

    public void SetDisableExpression(bool flag)
    {
        // The value is inverted, so SetDisableExpression(true) acts like
        // SetEnableExpression(false).
        flag = !flag;
        expValue = flag;
        if (haveManual && flag == manualValue)
        {
            expAbsorbManual = true;
        }
        else
        {
            expAbsorbManual = false;
        }
        haveExp = true;
        ApplyState();
    }

    public void SetEnableManual(bool enable)
    {
        manualValue = enable;
        haveManual = true;
        // A source that has not reported never blocks the manual choice from being dropped.
        vmcAbsorbManual = (!haveVMC || vmcValue == enable);
        ifmAbsorbManual = (!haveIFM || ifmValue == enable);
        expAbsorbManual = (!haveExp || expValue == enable);
        ApplyState();
    }

    static void OnClick(ToggleFaceTracking toggleFaceTracking)
    {
        // Clicks are ignored while the toggle's object is inactive.
        if (!toggleFaceTracking.gameObject.activeSelf) return;
        toggleFaceTracking.SetEnableManual(toggleFaceTracking.toggle.isOn);
    }

    private void ApplyState()
    {
        // haveManual is cleared only when every reported source matches the manual value.
        if (!haveIFM || ifmAbsorbManual)
        {
            if (!haveVMC || vmcAbsorbManual)
            {
                if (!haveExp || expAbsorbManual)
                {
                    haveManual = false;
                }
            }
        }
        bool state = manualValue;
        // With no source reported yet, the manual choice itself decides.
        if (!haveManual && (haveVMC || haveIFM || haveExp))
        {
            // Sources combine as VMC and (IFM or expression), with defaults for any unreported
            // one; e.g. with only expression reported as false: true && (true || false) = true.
            state = vmcValue && (ifmValue || expValue);
        }
        toggle.SetValue(state);
        if (lastState != toggle.isOn)
        {
            if (toggle.isOn)
            {
                // Returning here leaves lastState unchanged, so a later ApplyState tries SetTarget
                // again.
                if (aliveWatch == null) return;
                if (aliveWatch.openSeeLauncher == null) return;
                aliveWatch.SetTarget(true);
            }
            else
            {
                if (aliveWatch == null) return;
                if (aliveWatch.openSeeLauncher == null) return;
                aliveWatch.SetTarget(false);
            }
            lastState = toggle.isOn;
        }
    }
}
