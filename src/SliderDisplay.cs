/*
 * A label that shows a slider's value to two decimals and moves itself above the slider's handle.
 * Two extra objects are switched to mark the active and enabled states.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderDisplay : MonoBehaviour
{
    public Text text;
    public GameObject active;
    public GameObject on;
    RectTransform rect;

    public void SetActive(bool v)
    {
        active.SetActive(v);
    }

    public void SetEnabled(bool v)
    {
        on.SetActive(v);
    }

    public void UpdateDisplay(Slider slider)
    {
        text.text = slider.value.ToString("0.00");
        if (rect == null)
        {
            rect = GetComponent<RectTransform>();
        }
        var corners = new Vector3[4];
        slider.handleRect.GetWorldCorners(corners);
        // Corners 1 and 2 are the handle's top-left and top-right, so the label is centered on the
        // handle's top edge and keeps its own z.
        rect.transform.position = new Vector3((corners[1].x + corners[2].x) / 2, corners[1].y, rect.transform.position.z);
    }
}
