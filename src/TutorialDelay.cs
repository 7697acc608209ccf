/*
 * Keeps a tutorial button disabled on first launch and shows a countdown of `delay` seconds; once
 * the tutorial is marked done, it is usable at once. Clicking it marks the tutorial done and hides
 * the tutorial and the language picker.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialDelay : MonoBehaviour {
    public GameObject tutorial;
    public GameObject[] starters;
    public GameObject languagePicker;
    public float delay = 3f;

    Button button;
    Text text;
    float startTime;
    bool firstLaunch;
    public void Start() {
        button = GetComponent<Button>();
        text = GetComponentsInChildren<Text>(true)[0];
        if (VSFConfig.GetConfig("TutorialDone", "") != "") {
            button.interactable = true;
            if (tutorial != null) {
                text.text = "X";
            } else {
                text.text = ">";
            }
        } else {
            button.interactable = false;
            firstLaunch = true;
        }
        if (tutorial != null) {
            // Start also runs from OnEnable, so a listener from that earlier call is replaced.
            button.onClick.RemoveListener(OnClick);
            button.onClick.AddListener(OnClick);
        }
    }

    /// <summary>
    /// Each enable while still locked restarts the countdown from the current time.
    /// </summary>
    void OnEnable() {
        if (button == null) {
            Start();
        }
        if (button.interactable) return;
        startTime = Time.time;
    }

    void Update() {
        if (button == null) {
            Start();
        }
        if (button.interactable) return;
        // The remaining seconds are rounded up: with a delay of 3 and 1.2 seconds gone, the label
        // shows "(2)".
        int secondsLeft = (int)Mathf.Ceil(delay - (Time.time-startTime));
        if (secondsLeft > 0) {
            text.text = "(" + secondsLeft.ToString() + ")";
        } else {
            text.text = ">";
            if (tutorial != null) {
                text.text = "X";
            }
            button.interactable = true;
        }
    }

    public void OnClick() {
        VSFConfig.SetConfig("TutorialDone", "1");
        // The starter objects are activated only after the first-launch wait; later clicks only
        // hide the panels.
        if (firstLaunch) {
            foreach (var starter in starters) {
                starter.SetActive(true);
            }
            firstLaunch = false;
        }
        tutorial.SetActive(false);
        languagePicker.SetActive(false);
    }
}
