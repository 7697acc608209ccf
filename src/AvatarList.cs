/*
 * Keeps a scrollable list of avatar files that is saved as one path per line in avatarList.ini
 * under the persistent data path. Start rebuilds the list from that file, keeping only paths that
 * still exist, and writes it back. OpenAvatar, AddAvatarToList and RemoveAvatar change the list of
 * AvatarSelect children and save it. SelectAvatar and Deselect work with the static selection
 * state on AvatarSelect and with the AvatarPreview singleton. The first Update loads a default
 * preview or selects avatarToLoad.
 */
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;

public class AvatarList : MonoBehaviour {
    private string avatarListFile;
    public GameObject avatarSelectPrefab;
    public string avatarToLoad;
    public GameObject informationPanel;
    private ShellFileDialogs.Filter[] filters;
    /// <summary>
    /// Despite its name, this is set to true after the one-time work in the first Update has run.
    /// </summary>
    private bool firstUpdate = false;
    public Button selectButton;

    void Start() {
        // Gives AvatarSelect the button to enable when an entry is selected; Deselect resets it to
        // the same button.
        AvatarSelect.selectButton = selectButton;
        avatarListFile = Application.persistentDataPath+"/avatarList.ini";
        filters = AvatarLoader.GetFileFilter();
        if (File.Exists(avatarListFile)) {
            String[] avatarFiles = File.ReadAllLines(avatarListFile);
            for (int i=0;i<avatarFiles.Length;i++) {
                if(!string.IsNullOrEmpty(avatarFiles[i]) && File.Exists(avatarFiles[i])) {
                    AddAvatarToList(avatarFiles[i]);
                }
            }
            // Writes the list back so entries whose files no longer exist drop out of the ini
            // file.
            SaveList();
        }
    }

    private void OnEnable() {
        if (AvatarPreview.instance != null) {
            AvatarPreview.instance.gameObject.SetActive(true);
        }
        informationPanel.SetActive(true);
    }

    private void OnDisable() {
        AvatarPreview.instance.gameObject.SetActive(false);
        informationPanel.SetActive(false);
    }

    void Update() {
        if (!firstUpdate) {
            // With exactly one child, no avatar entries were loaded, so a default avatar is shown
            // in the preview.
            if (transform.childCount == 1) {
                AvatarPreview.instance.LoadCecil();
            }
            if (!string.IsNullOrEmpty(avatarToLoad)) {
                SelectAvatar(avatarToLoad, false);
            }
            firstUpdate = true;
        }
    }

    public void OpenAvatar() {
        string avatarDir = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // The saved AvatarDirectory is used only if it still exists; otherwise the dialog opens in
        // the Documents folder.
        string definedDir = VSFConfig.GetConfig("AvatarDirectory", avatarDir);
        if (Directory.Exists(definedDir)) {
            avatarDir = definedDir;
        }
        string path = ShellFileDialogs.FileOpenDialog.ShowSingleSelectDialog(
            IntPtr.Zero,
            "Load VRM avatar",
            avatarDir,
            null,
            filters,
            0
        );
        if (path != null && path != "") {
    
            AddAvatarToList(path);

            SaveList();
            // Remembers the folder of the chosen file as the next starting directory.
            VSFConfig.SetConfig("AvatarDirectory", Path.GetDirectoryName(path));
        }
    }

    /// <summary>
    /// Paths already present are ignored, so repeated adds and duplicate lines in the ini file
    /// produce a single entry.
    /// </summary>
    public void AddAvatarToList(string filename) {
        if (CheckExistingAvatar(filename)) {
            return;
        }
        GameObject newAvatar = Instantiate(avatarSelectPrefab, transform);
        // The new entry is created last and then moved one place up, so the child that was last
        // before stays at the end.
        newAvatar.transform.SetSiblingIndex(newAvatar.transform.GetSiblingIndex()-1);
        newAvatar.GetComponent<AvatarSelect>().filename = filename;
    }

    private bool CheckExistingAvatar(string filename) {
        // Searches from the parent, so AvatarSelect components anywhere under the parent count as
        // duplicates, not only direct entries.
        AvatarSelect[] selects = transform.parent.GetComponentsInChildren<AvatarSelect>();
        foreach (AvatarSelect select in selects) {
            if (select.filename == filename) {
                return true;
            }
        }
        return false;
    }

    public void RemoveAvatar() {
        // DestroyImmediate removes the entry now, so the SaveList call below no longer finds it
        // and it is dropped from the file.
        DestroyImmediate(AvatarSelect.selectedAvatar.gameObject);
        Deselect();
        SaveList();
    }

    /// <summary>
    /// Selects the first entry whose path matches exactly. If none matches, it only enables the
    /// select button.
    /// </summary>
    public void SelectAvatar(string filename, bool scrollDown=false) {
        AvatarSelect[] selects = GetComponentsInChildren<AvatarSelect>();
        for (int i=0;i<selects.Length;i++) {
            if (selects[i].filename == filename) {
                selects[i].Select(scrollDown);
                return;
            }
        }
        selectButton.interactable = true;
    }

    public void SaveList() {
        AvatarSelect[] selects = GetComponentsInChildren<AvatarSelect>();
        string[] filenames = new string[selects.Length];
        for (int i=0;i<selects.Length;i++) {
            filenames[i] = selects[i].filename;
        }
        File.WriteAllLines(avatarListFile, filenames);
    }

    /// <summary>
    /// Clears both the entry's own state and the static selection, removes the preview and disables
    /// the select button until another avatar is picked.
    /// </summary>
    public void Deselect() {
        if (AvatarSelect.selectedAvatar != null) {
            AvatarSelect.selectedAvatar.Unselect();
        }
        AvatarSelect.selectedAvatar = null;
        AvatarSelect.selectButton = selectButton;
        AvatarPreview.instance.RemoveAvatarPreview();
        selectButton.interactable = false;
    }

}
