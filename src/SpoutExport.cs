using UnityEngine;

/// <summary>
/// Shares the output of the active camera with other programs through Spout, a Windows GPU texture
/// sharing; here it only keeps the camera it follows.
/// </summary>
public class SpoutExport : MonoBehaviour
{
    public Camera cam;

    public void SetCamera(Camera c)
    {
        cam = c;
    }
}
