/*
 * Switches this object between a landscape rotation and no rotation, and passes the same landscape
 * flag to both the camera and the light MouseCamera controllers.
 */
using UnityEngine;

public class SetCameraOrientation : MonoBehaviour
{
    public MouseCamera mouseCamera;
    public MouseCamera mouseLight;

    public void SetOrientation(bool landscape)
    {
        if (landscape)
        {
            // A quarter turn about the camera's own viewing axis.
            transform.localRotation = Quaternion.AngleAxis(90f, Vector3.forward);
        }
        else
        {
            transform.localRotation = Quaternion.identity;
        }

        mouseCamera.landscape = landscape;
        mouseLight.landscape = landscape;
    }
}
