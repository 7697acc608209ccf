/*
 * Save-as for the expression model. A native save dialog opens in the last model folder from
 * config, or in Documents if that folder is gone. The chosen path gets the model extension if it
 * lacks one, and the model bytes are written there. The path and folder are stored in config, and
 * the path is handed to SaveCurrent, whose button is then enabled. The method returns true only on
 * a successful write; cancelling or an invalid folder returns false, and a failure also shows an
 * error box.
 */
using OpenSee;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ShellFileDialogs;

public class SaveSelected : MonoBehaviour, ISettingInit
{
    public OpenSeeExpression openSeeExpression;
    public SaveCurrent saveCurrent;
    public Button saveCurrentButton;

    private bool settingInitDone = false;

    void Start()
    {
        SettingInit();
    }

    public void SettingInit()
    {
        if (settingInitDone)
            return;
        settingInitDone = true;

        Button button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    public bool SaveAs()
    {
        Filter[] filters = new Filter[2];
        filters[0] = new Filter("OpenSeeExpression models", new string[] { "osemodel" });
        filters[1] = new Filter("All files", new string[] { "*" });

        string directory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        // Documents is both the default and the fallback when the stored folder no longer exists.
        string configuredDirectory = VSFConfig.GetConfig("ModelFileDirectory", directory);
        if (Directory.Exists(configuredDirectory))
            directory = configuredDirectory;

        string selection = FileSaveDialog.ShowDialog(System.IntPtr.Zero, "Save OpenSeeExpression model", directory, null, filters, 0);

        if (selection != null && selection != "" && Directory.Exists(Path.GetDirectoryName(selection)))
        {
            try
            {
                // The check ignores case, so "x.OSEMODEL" is kept, while "x" or "x.bin" gets
                // ".osemodel" appended.
                if (Path.GetExtension(selection).ToLower() != ".osemodel")
                    selection += ".osemodel";

                byte[] data = openSeeExpression.SaveToBytes();
                File.WriteAllBytes(selection, data);
                VSFConfig.SetConfig("ModelFile", selection);
                VSFConfig.SetConfig("ModelFileDirectory", Path.GetDirectoryName(selection));
                // From here a plain save through SaveCurrent overwrites this same file.
                saveCurrent.path = selection;
                saveCurrentButton.interactable = true;
                QuitCheck.dirty = false;
                return true;
            }
            catch (System.Exception e)
            {
                QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), "Saving the expression model failed: " + e.Message, "Error", 8208);
            }
        }

        return false;
    }

    void OnClick()
    {
        SaveAs();
    }
}
