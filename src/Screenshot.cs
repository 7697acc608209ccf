/*
 * Saves PNG screenshots to a folder named after the product under Pictures. S takes one at the end
 * of the current frame, and Shift+S takes one 3 seconds later. If the main camera's SSAA component
 * is enabled, the shot is left to it at 3840x2160. Otherwise a clone of the camera renders a
 * 3840x2160 image with the UI canvas hidden and alpha dilation forced on, and the previous state
 * is restored afterwards. File names combine a second-resolution time stamp with a counter that
 * keeps going up for the session.
 */
using MadGoat.SSAA;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class Screenshot : MonoBehaviour
{
    public GameObject canvas;
    public AlphaDilateCommandBuffer alphaDilate;
    public Camera cam;
    public Camera cam2;
    private int shotNumber = 0;
    /// <summary>
    /// Time at which a delayed shot fires; -1 means none is pending.
    /// </summary>
    private float timer = -1;

    void LateUpdate()
    {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            if (Input.GetKeyDown("s"))
            {
                // Pressing Shift+S again before it fires restarts the 3-second delay rather than
                // queuing a second shot.
                timer = Time.time + 3f;
            }
        }
        else
        {
            if (Input.GetKeyDown("s"))
            {
                StartCoroutine(WaitMakeScreenshot());
            }
        }

        if (timer > 0f && Time.time > timer)
        {
            timer = -1f;
            StartCoroutine(WaitMakeScreenshot());
        }
    }

    private byte[] TexToPNG(Texture tex)
    {
        if (tex == null)
        {
            Debug.Log("No texture");
            return null;
        }

        RenderTexture previous = RenderTexture.active;
        // ReadPixels reads from the active render texture, so the source is first blitted into an
        // ARGB32 sRGB temporary that is made active; the previous one is restored afterwards.
        RenderTexture.active = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        Graphics.Blit(tex, RenderTexture.active);
        Texture2D readback = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
        readback.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        readback.Apply();
        RenderTexture.ReleaseTemporary(RenderTexture.active);
        RenderTexture.active = previous;
        byte[] png = readback.EncodeToPNG();
        Destroy(readback);
        return png;
    }

    public bool ScreenshotDone()
    {
        return true;
    }

    public IEnumerator WaitMakeScreenshot()
    {
        // Waiting for the end of the frame lets the frame finish rendering before the capture
        // starts.
        yield return new WaitForEndOfFrame();
        MakeScreenshot();
    }

    public void MakeScreenshot()
    {
        if (alphaDilate == null || canvas == null)
            return;

        string picDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create), Application.productName);

        Directory.CreateDirectory(picDir);
        if (!Directory.Exists(picDir))
            return;

        string dateTime = System.DateTime.Now.ToString("yyyyMMdd-HHmmss");
        shotNumber += 1;
        string target = Path.Combine(picDir, dateTime + "-" + shotNumber + "-VSeeFace.png");
        // A name already taken within the same second moves the counter up until the name is free.
        while (File.Exists(target))
        {
            shotNumber += 1;
            target = Path.Combine(picDir, dateTime + "-" + shotNumber + "-VSeeFace.png");
        }

        MadGoatSSAA ssaa = cam.gameObject.GetComponent<MadGoatSSAA>();
        // The SSAA path returns here, before the canvas is hidden or the camera is cloned.
        if (ssaa.enabled)
        {
            ssaa.screenshotFormat = ImageFormat.PNG;
            ssaa.TakeScreenshot(target, new Vector2(3840, 2160), 2, ScreenshotDone);
            return;
        }

        bool alphaDilateEnabled = alphaDilate.enabled;
        Color backgroundColor = cam.backgroundColor;
        alphaDilate.enabled = true;
        alphaDilate.OnEnable();

        // The clone copies the camera's object and components and takes its parent and local pose,
        // so it sees the same view while the main camera's own target stays unchanged.
        Camera newCam = Instantiate(cam.gameObject).GetComponent<Camera>();
        newCam.transform.SetParent(cam.transform.parent, false);
        newCam.transform.localPosition = cam.transform.localPosition;
        newCam.transform.localRotation = cam.transform.localRotation;
        newCam.transform.localScale = cam.transform.localScale;

        canvas.SetActive(false);

        RenderTexture rt = RenderTexture.GetTemporary(3840, 2160, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        newCam.targetTexture = rt;
        newCam.Render();

        byte[] bytes = TexToPNG(newCam.targetTexture);

        try
        {
            File.WriteAllBytes(target, bytes);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to write screenshot (" + target + "): " + e);
        }

        // The clone's target is cleared before the clone is destroyed and the temporary texture is
        // released.
        newCam.targetTexture = null;

        Destroy(newCam.gameObject);

        RenderTexture.ReleaseTemporary(rt);

        canvas.SetActive(true);

        alphaDilate.enabled = alphaDilateEnabled;
        // The dilation component is turned off again only if it was off before the shot.
        if (!alphaDilateEnabled)
            alphaDilate.OnDisable();
        // Both cameras get the color read from the main camera before the render.
        cam.backgroundColor = backgroundColor;
        cam2.backgroundColor = backgroundColor;
    }
}
