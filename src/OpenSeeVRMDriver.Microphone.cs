using UnityEngine;

/// <summary>
/// The microphone that lip sync listens to, as chosen in the start screen's list.
/// </summary>
public partial class OpenSeeVRMDriver
{
    /// <summary>The device name; null listens to the default device.</summary>
    public string microphone;

    /// <summary>Takes list entry choice (entry 0 is the placeholder), saves it under the key the start-up restores, and restarts lip sync on it.</summary>
    public void SetMicrophone(int choice)
    {
        if (choice < 1 || choice > Microphone.devices.Length)
            return;
        microphone = Microphone.devices[choice - 1];
        VSFConfig.SetConfig("Microphone", microphone);
        initializeLipSync = true;
    }
}
