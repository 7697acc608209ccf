/*
 * Registers the calling thread with the Windows multimedia class scheduler under the "Playback"
 * task, sets or reverts its priority, and switches a GPU priority through a plugin. SetMCSS is the
 * main switch, and SetNoMCSS serves an inverted toggle. SetPriority changes the level used now and
 * on later registration. Thread calls run only in a Windows player build, but the GPU call runs on
 * every platform.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class SetMultimediaPriority : MonoBehaviour
{
    /// <summary>
    /// Non-zero only while the thread is registered; it prevents a second registration and
    /// identifies what to revert.
    /// </summary>
    IntPtr handle = IntPtr.Zero;
    int priority = 1;
    public bool isOn = false;
    uint taskIndex = 0;

    [DllImport("Avrt.dll", EntryPoint = "AvSetMmThreadCharacteristicsW", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern IntPtr AvSetMmThreadCharacteristicsW(String TaskName, ref uint TaskIndex);

    [DllImport("Avrt.dll", EntryPoint = "AvSetMmThreadPriority", SetLastError = true)]
    static extern bool AvSetMmThreadPriority(IntPtr AvrtHandle, int Priority);

    [DllImport("Avrt.dll", EntryPoint = "AvRevertMmThreadCharacteristics", SetLastError = true)]
    static extern bool AvRevertMmThreadCharacteristics(IntPtr AvrtHandle);

    void Start()
    {
        if (Application.platform != RuntimePlatform.WindowsPlayer)
            return;

        SetMCSS(isOn);
    }

    public void SetNoMCSS(bool isOff)
    {
        SetMCSS(!isOff);
    }

    public void SetGPUPriority(bool isOn)
    {
        if (isOn)
            GPUManagementPlugin.SetGPUPriority(7);
        else
            GPUManagementPlugin.SetGPUPriority(0);
    }

    public void SetMCSS(bool isOn)
    {
        SetGPUPriority(isOn);

        if (Application.platform != RuntimePlatform.WindowsPlayer)
            return;

        this.isOn = isOn;
        if (isOn)
        {
            if (handle == IntPtr.Zero)
            {
                handle = AvSetMmThreadCharacteristicsW("Playback", ref taskIndex);
                // On failure the handle stays zero, so a later SetMCSS(true) tries again.
                if (handle == IntPtr.Zero)
                {
                    Debug.Log("Failed to set MCSS characteristic.");
                    return;
                }
                Debug.Log("Set MCSS characteristic.");
                if (AvSetMmThreadPriority(handle, priority))
                {
                    Debug.Log("Set MCSS priority to " + priority);
                }
            }
        }
        else
        {
            if (handle != IntPtr.Zero)
            {
                // Priority goes back to 0 before the registration is reverted, and then the state
                // is cleared for a fresh registration.
                AvSetMmThreadPriority(handle, 0);
                AvRevertMmThreadCharacteristics(handle);
                handle = IntPtr.Zero;
                taskIndex = 0;
                Debug.Log("Reverted MCSS characteristic.");
            }
        }
    }

    public void SetPriority(int newPriority)
    {
        SetGPUPriority(isOn);

        if (Application.platform != RuntimePlatform.WindowsPlayer)
            return;
        if (handle != IntPtr.Zero)
        {
            // Applied at once only when registered; otherwise it is kept for the next
            // registration.
            AvSetMmThreadPriority(handle, newPriority);
        }
        priority = newPriority;
    }

}
