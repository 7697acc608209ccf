/*
 * Keeps the palette of prop images and stores their file paths in propList.ini under the
 * persistent data path. Start rebuilds a button for each saved path whose file still exists, then
 * rewrites the list so paths to missing files drop out. AddProp adds one file chosen in a file
 * dialog, and SaveList writes the paths of the buttons that are still active.
 */
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PropWindow : MonoBehaviour
{
    public GameObject propButtonPrefab;
    public Transform content;
    private ShellFileDialogs.Filter[] filters;
    private string propListFile;
    void Start()
    {
        propListFile = Application.persistentDataPath + "/propList.ini";
        filters = new ShellFileDialogs.Filter[] {
            new ShellFileDialogs.Filter("Image", new string[] { "png", "jpg", "jpeg", "gif" })
        };
        if (File.Exists(propListFile))
        {
            string[] lines = File.ReadAllLines(propListFile);
            for (int i = 0; i < lines.Length; ++i)
            {
                if (!string.IsNullOrEmpty(lines[i]) && File.Exists(lines[i]))
                {
                    CreatePropButton(lines[i]);
                }
            }
        }
        SaveList();
    }
    private void CreatePropButton(string imagePath)
    {
        // The button sits inside the prefab instance, which is why PropButton.Remove destroys its
        // parent.
        PropButton propButton = Instantiate(propButtonPrefab, content).GetComponentInChildren<PropButton>();
        propButton.window = this;
        propButton.imagePath = imagePath;
    }
    public void AddProp()
    {
        var filename = ShellFileDialogs.FileOpenDialog.ShowSingleSelectDialog(System.IntPtr.Zero, "Open image", null, null, filters, 0);
        // A null result from the dialog adds nothing.
        if (filename == null)
        {
            return;
        }
        CreatePropButton(filename);
        SaveList();
    }
    public void SaveList()
    {
        // Only active buttons are written, in hierarchy order, one path per line.
        IEnumerable<string> propList = GetComponentsInChildren<PropButton>().Where((PropButton b) => b.gameObject.activeSelf).Select((PropButton b) => b.imagePath);
        File.WriteAllLines(propListFile, propList);
    }
}
