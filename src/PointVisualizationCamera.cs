/*
 * While this camera renders, sets the main light to white at intensity 0.975, and restores the
 * saved color and intensity after rendering finishes.
 */
using UnityEngine;

public class PointVisualizationCamera : MonoBehaviour
{
    public Light mainLight;
    
    private Color color;
    private float intensity;

    void OnPreRender()
    {
        color = mainLight.color;
        intensity = mainLight.intensity;
        mainLight.color = Color.white;
        mainLight.intensity = .975f;
        Debug.Log(color + " " + mainLight.color);
    }

    void OnPostRender()
    {
        mainLight.color = color;
        mainLight.intensity = intensity;
        Debug.Log("After: " + mainLight.color);
    }
}
