/*
 * Reads a frame-rate cap from an input field and applies it to Application.targetFrameRate. Only
 * 4..9999 is accepted, and each accepted entry is saved. Init loads the stored cap with 60 as
 * fallback.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetTargetFramerate : MonoBehaviour, ISettingInit
{
    public InputField input;
    public int fpsCap = 0;

    private bool settingInitDone = false;

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
            return;
        settingInitDone = true;

        input = GetComponent<InputField>();
        input.onValueChanged.AddListener(a => OnChange());
        // Read before the field is set, because the listener above saves each accepted value and
        // would overwrite the stored one with 60.
        string targetFps = VSFConfig.GetConfig("TargetFramerate", "60");
        Application.targetFrameRate = 60;
        input.text = "60";
        if (targetFps != "")
        {
            int fps;
            if (int.TryParse(targetFps, out fps))
            {
                // A stored "3" or "10000" is rejected, leaving 60 applied.
                if (fps > 3 && fps < 10000)
                {
                    input.text = fps.ToString();
                    fpsCap = fps;
                    Application.targetFrameRate = fps;
                }
            }
        }
    }

    public void OnChange()
    {
        if (input.text != "")
        {
            int fps;
            if (int.TryParse(input.text, out fps))
            {
                if (fps > 3 && fps < 10000)
                {
                    Application.targetFrameRate = fps;
                    fpsCap = fps;
                    VSFConfig.SetConfig("TargetFramerate", fps);
                }
            }
        }
    }
}
