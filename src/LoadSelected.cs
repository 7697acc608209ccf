/*
 * Loads an expression model chosen in a file dialog into the expression component and records it
 * in config. The dialog opens in the last used directory if it still exists, otherwise in
 * Documents. After a successful load the save button is disabled, its target path is cleared and
 * the unsaved-changes flag is reset, since the freshly loaded model has no pending edits.
 */
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadSelected : MonoBehaviour
{
    public OpenSee.OpenSeeExpression openSeeExpression;
    public SaveCurrent saveCurrent;
    public Button saveCurrentButton;


	// Use this for initialization
	void Start ()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick ()
    {
        var filters = new ShellFileDialogs.Filter[] {
            new ShellFileDialogs.Filter("OpenSeeExpression models", new string[] { "osemodel" }),
            new ShellFileDialogs.Filter ("All files", new string[] { "*" })
        };
        var path = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        var configuredDirectory = VSFConfig.GetConfig("ModelFileDirectory", path);
        if (System.IO.Directory.Exists(configuredDirectory))
        {
            path = configuredDirectory;
        }
        var selection = ShellFileDialogs.FileOpenDialog.ShowSingleSelectDialog(System.IntPtr.Zero,
            "Load OpenSeeExpression model", path, null, filters, 0);
        if(selection == null || selection == "" || ! File.Exists(selection)) return;
        try
        {
            var bytes = System.IO.File.ReadAllBytes(selection);
            openSeeExpression.LoadFromBytes(bytes);
            // These steps run only if LoadFromBytes did not throw. A failure shows the exception
            // message and leaves config untouched.
            VSFConfig.SetConfig("ModelFile", selection);
            VSFConfig.SetConfig("ModelFileDirectory", Path.GetDirectoryName(selection));
            saveCurrent.path = "";
            saveCurrentButton.interactable = false;
            QuitCheck.dirty = false;
        }
        catch (Exception e)
        {
            QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), "Loading the expression model failed: " + e.Message, "Error", 8208);
        }
    }
}
