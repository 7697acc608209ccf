/*
 * Resets the program's settings when its button is clicked and the user confirms in a dialog. It
 * renames settings.ini and avatarList.ini to .factoryreset copies, then shows a notice and quits.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FactoryReset : MonoBehaviour {
    void Start() {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    void OnClick() {
        // Proceeds only when the dialog returns 6.
        if (QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), "Do you really want to do a factory reset? This will reset all configuration data and close this program. After you restart the program, all settings will be back at their original values.", "Confirm factory reset", 0x2000 | 0x30 | 0x04) == 6) {
            QuitCheck.dirty = false;
            string configFile = Application.persistentDataPath + "/settings.ini";
            string newConfigFile = Application.persistentDataPath + "/settings.factoryreset";
            try {
                // An older backup is deleted first because File.Move fails when the destination
                // exists. Errors are swallowed, so a missing file does not stop the reset.
                if (File.Exists(newConfigFile)) File.Delete(newConfigFile);
            } catch { }
            try {
                File.Move(configFile, newConfigFile);
            } catch { }
            // Same rename for the avatar list.
            configFile = Application.persistentDataPath + "/avatarList.ini";
            newConfigFile = Application.persistentDataPath + "/avatarList.factoryreset";
            try {
                if (File.Exists(newConfigFile)) File.Delete(newConfigFile);
            } catch { }
            try {
                File.Move(configFile, newConfigFile);
            } catch { }
            QuitCheck.MessageBox(QuitCheck.GetActiveWindow(), "Factory reset done. Closing.", "Factory reset", 0x2000 | 0x40);
            Application.Quit();
        }
    }
}
