/*
 * At start, shows the tutorial without its X button on first run. Otherwise it hides the tutorial,
 * skip button and language picker and activates the same starters that finalButton would.
 */
using UnityEngine;

public class TutorialToggler : MonoBehaviour {
    public GameObject tutorial;
    public GameObject tutorialXButton;
    public GameObject skipButton;
    public TutorialDelay finalButton;
    public GameObject languagePicker;

    void Start() {
        if (VSFConfig.GetConfig("TutorialDone", "") == "") {
            tutorial.SetActive(true);
            tutorialXButton.SetActive(false);
        } else {
            tutorial.SetActive(false);
            skipButton.SetActive(false);
            languagePicker.SetActive(false);
            foreach (var starter in finalButton.starters) {
                starter.SetActive(true);
            }
        }
    }
}
