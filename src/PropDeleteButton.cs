/*
 * Clicking it removes the linked palette entry through PropButton.Remove.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PropDeleteButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
{
    public PropButton button;
    public void OnPointerClick(PointerEventData eventData)
    {
        button.Remove();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }
}
