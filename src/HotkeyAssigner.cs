using UnityEngine;

/// <summary>
/// Marks a hotkey field; Localizer leaves the labels under it untranslated.
/// </summary>
public partial class HotkeyAssigner : MonoBehaviour
{
}
