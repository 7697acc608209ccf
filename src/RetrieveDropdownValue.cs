/*
 * Gives its Dropdown to other components: on Start it invokes an event with itself, and listeners
 * can then set its value or fill it with options copied from another dropdown.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable]
public class RetrieveDropdownEvent : UnityEvent<RetrieveDropdownValue> { }

public class RetrieveDropdownValue : MonoBehaviour
{
    public RetrieveDropdownEvent dropdownValueProvider;

    private Dropdown dropdown;

    private void Start()
    {
        dropdown = gameObject.GetComponent<Dropdown>();
        dropdownValueProvider.Invoke(this);
    }

    public void SetValue(int value)
    {
        dropdown.SetValue(value);
    }

    public void CopyOptions(Dropdown template, int start, int len)
    {
        dropdown.options.Clear();
        // Copies at most len entries from start, clipped to the template's count: start 2 and len
        // 3 on a 4-option template copies indices 2 and 3. The option objects are shared, not
        // duplicated.
        for (int i = start; i < template.options.Count && i < start + len; ++i)
            dropdown.options.Add(template.options[i]);
        dropdown.RefreshShownValue();
    }

    public void CopyOptions(Dropdown template)
    {
        CopyOptions(template, 0, template.options.Count);
    }
}
