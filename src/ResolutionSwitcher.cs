/*
 * Lets the user pick the window resolution from presets or custom width and height fields.
 * SettingInit loads ResX/ResY from config, validates them, selects the matching preset and applies
 * it once. Dropdown changes, the Set button and init all end in ApplyChanges. ApplyChanges saves
 * the size to config only when it is at least 960x540 and fits the desktop; otherwise it makes the
 * window resizable instead. The target always goes to ResolutionFixer.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResolutionSwitcher : MonoBehaviour, ISettingInit
{
    public ToggleResizableWindow toggleResizableWindow;
    public ResolutionFixer resolutionFixer;
    public Dropdown dropdown;
    public GameObject custom;
    public InputField width;
    public InputField height;
    public Button setBtn;

    private bool settingInitDone = false;

    private int x = 1280;
    private int y = 720;
    /// <summary>
    /// Index 0 is the custom entry; its -1,-1 is never used as a size, since lookups start at 1.
    /// </summary>
    private Vector2Int[] resMap = new Vector2Int[]
    {
        new Vector2Int(-1, -1), new Vector2Int(960, 540), new Vector2Int(1280, 720), new Vector2Int(1600, 900), new Vector2Int(1920,1080),
    };

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
            return;
        settingInitDone = true;

        dropdown.onValueChanged.AddListener((int i) => { OnChange(); });
        setBtn.onClick.AddListener(OnSetBtn);

        string configX = VSFConfig.GetConfig("ResX", "1280");
        string configY = VSFConfig.GetConfig("ResY", "720");

        Resolution desktopRes = Screen.currentResolution;
        // Unparsable values and values outside 960 up to the desktop size fall back to 1280x720.
        if (configX != "" && (!int.TryParse(configX, out x) || x < 960 || x > desktopRes.width))
            x = 1280;

        if (configY != "" && (!int.TryParse(configY, out y) || y < 540 || y > desktopRes.height))
            y = 720;

        // Set window to resizable if smaller than 1280x720
        toggleResizableWindow.SettingInit();
        // After the checks above this only fires for widths from 960 to 1279 or heights from 540
        // to 719, such as the 960x540 preset.
        if (x < 1280 || y < 720)
        {
            toggleResizableWindow.toggle.isOn = true;
            toggleResizableWindow.ApplyChanges();
        }

        // Setting dropdown.value can fire the listener registered above and so call OnChange; the
        // explicit ApplyChanges below still runs afterwards.
        dropdown.value = 0;
        width.text = x.ToString();
        height.text = y.ToString();

        for (int i = 1; i < resMap.Length; ++i)
        {
            if (resMap[i].x == x && resMap[i].y == y)
                dropdown.value = i;
        }

        ApplyChanges();
    }

    public void OnChange()
    {
        custom.SetActive(dropdown.value == 0);

        // Choosing a preset copies its size; choosing custom keeps the current size and shows the
        // input fields.
        if (dropdown.value >= 1 && dropdown.value < resMap.Length)
        {
            x = resMap[dropdown.value].x;
            y = resMap[dropdown.value].y;
        }

        width.text = x.ToString();
        height.text = y.ToString();
        ApplyChanges();
    }

    public void OnSetBtn()
    {
        // Ignored unless the custom entry is selected.
        if (dropdown.value != 0)
            return;

        int outX, outY;
        // Accepts 228 to 8192 by 128 to 8192; any other input is dropped, and the fields below are
        // reset to the current size.
        if (width.text != "" && height.text != ""
            && int.TryParse(width.text, out outX) && int.TryParse(height.text, out outY)
            && outX >= 228 && outX <= 8192 && outY >= 128 && outY <= 8192)
        {
            x = outX;
            y = outY;
            ApplyChanges();
        }

        width.text = x.ToString();
        height.text = y.ToString();
    }

    public void ApplyChanges()
    {
        Resolution desktopRes = Screen.currentResolution;

        // E.g. a custom 800x600 turns resizable mode on and is not saved, so the next start
        // reloads the previous config size.
        if (x < 960 || y < 540 || x > desktopRes.width || y > desktopRes.height)
        {
            // Set window to resizable if smaller than 960 x 540,
            // or can't fit on the current desktop
            toggleResizableWindow.toggle.isOn = true;
            toggleResizableWindow.ApplyChanges();
        }
        else
        {
            // Save settings to config
            VSFConfig.SetConfig("ResX", x);
            VSFConfig.SetConfig("ResY", y);
        }
        
        resolutionFixer.SetTargetRes(x, y);
    }
}
