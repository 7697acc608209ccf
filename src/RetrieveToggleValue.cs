/*
 * On Start, passes itself to listeners through an event so they can later set the value of its
 * Toggle.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable]
public class RetrieveToggleEvent : UnityEvent<RetrieveToggleValue> { }

public class RetrieveToggleValue : MonoBehaviour
{
    public RetrieveToggleEvent toggleValueProvider;

    private Toggle toggle;

    private void Start()
    {
        toggle = gameObject.GetComponent<Toggle>();
        toggleValueProvider.Invoke(this);
    }

    public void SetValue(bool value)
    {
        toggle.SetValue(value);
    }
}
