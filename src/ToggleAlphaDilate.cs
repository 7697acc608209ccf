using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button that turns alpha dilation on or off. It also drives Unity Capture through doCapture.
/// </summary>
public class ToggleAlphaDilate : MonoBehaviour
{
    public AlphaDilateCommandBuffer alphaDilate;
    public UnityCapture unityCapture;
    public Camera cam;
    public bool doCapture = false;
    public Camera[] cams;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);

        // Every camera renders into a texture so the dilation command buffers always have a
        // target.
        cams = FindObjectsOfType<Camera>();
        foreach(Camera c in cams)
        {
            // Probably the best solution. Alternative is to turn off/on the relevant CommandBuffers when needed.
            c.forceIntoRenderTexture = true;
        }
    }

    public void Refresh()
    {
        // Under Wine, both Refresh and OnClick do nothing.
        if (DetectWine.wineDetected)
        {
            return;
        }

        // Disabling before re-enabling rebuilds the command buffers from the current state.
        alphaDilate.OnDisable();
        // If either an extra automation of alpha dilation or Unity Capture needs it,
        // keep it on after extra automation has been turned off.
        alphaDilate.enabled = doCapture || alphaDilate.reallyActive;
        if (alphaDilate.enabled)
        {
            alphaDilate.OnEnable();
        }

        if (unityCapture != null)
        {
            unityCapture.enabled = doCapture;
        }
    }

    public void OnClick()
    {
        if (DetectWine.wineDetected)
        {
            return;
        }

        if (alphaDilate == null)
        {
            return; // No action needed.
        }

        alphaDilate.reallyActive = !alphaDilate.reallyActive;
        Refresh();
    }
}
