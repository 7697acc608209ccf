/*
 * Turns on the listed buttons each time this object is enabled, but only if an avatar is loaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarSelection : MonoBehaviour
{
    public GameObject[] buttons;
    public AvatarLoader avatarLoader;

    void OnEnable() {
        if (avatarLoader.avatar != null) {
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].SetActive(true);
            }
        }
    }
}
