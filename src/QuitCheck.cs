using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Holds back quitting while there is unsaved calibration data and asks the user first.
/// </summary>
public class QuitCheck : MonoBehaviour
{
    public static bool dirty = false;
    public SaveSelected saveSelected;
    public GameObject watchCam;
    public static ResolutionFixer resolutionFixer;
#if ALIVE_WATCH
    public static AliveWatch aliveWatch;
#endif

    [DllImport("user32.dll")]
    public static extern System.IntPtr GetActiveWindow();
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int MessageBox(System.IntPtr hWnd, string text, string caption, uint type);

    private static bool once = true;
    private static int phase = 0;
    private int result = -1;

    private void Start()
    {
        resolutionFixer = GetComponent<ResolutionFixer>();
#if ALIVE_WATCH
        aliveWatch = watchCam.GetComponent<AliveWatch>();
#endif
    }
    /// <summary>
    /// Phases: 0 idle, 1 quit requested, 2 asked or clean, 3 answered. The message box runs in
    /// Update because wantsToQuit has to return at once.
    /// </summary>
    private void Update()
    {
        if (phase == 2 && !dirty)
        {
            Application.Quit();
        }
        if (phase == 1)
        {
            phase = 2;
            if (dirty)
            {
                // 8244 is passed straight to the Windows message box. A result of 6 means Yes.
                result = MessageBox(GetActiveWindow(), "You have unsaved calibration data. Would you like to save before quitting?", "Unsaved data", 8244);
                if (result == 6)
                {
                    saveSelected.SaveAs();
                    dirty = false;
                }
                if (result != -1)
                {
                    phase = 3;
                    Application.Quit();
                }
            }
        }
    }

    static bool WantsToQuit()
    {
#if ALIVE_WATCH
        if (aliveWatch != null) {
            aliveWatch.mustAlive = false;
        }
#endif

        // The window size and resolution are reset only on the first quit attempt.
        if (once)
        {
            MinimumWindowSize.Reset();
            if (resolutionFixer)
            {
                resolutionFixer.ResetResolution();
            }
            else
            {
                Screen.SetResolution(1280, 720, false);
            }
            once = false;
        }
        // Allows the quit once the clean check is done or an answer has been given. Otherwise it
        // starts phase 1 and cancels this quit.
        if ((!dirty && phase > 1) || phase > 2)
        {
            return true;
        }
        phase = 1;
        return false;
    }

    [RuntimeInitializeOnLoadMethod]
    static void RunOnStart()
    {
        Application.wantsToQuit += WantsToQuit;
    }
}
