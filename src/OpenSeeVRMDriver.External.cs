using System.Collections.Generic;
using UnityEngine;
using VRM;

/// <summary>
/// Face data from an iPhone app (FacialMocapReceiver): ARKit-named blendshape values drive the
/// model's clips of those names, or the standard clips where the model has none; the eye
/// rotations drive the eye bones. The head goes through the IK target, ifmHead only records it.
/// </summary>
public partial class OpenSeeVRMDriver
{
    public bool iFacialMocapBlendshapes;
    public bool iFacialMocapMovement;
    public bool iFacialMocapGaze;
    public bool iFacialMocapHybridLipsync;
    public Vector3 ifmHead;
    public Vector2 ifmLeftEye;
    public Vector2 ifmRightEye;

    Dictionary<string, float> perfectSync;
    bool ifmEyesApplied;

    // Standard clips for the ARKit names when the model has no clip of that name.
    static readonly Dictionary<string, BlendShapePreset> standardClips = new Dictionary<string, BlendShapePreset> {
        { "EYEBLINKLEFT", BlendShapePreset.Blink_L }, { "EYEBLINKRIGHT", BlendShapePreset.Blink_R },
        { "JAWOPEN", BlendShapePreset.A }, { "MOUTHFUNNEL", BlendShapePreset.O }, { "MOUTHPUCKER", BlendShapePreset.U },
    };

    /// <summary>
    /// Values 0 to 1 by upper-case ARKit name, received at a time in seconds;
    /// null clears them and sets the clips they drove back to 0.
    /// </summary>
    public void SetExternalPerfectSync(Dictionary<string, float> blendshapes, float time)
    {
        if (blendshapes == null && perfectSync != null && vrmBlendShapeProxy != null)
        {
            foreach (var name in perfectSync.Keys)
                vrmBlendShapeProxy.AccumulateValue(ExternalKey(name), 0f);
            vrmBlendShapeProxy.Apply();
        }
        perfectSync = blendshapes == null ? null : new Dictionary<string, float>(blendshapes);
    }

    BlendShapeKey ExternalKey(string name)
    {
        var key = BlendShapeKey.CreateUnknown(name);
        var avatar = vrmBlendShapeProxy.BlendShapeAvatar;
        if ((avatar == null || avatar.GetClip(key) == null) && standardClips.TryGetValue(name, out var preset))
            return BlendShapeKey.CreateFromPreset(preset);
        return key;
    }

    /// <summary>
    /// Called first in LateUpdate: true when the iPhone data replaced this frame's face, either
    /// its blendshapes or, without tracker data, its eyes. The tracker's eyes still move the
    /// bones where the phone's eyes are off.
    /// </summary>
    bool ApplyExternal()
    {
        if (vrmBlendShapeProxy == null)
            return false;
        if (!iFacialMocapGaze)
            ApplyExternalEyes();
        if (iFacialMocapBlendshapes && perfectSync != null)
        {
            foreach (var p in perfectSync)
                vrmBlendShapeProxy.AccumulateValue(ExternalKey(p.Key), p.Value);
            vrmBlendShapeProxy.Apply();
        }
        else if (!iFacialMocapGaze || lastTime >= 0)
            return false;
        ApplyExternalEyes();
        return true;
    }

    /// <summary>
    /// The eye rotations in degrees (pitch, yaw) on the eye bones' rest pose; once more after the
    /// phone's eyes go off, so that the receiver's zero angles bring the bones back to rest.
    /// </summary>
    void ApplyExternalEyes()
    {
        if (!iFacialMocapGaze && !ifmEyesApplied)
            return;
        ifmEyesApplied = iFacialMocapGaze;
        foreach (var (eye, angles) in new[] { (leftEye, ifmLeftEye), (rightEye, ifmRightEye) })
        {
            if (eye == null)
                continue;
            if (!eyeRest.TryGetValue(eye, out var rest))
                eyeRest[eye] = rest = eye.localRotation;
            eye.localRotation = rest * Quaternion.Euler(angles.x, angles.y, 0f);
        }
    }
}
