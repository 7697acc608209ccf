/*
 * When its button is clicked, opens a file dialog for audio files, starting in the last used
 * folder if that folder still exists and in Documents otherwise. A chosen file that exists is
 * played, and its folder is saved for the next time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using VSeeFace;

public class PickAudio : MonoBehaviour
{
    public AudioPlayer audioPlayer;
    
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        ShellFileDialogs.Filter[] filters = new ShellFileDialogs.Filter[2]{
            new ShellFileDialogs.Filter("Audio files", new string[]{ "ogg", "wav" }),
            new ShellFileDialogs.Filter("All files", new string[]{ "*" }),
        };
        string directory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Documents is also the default when no folder has been stored yet.
        string configuredDirectory = VSFConfig.GetConfig("AudioFileDirectory", directory);
        if (System.IO.Directory.Exists(configuredDirectory))
        {
            directory = configuredDirectory;
        }
        string fileToLoad = ShellFileDialogs.FileOpenDialog.ShowSingleSelectDialog(IntPtr.Zero, "Load audio file", directory, null, filters, 0);
        // Only a non-empty path to an existing file is played, and only then is its folder saved.
        if (fileToLoad != null && fileToLoad != "" && System.IO.Directory.Exists(Path.GetDirectoryName(fileToLoad)) && System.IO.File.Exists(fileToLoad))
        {
            audioPlayer.Play(fileToLoad);
            VSFConfig.SetConfig("AudioFileDirectory", Path.GetDirectoryName(fileToLoad));
        }
    }
}
