/*
 * At startup, fetches the newest release version text from an update server. If that text parses
 * as a version greater than the running application's, the notice is shown with its {version}
 * placeholder filled in. The found version is kept so that UpdateLocalizedString can fill the
 * placeholder again after the notice text is replaced.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class UpdateCheck : MonoBehaviour, VSeeFace.ILocalizedString
{
    public TextMeshProUGUI updateNotice;
    string version = "{version}";

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Current version: " + Application.version);

        StartCoroutine(Check());
    }

    IEnumerator Check()
    {
        // The millisecond timestamp in the query makes each request unique, so a cached reply is
        // not reused.
        WWW www = new WWW("https://updates.example/current.txt?t=" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        yield return www;

        if (www.error != null)
        {
            Debug.Log("Failed to open update URL: " + www.error);
        }
        else
        {
            string latest = www.text.Trim();
            // Versions are compared part by part as numbers. An empty reply never shows the
            // notice.
            Version latestVersion, currentVersion;
            if (Version.TryParse(latest, out latestVersion) && Version.TryParse(Application.version, out currentVersion) && latestVersion > currentVersion)
            {
                updateNotice.gameObject.SetActive(true);
                updateNotice.text = updateNotice.text.Replace("{version}", latest);
                version = latest;
                Debug.Log("Update found: " + latest);
            }
        }
    }

    public void UpdateLocalizedString()
    {
        // Until an update is found, version holds the placeholder itself, so this replacement
        // leaves the text unchanged.
        updateNotice.text = updateNotice.text.Replace("{version}", version);
    }
}
