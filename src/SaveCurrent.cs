/*
 * On click, writes the serialized expression model to the current path. It does nothing if the
 * path is empty, the model is missing or the folder does not exist. The path is set by
 * SaveSelected and emptied by Reset.
 */
using OpenSee;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SaveCurrent : MonoBehaviour
{
    public OpenSeeExpression openSeeExpression;
    public string path;

    void Start()
    {
        Button button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        if (path == null || path == "" || openSeeExpression == null || !Directory.Exists(Path.GetDirectoryName(path)))
            return;

        byte[] data = openSeeExpression.SaveToBytes();
        File.WriteAllBytes(path, data);
        // Cleared only after a successful write; an exception from WriteAllBytes leaves the flag
        // as it was.
        QuitCheck.dirty = false;
    }
}
