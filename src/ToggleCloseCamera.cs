/*
 * Sets the camera mode from a dropdown. SettingInit restores the saved index. Dropdown changes and
 * the record and clear buttons then all go through ApplyChanges. ApplyChanges passes the index to
 * the avatar loader and shows only the buttons entry at that index. For indices 2 and up it loads
 * a custom camera slot and shows record and clear. It then rebuilds the camera and saves the
 * index.
 */
using UnityEngine.UI;
using UnityEngine;

[DefaultExecutionOrder(10)]
public class ToggleCloseCamera : MonoBehaviour, ISettingInit
{
    public AvatarLoader avatarLoader;
    public MouseCamera mouseCamera;
    public Button recordBtn;
    public Button clearBtn;
    public Dropdown dropdown;
    public GameObject[] buttons;

    private bool settingInitDone = false;

    // Start is called before the first frame update
    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
        {
            return;
        }
        settingInitDone = true;
        recordBtn.onClick.AddListener(OnRecordClick);
        clearBtn.onClick.AddListener(OnClearClick);
        string conf = VSFConfig.GetConfig("CloseCamera", "");
        int value;
        // Only 1 to 11 is restored; an empty, non-numeric or out-of-range value, and 0 itself, all
        // give index 0.
        if (conf != "" && int.TryParse(conf, out value) && value > 0 && value < 12)
        {
            dropdown.value = value;
        }
        else
        {
            dropdown.value = 0;
        }
        // The listener is attached after the restored value is set, so restoring does not call
        // OnClick; ApplyChanges below applies it once instead.
        dropdown.onValueChanged.AddListener((a) => { OnClick(); });
        ApplyChanges();
    }

    public void OnRecordClick()
    {
        mouseCamera.SaveCustom();
        ApplyChanges();
    }

    public void OnClearClick()
    {
        mouseCamera.ClearCustom();
        ApplyChanges();
    }

    public void OnClick()
    {
        ApplyChanges();
    }

    public void ApplyChanges()
    {
        avatarLoader.cameraMode = dropdown.value;
        for (int i = 0; i < buttons.Length; i++)
        {
            if (i == dropdown.value)
            {
                buttons[i].SetActive(true);
            }
            else
            {
                buttons[i].SetActive(false);
            }
        }
        if (dropdown.value >= 2)
        {
            recordBtn.gameObject.SetActive(true);
            clearBtn.gameObject.SetActive(true);
            // The custom slot is the dropdown index minus 2, e.g. index 5 loads slot 3 and index
            // 11 loads slot 9.
            mouseCamera.LoadCustom(true, dropdown.value - 2);
            mouseCamera.Reset();
        }
        else
        {
            recordBtn.gameObject.SetActive(false);
            clearBtn.gameObject.SetActive(false);
            mouseCamera.LoadCustom(false, 0);
        }
        avatarLoader.SetupCamera();
        VSFConfig.SetConfig("CloseCamera", dropdown.value);
    }
}
