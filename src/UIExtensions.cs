using UnityEngine.UI;

/// <summary>
/// Sets a control's value without firing onValueChanged; callers fire the event by hand when
/// listeners should see the value.
/// </summary>
public static class UIExtensions
{
    public static void SetValue(this Slider slider, float value)
    {
        slider.SetValueWithoutNotify(value);
    }

    public static void SetValue(this Toggle toggle, bool value)
    {
        toggle.SetIsOnWithoutNotify(value);
    }

    public static void SetValue(this Dropdown dropdown, int value)
    {
        dropdown.SetValueWithoutNotify(value);
    }

    public static void SetValue(this InputField input, string value)
    {
        input.SetTextWithoutNotify(value);
    }
}
