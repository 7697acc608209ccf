/*
 * Keeps the Windows player window at a target size, and disables itself on every other platform.
 * When not resizable, Update forces the target size whenever the screen size differs from it. When
 * resizable, FixedUpdate only acts when the window shrinks below 228x128, and then forces the
 * target size after a grace count. SetTargetRes and SetResizable change the target or mode, update
 * the OS minimum window size, and apply the resolution at once. SettingInit runs only once,
 * whether it is called by Start or earlier by another component.
 */
using UnityEngine;

public class ResolutionFixer : MonoBehaviour, ISettingInit
{
    public bool resizableWindow = false;

    private bool settingInitDone = false;
    /// <summary>
    /// Fixed steps left before forcing the size; -1 means the window is not currently too small.
    /// </summary>
    private int grace = -1;
    private int minHeight = 720;
    private int minWidth = 1280;
    private int targetHeight = 720;
    private int targetWidth = 1280;

    private void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
            return;
        settingInitDone = true;

        if (Application.platform != RuntimePlatform.WindowsPlayer)
        {
            enabled = false;
            return;
        }

        Screen.SetResolution(targetWidth, targetHeight, false);
    }

    private void FixedUpdate()
    {
        // The minimum is rebuilt each fixed step, so switching mode takes effect on the next step.
        if (resizableWindow)
        {
            minHeight = 128;
            minWidth = 228;
        }
        else
        {
            minHeight = targetHeight;
            minWidth = targetWidth;
        }

        // A too-small resizable window is tolerated for 50 fixed steps before the target size is
        // forced back; the count starts again each time the window gets too small.
        if (resizableWindow && (Screen.height < minHeight || Screen.width < minWidth))
        {
            // Trace: the first too-small step sets 50, the next 50 steps count down to 0, and the
            // 52nd forces the size, repeating every step while the window stays too small.
            if (grace < 0)
                grace = 50;
            else if (grace > 0)
                grace--;
            else
            {
                // Possibly maximized or something. Force resolution
                Screen.SetResolution(targetWidth, targetHeight, false);
            }
        }
        else
            grace = -1;
    }

    private void Update()
    {
        // Compares with the minimum, which equals the target in this mode once FixedUpdate or
        // SetTargetRes has run.
        if (!resizableWindow && (Screen.height != minHeight || Screen.width != minWidth))
            Screen.SetResolution(targetWidth, targetHeight, false);
    }

    public void SetTargetRes(int width, int height)
    {
        this.targetWidth = width;
        this.targetHeight = height;

        if (!resizableWindow)
        {
            minHeight = height;
            minWidth = width;
            // The OS minimum is pinned to the target size only in fixed mode; resizable mode keeps
            // the 228x128 set by SetResizable.
            MinimumWindowSize.Set(width, height, true);
        }

        Screen.SetResolution(targetWidth, targetHeight, false);
    }

    public void ResetResolution()
    {
        Screen.SetResolution(targetWidth, targetHeight, false);
    }

    public void SetResizable(bool resizable)
    {
        this.resizableWindow = resizable;

        if (resizable)
        {
            // Same 228x128 floor that FixedUpdate enforces for resizable windows.
            MinimumWindowSize.Set(228, 128, false);
        }
        else
        {
            MinimumWindowSize.Set(this.targetWidth, this.targetHeight, true);
            Screen.SetResolution(this.targetWidth, this.targetHeight, false);
        }
    }
}
