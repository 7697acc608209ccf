/*
 * Registers or unregisters a virtual webcam by running an install or uninstall batch script
 * through cmd.exe from the streaming-assets folder. Which button is shown depends on whether a
 * webcam device with a fixed name is listed. A click disables both buttons and starts the process.
 * Update polls until the process ends, closes its handle, and then enables the buttons again. The
 * device list is checked again every 10 seconds and right after the process finishes.
 */
using System;
using OpenSee;
using UnityEngine;
using UnityEngine.UI;

public class RegisterCam : MonoBehaviour
{
    /// <summary>
    /// Overwritten by CheckCam with the detection result, so it only chooses the script once
    /// devices have been checked.
    /// </summary>
    public bool unregister;
    public Button registerButton;
    public Button unregisterButton;

    private IntPtr processHandle;
    /// <summary>
    /// Next time CheckCam should run; -1 makes the first Update check at once.
    /// </summary>
    private float check = -1f;
    private bool running = false;
    /// <summary>
    /// Set once when the script exits so that the next check enables the buttons again; otherwise a
    /// check leaves their interactable state as it is.
    /// </summary>
    private bool reenable = false;

    void Start()
    {
        if (registerButton == null)
            registerButton = GetComponent<Button>();

        registerButton.onClick.AddListener(OnClick);
        // Both buttons share one handler; the script run comes from the current unregister flag,
        // not from which button was pressed.
        unregisterButton.onClick.AddListener(OnClick);

        CheckCam();
    }

    void OnClick()
    {
        registerButton.interactable = false;
        unregisterButton.interactable = false;

        string directory = Application.streamingAssetsPath + "\\UnityCapture\\";
        string file = "Install.bat";

        if (unregister)
            file = "UnInstall.bat";

        IntPtr stdInput, stdOutput;

        // The process handle returned here is kept until Update sees the process has ended and
        // closes it.
        OpenSeeProcessInterface.Start(null, "cmd.exe /C " + file, directory, false, null, null, out processHandle, out stdInput, out stdOutput);

        running = true;
    }

    void CheckCam()
    {
        WebCamDevice[] devices = WebCamTexture.devices;

        bool found = false;
        foreach(WebCamDevice device in devices)
        {
            if (device.name == "VSeeFaceCamera")
                found = true;
        }

        unregister = found;
        registerButton.gameObject.SetActive(!unregister);
        unregisterButton.gameObject.SetActive(unregister);
    }

    void Update()
    {
        if (running && !OpenSeeProcessInterface.Alive(processHandle))
        {
            OpenSeeProcessInterface.CloseHandle(processHandle);
            running = false;
            reenable = true;
            // Pushing the next check 10 s ahead lets the device list settle after the script
            // before the buttons are shown again.
            check = Time.time + 10f;
        }

        if (check < 0f || Time.time > check)
        {
            registerButton.interactable = registerButton.interactable || reenable;
            unregisterButton.interactable = unregisterButton.interactable || reenable;
            reenable = false;
            check = Time.time + 10f;

            CheckCam();
        }
    }
}
