using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The colour picked for the light, or for the ambient light when no light is set; the ambient colour
/// is scaled by the intensity slider.
/// </summary>
[DefaultExecutionOrder(100)]
public class ColorWheelControl : MonoBehaviour
{
    public Light mainLight;
    public Slider intensity;
    public Color color = Color.white;

    void Start()
    {
        UpdateIntensity();
    }

    public void UpdateIntensity()
    {
        if (mainLight != null)
        {
            mainLight.color = color;
            return;
        }
        RenderSettings.ambientIntensity = intensity.value;
        RenderSettings.ambientLight = color * intensity.value;
    }
}
