// Stand-in for the engine camera's main camera and its perspective projection between screen and world;
// rendering with a replacement shader draws nothing but the background colour, as every render here.
using System.Linq;

namespace UnityEngine
{
    public partial class Camera
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main { get { return created.FirstOrDefault(c => c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera")); } }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        /// <summary>The camera-space direction through a screen point, with z = 1.</summary>
        Vector3 ViewDirection(Vector3 screen)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((screen.x / pixelWidth * 2f - 1f) * t * aspect, (screen.y / pixelHeight * 2f - 1f) * t, 1f);
        }

        /// <summary>The point at the screen position, screen.z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            return transform.position + transform.rotation * (ViewDirection(screen) * screen.z);
        }

        public Ray ScreenPointToRay(Vector3 screen)
        {
            return new Ray(transform.position, transform.rotation * ViewDirection(screen));
        }

        /// <summary>Pixel position of a world point; z is its depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var v = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((v.x / (v.z * t * aspect) + 1f) * 0.5f * pixelWidth, (v.y / (v.z * t) + 1f) * 0.5f * pixelHeight, v.z);
        }

        public void RenderWithShader(Shader shader, string replacementTag)
        {
            Render();
        }
    }
}
