using UnityEngine;

namespace VSeeFace
{
    public interface ICameraManager
    {
        void Reinitialize();
        void SetupCamera(Camera cam);
        void UpdateCameraState(Camera cam, bool active);
    }

    /// <summary>
    /// Marks a camera of an avatar as a main camera: while it is enabled it renders the output
    /// instead of the scene's camera. With disableSetup it keeps its own background and clear flags.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class VSF_MainCamera : MonoBehaviour
    {
        public bool disableSetup;
        public ICameraManager cameraManager;

        void OnEnable()
        {
            cameraManager?.UpdateCameraState(GetComponent<Camera>(), true);
        }

        void OnDisable()
        {
            cameraManager?.UpdateCameraState(GetComponent<Camera>(), false);
        }
    }
}
