// Stand-in for the MadGoat SSAA package: the supersampling component, whose screenshot renders the
// camera through the renderer stand-in at the asked size and writes the image.
using System;
using System.IO;
using UnityEngine;

namespace MadGoat.SSAA
{
    public enum ImageFormat { JPG, PNG, EXR }

    [RequireComponent(typeof(Camera))]
    public partial class MadGoatSSAA : MonoBehaviour
    {
        public ImageFormat screenshotFormat = ImageFormat.PNG;

        public void TakeScreenshot(string path, Vector2 size, int multiplier, Func<bool> callback)
        {
            var cam = GetComponent<Camera>();
            var rt = new RenderTexture((int)size.x * multiplier, (int)size.y * multiplier, 24);
            var old = cam.targetTexture;
            cam.targetTexture = rt;
            cam.Render();
            cam.targetTexture = old;
            var small = new RenderTexture((int)size.x, (int)size.y, 0);
            Graphics.Blit(rt, small);
            var active = RenderTexture.active;
            RenderTexture.active = small;
            var tex = new Texture2D(small.width, small.height);
            tex.ReadPixels(new Rect(0, 0, small.width, small.height), 0, 0);
            RenderTexture.active = active;
            File.WriteAllBytes(path, tex.EncodeToPNG());
            callback?.Invoke();
        }
    }
}
