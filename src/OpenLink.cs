/*
 * Opens the text of this object's TextMeshProUGUI as a web address when it is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

public class OpenLink : MonoBehaviour, IPointerClickHandler
{
    TextMeshProUGUI text;
    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        var clickedText = text.text;
        if (clickedText == null || clickedText.Trim() == "")
            return;

        clickedText = clickedText.Trim();
        if( clickedText.StartsWith("http://") || clickedText.StartsWith("https://") )
            Application.OpenURL(clickedText);
    }
}
