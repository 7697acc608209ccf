/*
 * Loads an avatar chosen in a file dialog, from the preview list or from VRoid Hub, and keeps the
 * listed buttons disabled while loading. The dialog runs on a worker thread, which sets selection
 * and then gotFilename. FixedUpdate on the main thread polls those flags and starts the load, and
 * AvatarLoadDone re-enables everything. ready stays false from the start of a request until
 * FixedUpdate picks it up, and that also blocks new clicks.
 */
using System.IO;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class LoadVRMButton : MonoBehaviour
{
    public AvatarLoader avatarLoader;
    public Button[] buttons;
    public GameObject loadingMessage;

    bool ready = true;
    string directory;
    string selection;
    bool loadFromPreview = false;
    bool gotFilename = false;
    bool gotVroid = false;

    public void MarkBusy(bool busy)
    {
        foreach(Button b in buttons)
        {
            b.interactable = ! busy;
        }
    }

    /// <summary>
    /// Callback for every load path. The error box and config are for avatar files only, not for
    /// VRoid Hub models, which leave selection null.
    /// </summary>
    void AvatarLoadDone (bool result, Exception e)
    {
        ready = true;
        MarkBusy(false);
        loadingMessage.SetActive(false);
        if(selection != null)
        {
            if( ! result )
            {
                // A failed load clears the saved avatar, so it is not loaded again automatically
                // at the next start.
                VSFConfig.SetConfig("AvatarFile", "");
                var msg = ".";
                if(e != null)
                {
                    msg = ": " + e.ToString();
                }
                QuitCheck.MessageBox(QuitCheck.GetActiveWindow(),
                    $"Loading VRM avatar failed{msg}" + "\n\n" +
                    "If this is a VSFAvatar file, make sure it was exported from Unity 2019.4.31f1 " +
                    "and was exported to VRM format and reimported before being exported to VSFAvatar format.", "Error", 8208);
            }
            else
            {
                VSFConfig.SetConfig("AvatarDirectory", Path.GetDirectoryName(selection));
                VSFConfig.SetConfig("AvatarFile", selection);
            }
        }
    }

    private void RequestFilename()
    {
        var filters = AvatarLoader.GetFileFilter();
        // Runs on the worker thread. A cancelled dialog leaves selection null or empty, which
        // FixedUpdate treats as nothing to load.
        selection = ShellFileDialogs.FileOpenDialog.ShowSingleSelectDialog(System.IntPtr.Zero,
            "Load VRM avatar", directory, null, filters, 0);
        gotFilename = true;
    }

    private void OnClick ()
    {
        // Ignored while a request is pending or while the avatar loader is enabled.
        if( ! ready || avatarLoader.enabled) return;
        ready = false;
        gotFilename = false;
        try
        {
            directory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var configuredDirectory = VSFConfig.GetConfig("AvatarDirectory", directory);
            if (System.IO.Directory.Exists(configuredDirectory))
            {
                directory = configuredDirectory;
            }
            // The dialog is shown off the main thread, so Unity keeps updating while it is open.
            new Thread(RequestFilename).Start();
        }
        catch(Exception e)
        {
            Debug.Log(e);
            ready = true;
        }
    }

    void FixedUpdate()
    {
        if(ready) return;
        if(gotFilename)
        {
            // ready goes back to true even when the selection is empty, so a cancelled dialog
            // simply ends the request.
            ready = true;
            gotFilename = false;
            if(selection != null && selection != "" && File.Exists(selection))
            {
                try
                {
                    MarkBusy(true);
                    if(loadFromPreview)
                    {
                        avatarLoader.LoadAvatarFromPreview(AvatarLoadDone);
                    }
                    else
                    {
                        avatarLoader.LoadAvatar(selection, AvatarLoadDone);
                    }
                }
                catch(Exception e)
                {
                    // Exceptions thrown while starting the load are routed to the same callback,
                    // so the buttons are re-enabled and the error is reported.
                    Debug.LogError(e);
                    AvatarLoadDone(false, e);
                }
            }
        }
        if(gotVroid)
        {
            ready = true;
            gotVroid = false;
            try
            {
                MarkBusy(true);
                avatarLoader.LoadVRoidAvatar(AvatarLoadDone);
            }
            catch(Exception e)
            {
                Debug.LogError(e);
                AvatarLoadDone(false, e);
            }
        }
        // Reset on every step that runs while a request is pending, so a later dialog-based load
        // never takes the preview path.
        loadFromPreview = false;
    }

    public void Click() {
        OnClick();
    }

    public void LoadSelectedAvatar()
    {
        if(AvatarSelect.selectedAvatar != null)
        {
            selection = AvatarSelect.selectedAvatar.filename;
            // selection is still needed on the preview path, for the File.Exists check in
            // FixedUpdate and for the config update in AvatarLoadDone.
            loadFromPreview = true;
            gotFilename = true;
            ready = false;
        }
        else if(VRoidAvatarSelect.selectedAvatar != null)
        {
            selection = null;
            gotVroid = true;
            ready = false;
        }
    }
}
