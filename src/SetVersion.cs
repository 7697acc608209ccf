/*
 * Fills the version placeholder in its label and passes the build version to the window title.
 */
using TMPro;
using UnityEngine;

public class SetVersion : MonoBehaviour, VSeeFace.ILocalizedString
{
    void Start()
    {
        var textMesh = gameObject.GetComponent<TextMeshProUGUI>();
        textMesh.text = textMesh.text.Replace("{version}", Application.version);
        SetWindowTitle.SetVersion(Application.version);
    }

    public void UpdateLocalizedString()
    {
        this.Start();
    }
}
