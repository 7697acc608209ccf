using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One packet of VTube Studio's iOS raw tracking data, as JsonUtility reads it: head pose, eye
/// rotations and the ARKit blendshapes as name (k) and value (v, 0 to 1) pairs.
/// </summary>
[Serializable]
public class VTubeStudioRawTrackingData
{
    public bool FaceFound;
    public Vector3 Rotation;
    public Vector3 Position;
    public Vector3 EyeLeft;
    public Vector3 EyeRight;
    public List<VTSTrackingDataEntry> BlendShapes = new List<VTSTrackingDataEntry>();

    [Serializable]
    public class VTSTrackingDataEntry
    {
        public string k;
        public float v;
    }
}
