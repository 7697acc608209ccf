using UnityEngine;

/// <summary>
/// Keeps the transparent parts of the output usable: the image of the active camera, with the
/// background image behind it and mirrored as set. While export is on, exportRT holds that frame
/// at the virtual camera's 1280x720, whatever the window size.
/// </summary>
public class AlphaDilateCommandBuffer : MonoBehaviour
{
    public bool reallyActive;
    public bool export;
    public bool mirror;
    public bool actuallyDisabled;
    public Texture background;
    public RenderTexture exportRT;
    public Vector4 guardian;
    public bool rescuePixels;

    private Camera cam;
    private bool mirrored;
    private object lastFrame;

    public void SetCamera(Camera c)
    {
        cam = c;
        lastFrame = null;
    }

    public void SetRescuePixels(bool on)
    {
        rescuePixels = on;
    }

    public void ApplyMirrorSetting()
    {
        mirrored = mirror;
    }

    // Both may run twice in a row: the toggles call them on top of the engine.
    public void OnEnable()
    {
        if (cam == null)
            cam = GetComponent<Camera>();
    }

    public void OnDisable()
    {
        exportRT = null;
        lastFrame = null;
    }

    void LateUpdate()
    {
        if (!export || cam == null)
        {
            exportRT = null;
            return;
        }
        if (exportRT == null)
        {
            exportRT = new RenderTexture(1280, 720, 24);
            lastFrame = null;
        }
        var frame = (cam.backgroundColor, background, mirrored);
        if (frame.Equals(lastFrame))
            return;
        lastFrame = frame;

        // The renderer draws the background colour; the image shows through where it is transparent.
        var target = exportRT;
        cam.targetTexture = target;
        cam.Render();
        cam.targetTexture = null;
        if (background == null)
            return;
        var bg = new RenderTexture(target.width, target.height, 0);
        Graphics.Blit(background, bg);
        var active = RenderTexture.active;
        var read = new Texture2D(target.width, target.height);
        RenderTexture.active = bg;
        read.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0);
        RenderTexture.active = active;
        Color c = cam.backgroundColor;
        var result = new Texture2D(target.width, target.height);
        for (int y = 0; y < target.height; y++)
            for (int x = 0; x < target.width; x++)
            {
                Color b = read.GetPixel(mirrored ? target.width - 1 - x : x, y);
                result.SetPixel(x, y, new Color(c.r * c.a + b.r * (1 - c.a), c.g * c.a + b.g * (1 - c.a), c.b * c.a + b.b * (1 - c.a), 1f));
            }
        Graphics.Blit(result, target);
    }
}
