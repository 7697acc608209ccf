/*
 * Writes slider changes to the driver's gaze strength and saves them after a pause. It loads no
 * stored value and reports a fixed default of 2.5.
 */
using UnityEngine;
using UnityEngine.UI;

public class GazeStrengthAdjust : MonoBehaviour, IDefaultableFloat
{
    public OpenSeeVRMDriver openSeeVRMDriver;
    private Slider slider;
    private int count;
    private bool changed;

    public float GetDefault() => 2.5f;

    void Start()
    {
        slider = GetComponent<Slider>();
        slider.onValueChanged.AddListener(a => OnChange());
    }

    private void OnChange()
    {
        // Requires openSeeVRMDriver to be assigned.
        openSeeVRMDriver.gazeStrength = slider.value;
        count = 0;
        changed = true;
    }

    private void FixedUpdate()
    {
        // Writes once after more than 60 quiet fixed steps.
        if (count > 60)
        {
            if (changed)
            {
                VSFConfig.SetConfig("GazeStrength", slider.value);
                changed = false;
            }
        }
        else
        {
            count++;
        }
    }
}
