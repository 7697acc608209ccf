// Stand-in for the system's device list as the virtual camera driver fills it: the names its install script wrote.
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public partial class WebCamTexture
    {
        /// <summary>Cameras registered by StreamingAssets/UnityCapture/Install.bat (one name a line in Devices.txt there); UnInstall.bat deletes the file.</summary>
        static WebCamDevice[] RegisteredCameras()
        {
            var file = Path.Combine(Application.streamingAssetsPath, "UnityCapture", "Devices.txt");
            if (!File.Exists(file)) return new WebCamDevice[0];
            return File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l != "").Select(name => new WebCamDevice { name = name,
                availableResolutions = new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 } } }).ToArray();
        }
    }
}
