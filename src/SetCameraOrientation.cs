using UnityEngine;

/// <summary>
/// Rotates this transform for landscape and tells both mouse controllers, so their input matches
/// the rotation.
/// </summary>
public class SetCameraOrientation : MonoBehaviour
{
    public MouseCamera mouseCamera;
    public MouseCamera mouseLight;

    public void SetOrientation(bool landscape)
    {
        if (landscape)
        {
            // The angle is taken about the transform's current forward axis, so it depends on the
            // existing orientation.
            transform.localRotation = Quaternion.AngleAxis(-90f, transform.forward);
        }
        else
        {
            transform.localRotation = Quaternion.identity;
        }

        mouseCamera.landscape = landscape;
        mouseLight.landscape = landscape;
    }
}
