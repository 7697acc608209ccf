/*
 * Presses the button on this object when the chosen key is released, Escape by default.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonKeyListener : MonoBehaviour {

    public KeyCode buttonKey = KeyCode.Escape;

    void Update() {
        if (Input.GetKeyUp(buttonKey)) {
            GetComponent<Button>().onClick.Invoke();
        }
    }
}
