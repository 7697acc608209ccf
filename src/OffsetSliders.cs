/*
 * Converts slider positions into gaze and eyebrow offsets on the VRM driver, pushing all of them
 * after every setter call. While offsets are disabled, the driver gets a zero gaze center and a
 * zero eyebrow value, and the stored offsets wait until offsets are enabled again.
 */
using UnityEngine;
using UnityEngine.UI;
using OpenSee;

public class OffsetSliders : MonoBehaviour
{
    public OpenSeeVRMDriver vrmDriver;
    public OpenSeeIKTarget ikTarget;
    public float gazeX = 1f;
    public float gazeY = 1f;
    float eyebrow = 1f;
    bool mirrored = false;
    bool offsetsEnabled = true;

    public void SetEnabled(bool v)
    {
        offsetsEnabled = v;
        ApplyChanges();
    }

    public void SetGazeX(float v)
    {
        gazeX = v - 1f;
        ApplyChanges();
    }

    public void NotifyMirror(bool isMirror)
    {
        mirrored = isMirror;
        ApplyChanges();
    }

    public void SetGazeY(float v)
    {
        gazeY = 1f - v;
        ApplyChanges();
    }

    public void SetEyebrow(float v)
    {
        eyebrow = -(v - 1f);
        ApplyChanges();
    }

    void ApplyChanges()
    {
        if (offsetsEnabled)
        {
            // Mirroring flips only the horizontal gaze: SetGazeX(1.3) stores 0.3, which is sent as
            // -0.3 when mirrored.
            vrmDriver.gazeCenter = new Vector2(mirrored ? -gazeX : gazeX, gazeY);
            vrmDriver.eyebrowZero = eyebrow;
        }
        else
        {
            vrmDriver.gazeCenter = Vector2.zero;
            vrmDriver.eyebrowZero = 0f;
        }
    }
}
