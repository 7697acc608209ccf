/*
 * Opens the app's persistent data folder through a file URI, but only if the folder exists.
 */
using System;
using System.IO;
using UnityEngine;

public class ShowLogFolder: MonoBehaviour
{
    public void OnClick()
    {
        string persistentPath = Application.persistentDataPath;
        if (Directory.Exists(persistentPath))
        {
            Application.OpenURL(new Uri("file:///" + persistentPath.TrimStart('/')).AbsoluteUri);
        }
    }
}
