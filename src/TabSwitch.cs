/*
 * Makes a button act as a tab: clicking it turns it white, greys the other tab images, shows its
 * page and hides the listed pages.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabSwitch : MonoBehaviour
{
    public Image[] others;
    public GameObject goOn;
    public GameObject[] goOff;
    Button btn;
    // Start is called before the first frame update
    void Start()
    {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        GetComponent<Image>().color = Color.white;
        foreach (var other in others) {
            // Non-selected tabs get a fixed light grey (0.8) to mark them as inactive.
            other.color = new Color(0.8f, 0.8f, 0.8f, 1f);
        }
        goOn.SetActive(true);
        foreach (var go in goOff) {
            go.SetActive(false);
        }
    }
}
