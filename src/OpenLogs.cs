/*
 * Opens every log file found under the persistent data path when the Button on this object is
 * clicked. It makes one OpenURL call per existing file and skips files that are missing.
 */
using UnityEngine;

public class OpenLogs : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        string outputpath = Application.persistentDataPath + "/output.txt";
        string errorpath = Application.persistentDataPath + "/error.txt";
        string loggingpath = Application.persistentDataPath + "/log-output.txt";
        string playerpath = Application.persistentDataPath + "/Player.log";
        if (System.IO.File.Exists(outputpath))
        {
            // Trimming leading slashes keeps a Unix path such as /home/user from producing four
            // slashes after file:, and AbsoluteUri percent-encodes characters such as spaces.
            Application.OpenURL(new System.Uri("file:///" + outputpath.TrimStart('/')).AbsoluteUri);
        }

        if (System.IO.File.Exists(errorpath))
        {
            Application.OpenURL(new System.Uri("file:///" + errorpath.TrimStart('/')).AbsoluteUri);
        }

        if (System.IO.File.Exists(loggingpath))
        {
            Application.OpenURL(new System.Uri("file:///" + loggingpath.TrimStart('/')).AbsoluteUri);
        }

        if (System.IO.File.Exists(playerpath))
        {
            Application.OpenURL(new System.Uri("file:///" + playerpath.TrimStart('/')).AbsoluteUri);
        }

    }
}
