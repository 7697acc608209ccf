/*
 * Loads a string setting into a text field and notifies listeners once. It then saves every later
 * edit of the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingInput : MonoBehaviour, ISettingInit
{
    public string settingName;
    public string defaultValue = "";
    private InputField input;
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
        string value = VSFConfig.GetConfig(settingName, defaultValue);
        input.SetValue(value);
        input.onValueChanged.Invoke(value);
        // Added after the manual invoke, so loading does not write the value back.
        input.onValueChanged.AddListener(a => OnClick());
    }

    public void OnClick()
    {
        VSFConfig.SetConfig(settingName, input.text);
    }
}
