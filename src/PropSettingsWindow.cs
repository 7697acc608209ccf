/*
 * Shows PropManager's baseSettings in two sliders and a toggle, re-reading them when enabled and
 * whenever the selected prop changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PropSettingsWindow : MonoBehaviour
{
    [SerializeField]
    private Slider distanceToAvatar;
    [SerializeField]
    private Slider smoothing;
    [SerializeField]
    private Toggle alwaysOnTop;
    void Start()
    {
        PropManager.Singleton.onSelectedPropChange += RefreshSettings;
    }

    private void OnEnable()
    {
        RefreshSettings();
    }

    /// <summary>
    /// Reads the shared settings, which SelectProp has loaded from the selected prop.
    /// </summary>
    void RefreshSettings()
    {
        Prop.PropSettings currentSettings = PropManager.Singleton.baseSettings;
        distanceToAvatar.value = currentSettings.distanceToAvatar;
        smoothing.value = currentSettings.smoothing;
        alwaysOnTop.isOn = currentSettings.alwaysOnTop;
    }

    void Update()
    {
        
    }
}
