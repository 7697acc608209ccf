/*
 * Each frame, calls the driver's RunEarlyUpdates, but only while that driver component is enabled.
 */
using UnityEngine;
using VSeeFace;

public class OpenSeeVRMDriverEarlyUpdates : MonoBehaviour
{
    public OpenSeeVRMDriver vrmDriver;

    void Update()
    {
        if (vrmDriver.enabled)
        {
            vrmDriver.RunEarlyUpdates();
        }
    }
}
