// Stand-in for the engine's XR namespace: no headset is ever present.
namespace UnityEngine.XR
{
    public static partial class XRSettings
    {
        public static bool enabled { get { return false; } }
    }
}
