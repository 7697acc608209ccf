/*
 * Performs delayed startup setup once the scene has settled. Start fixes the thread culture and
 * puts the placeholder avatar under VRIK control instead of its Animator. Update then waits 30
 * frames before it reloads the saved avatar, locates the face tracker executable and switches this
 * panel off in favour of the next one. It also restores saved tracking settings from config into
 * both the UI widgets and the VRM driver. The microphone dropdown is rebuilt on that run and again
 * on every localization change, with index 0 reserved for a placeholder entry that is shown in
 * red.
 */
using UnityEngine;
using UnityEngine.UI;
using RootMotion.FinalIK;

public class LoadCamList : MonoBehaviour, VSeeFace.ILocalizedString
{
    public OpenSee.OpenSeeWebcamInfo openSeeWebcamInfo;
    public OpenSee.OpenSeeLauncher openSeeLauncher;
    public OpenSee.OpenSeeExpression openSeeExpression;
    public OpenSeeVRMDriver openSeeVRMDriver;
    public Dropdown cameraDropdown;
    public Dropdown micDropdown;
    public GameObject next;
    public InputField widthText;
    public InputField heightText;
    public InputField fpsText;
    public InputField ipText;
    public InputField portText;
    public Toggle toggleAutoBlink;
    public Toggle toggleSmoothAutoBlink;
    public Slider gazeStrengthAdjust;
    public AvatarLoader avatarLoader;
    public AvatarList avatarList;
    int count = 0;
    bool started = false;
    GameObject cecil;

    bool refreshedMicList;
    /// <summary>
    /// Devices are matched to the saved microphone by trimmed name. Only the first match counts,
    /// because newMicVal stops updating once it is at least 1.
    /// </summary>
    private void RefreshMicList()
    {
        var lastVal = micDropdown.value;
        var lastMic = VSFConfig.GetConfig("Microphone", "");
        var newMicVal = 0;
        micDropdown.options.Clear();
        var choose = new Dropdown.OptionData();
        choose.text = Localizer.localizer.Get("[Choose your microphone here]");
        micDropdown.options.Add(choose);
        foreach(string device in Microphone.devices)
        {
            Dropdown.OptionData opt = new Dropdown.OptionData();
            opt.text = device;
            micDropdown.options.Add(opt);
            if(lastMic != "" && device.Trim() == lastMic.Trim() && newMicVal < 1)
            {
                newMicVal = micDropdown.options.Count - 1;
            }
        }
        // The first build selects the saved microphone. Later rebuilds come from a language change
        // and restore the previous index by position, not by name.
        if(refreshedMicList == false)
        {
            micDropdown.value = newMicVal;
        }
        else
        {
            micDropdown.SetValue(lastVal);
        }
        refreshedMicList = true;
        micDropdown.RefreshShownValue();
        MicDropdownValueChanged();
    }
    public void MicDropdownValueChanged()
    {
        micDropdown.captionText.color = Color.black;
        if(micDropdown.value < 1)
        {
            micDropdown.captionText.color = Color.red;
        }
    }
    public void UpdateLocalizedString()
    {
        RefreshMicList();
    }

    void Start()
    {
        // Invariant culture on this thread and on new threads keeps number parsing and formatting
        // independent of the system locale, so "0.5" always uses a decimal point.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

        started = false;
        count = 0;
        cecil = avatarLoader.cecil;
        var anim = cecil.GetComponent<Animator>();
        var vrIK = cecil.GetComponent<VRIK>();
        vrIK.enabled = true;
        anim.enabled = false;
    }

    void Update()
    {
        // count is checked before it is incremented, so counts 0 through 29 return and setup runs
        // on the 31st call. started then blocks every later call, even when the null check below
        // bails out.
        if(started || count++ < 30) return;
        started = true;

        if(openSeeLauncher == null || cameraDropdown == null || next == null) return;
        {
            var value = VSFConfig.GetConfig("AvatarFile", "");
            if(value != "" && System.IO.File.Exists(value))
            {
                avatarList.avatarToLoad = value;
                avatarList.SelectAvatar(value, true);
            }
        }
        var basedir = Application.streamingAssetsPath;
        // Example: with streaming assets at C:\App\App_Data\StreamingAssets, the appended
        // backslash makes GetParent return the StreamingAssets folder. Two more Parent steps give
        // C:\App, so C:\App\Binary\facetracker.exe is tried before falling back to the streaming
        // assets folder.
        var attempt = System.IO.Directory.GetParent(((basedir.EndsWith("\\")) ? basedir : basedir + "\\")).Parent.Parent.FullName;
        if( ! System.IO.File.Exists(attempt + "\\Binary\\facetracker.exe"))
        {
            attempt = basedir;
        }
        // A path saved in config overrides the located one.
        openSeeLauncher.exePath = VSFConfig.GetConfig("FacetrackerPath", attempt + "\\Binary\\facetracker.exe");
        openSeeLauncher.modelPath = VSFConfig.GetConfig("ModelPath", "..\\models\\");
        gameObject.SetActive(false);
        next.SetActive(true);
	    micDropdown.onValueChanged.AddListener((int x) => MicDropdownValueChanged());
        RefreshMicList();
        var modelfile = VSFConfig.GetConfig("ModelFile", "");
        var IP = VSFConfig.GetConfig("IP", "");
        var Port = VSFConfig.GetConfig("Port", "");
        var AutoBlink = VSFConfig.GetConfig("AutoBlink", "0");
        var SmoothAutoBlink = VSFConfig.GetConfig("SmoothAutoBlink", "1");
        var GazeStrength = VSFConfig.GetConfig("GazeStrength", "");
        {
            System.Net.IPAddress addr;
            // The saved IP and port are shown only when they parse; otherwise the fields keep
            // their current text.
            if (IP != "" && System.Net.IPAddress.TryParse(IP, out addr))
            {
                ipText.text = IP;
            }
        }
        {
            int portNumber = 0;
            if (Port != "" && int.TryParse(Port, out portNumber))
            {
                portText.text = Port;
            }
        }
        if (modelfile != "" && System.IO.File.Exists(modelfile))
        {
            try
            {
                var bytes = System.IO.File.ReadAllBytes(modelfile);
                openSeeExpression.LoadFromBytes(bytes);
            }
            catch
            {
            }
        }
        // The expression component is disabled whether or not the saved model loaded, and a failed
        // load is ignored silently.
        openSeeExpression.enabled = false;
        // Only "1" and "0" are acted on; any other saved value leaves both the toggle and the
        // driver as they are.
        if(AutoBlink == "1")
        {
            toggleAutoBlink.isOn = true;
            openSeeVRMDriver.autoBlink = true;
        }
        else if(AutoBlink == "0")
        {
            toggleAutoBlink.isOn = false;
            openSeeVRMDriver.autoBlink = false;
        }
        if(SmoothAutoBlink == "1")
        {
            toggleSmoothAutoBlink.isOn = true;
            openSeeVRMDriver.eyeBlinker.smoothBlink = true;
        }
        else if(SmoothAutoBlink == "0")
        {
            toggleSmoothAutoBlink.isOn = false;
            openSeeVRMDriver.eyeBlinker.smoothBlink = false;
        }
        {
            float strength;
            if(GazeStrength != "" && Utility.ParseFloat(GazeStrength, out strength))
            {
                gazeStrengthAdjust.value = strength;
                openSeeVRMDriver.gazeStrength = strength;
            }
        }
        openSeeVRMDriver.enabled = true;
    }
}
