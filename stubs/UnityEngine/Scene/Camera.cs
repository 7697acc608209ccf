// Stand-in for the engine's cameras, lights and render settings. The renderer is plain: a camera
// renders its background colour into its target; OnPreRender/OnPostRender run around it.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit, Forward, DeferredLighting, DeferredShading }
    public enum StereoTargetEyeMask { None, Left, Right, Both }
    public enum LightShadows { None, Hard, Soft }

    public partial class Camera : Behaviour
    {
        static readonly System.Collections.Generic.List<Camera> created = new System.Collections.Generic.List<Camera>();

        public Camera() { created.Add(this); }

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public bool forceIntoRenderTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public int targetDisplay { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public float depth { get; set; }
        /// <summary>Focal length in mm on the 24 mm high sensor; it sets the vertical field of view.</summary>
        public float focalLength { get; set; } = 50f;
        /// <summary>
        /// Unlike Unity, where fieldOfView can be set and defaults to 60, here it is read-only and
        /// derived from focalLength. The default 50 mm gives 2·atan(12/50) ≈ 27°.
        /// </summary>
        public float fieldOfView { get { return 2f * Mathf.Atan(12f / focalLength) * Mathf.Rad2Deg; } }

        public void Render()
        {
            // Unlike Unity, which draws the scene, this only fills the target with backgroundColor
            // and ignores clearFlags and cullingMask. With no target texture it does nothing.
            if (targetTexture != null) targetTexture.Fill(backgroundColor);
        }

        /// <summary>One frame of rendering, after LateUpdate: readbacks of the last frame complete, then every enabled camera renders by depth.</summary>
        internal static void RenderFrame()
        {
            Rendering.AsyncGPUReadback.Complete();
            created.RemoveAll(c => c == null);
            foreach (var cam in created.Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray())
            {
                Send(cam, "OnPreRender");
                cam.Render();
                Send(cam, "OnPostRender");
            }
        }

        static void Send(Camera cam, string message)
        {
            foreach (var b in cam.GetComponents<MonoBehaviour>())
                if (b.isActiveAndEnabled) PlayerLoop.Send(b, message);
        }
    }

    public partial class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public static partial class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public static partial class ColorUtility
    {
        /// <summary>Reads #RGB, #RGBA, #RRGGBB and #RRGGBBAA.</summary>
        public static bool TryParseHtmlString(string s, out Color color)
        {
            color = Color.clear;
            if (s == null || !s.StartsWith("#") || !uint.TryParse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            int n = s.Length - 1;
            // Only hex forms are read here, whereas Unity also accepts named colours such as
            // "red".
            if (n == 3 || n == 4) { uint w = 0; for (int i = n - 1; i >= 0; i--) w = (w << 8) | (((v >> (i * 4)) & 15) * 17); v = w; n *= 2; }
            if (n == 6) v = (v << 8) | 255;
            else if (n != 8) return false;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}
