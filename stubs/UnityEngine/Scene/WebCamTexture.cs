// Stand-in for the engine's webcam list: one camera with a few capture modes.
using System.Linq;

namespace UnityEngine
{
    public partial struct WebCamDevice
    {
        public string name { get; set; }
        public Resolution[] availableResolutions { get; set; }
    }

    public partial class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices
        {
            get
            {
                // This fixed camera is always listed first, whereas Unity lists the system's own
                // devices.
                return new[] { new WebCamDevice { name = "Stand-in Camera", availableResolutions = new[] {
                    new Resolution { width = 640, height = 480, refreshRate = 30 },
                    new Resolution { width = 1280, height = 720, refreshRate = 30 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 15 } } } }.Concat(RegisteredCameras()).ToArray();
            }
        }
    }
}
