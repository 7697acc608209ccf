using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Light rotation save, reset and load options.
/// </summary>
public class LightSaveReset : MonoBehaviour, ISettingInit
{
    public Button btnSave;
    public Button btnReset;

    public MouseCamera mouseLight;

    private Vector3 defaultRotation;
    private bool settingInitDone;

    void Start()
    {
        SettingInit();
    }

    /// <summary>
    /// Initialize our light rotation from the default rotation or custom rotation as specified in the VSeeFace_Config.
    /// </summary>
    public void SettingInit()
    {
        if (settingInitDone)
            return;
        settingInitDone = true;

        // The default is captured before saved values are applied, so Reset goes back to the
        // scene's rotation.
        defaultRotation = mouseLight.GetRotation();

        // buttons
        btnSave.onClick.AddListener(OnClickSave);
        btnReset.onClick.AddListener(OnClickReset);

        // set rotation
        Vector3 rot = new Vector3(defaultRotation.x, defaultRotation.y, defaultRotation.z);

        // Each axis is optional; a missing or unparsable value keeps that axis at its default.
        string raw = VSFConfig.GetConfig("LightRotationX", "");
        float val;
        if (raw != "" && Utility.ParseFloat(raw, out val))
        {
            rot.x = val;
        }

        raw = VSFConfig.GetConfig("LightRotationY", "");
        if (raw != "" && Utility.ParseFloat(raw, out val))
        {
            rot.y = val;
        }

        raw = VSFConfig.GetConfig("LightRotationZ", "");
        if (raw != "" && Utility.ParseFloat(raw, out val))
        {
            rot.z = val;
        }

        mouseLight.SetRotation(rot);
        mouseLight.Initialize();
    }

    void OnClickSave()
    {
        Vector3 rot = mouseLight.GetRotation();
        mouseLight.Initialize(); // adjust ofsets
        // Saved as the keys LightRotationX, Y and Z, which loading reads.
        VSFConfig.SetConfig("LightRotation", rot);
    }

    void OnClickReset()
    {
        mouseLight.SetRotation(defaultRotation);
        mouseLight.Initialize(); // adjust ofsets
        // Empty strings make the next load fall back to the default rotation.
        VSFConfig.SetConfig("LightRotationX", "");
        VSFConfig.SetConfig("LightRotationY", "");
        VSFConfig.SetConfig("LightRotationZ", "");
    }
}
