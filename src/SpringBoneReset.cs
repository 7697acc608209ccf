using System.Collections.Generic;
using UnityEngine;
using VRM;

/// <summary>
/// Remembers the rest state of a model's spring bone chains, so that a copy of the model (the
/// preview handed to the loader) starts from rest rather than from a swinging pose.
/// </summary>
public class SpringBoneReset : MonoBehaviour
{
    private readonly Dictionary<Transform, Quaternion> rest = new Dictionary<Transform, Quaternion>();

    /// <summary>Records the local rotation of every transform in every spring bone chain.</summary>
    public void Initialize()
    {
        rest.Clear();
        foreach (VRMSpringBone springBone in GetComponentsInChildren<VRMSpringBone>(true))
        {
            foreach (Transform root in springBone.RootBones)
            {
                if (root == null)
                    continue;
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    rest[t] = t.localRotation;
                }
            }
        }
    }

    /// <summary>Puts the chains back into the recorded rotations; bones destroyed since are skipped.</summary>
    public void Reset()
    {
        foreach (var pair in rest)
        {
            if (pair.Key != null)
                pair.Key.localRotation = pair.Value;
        }
    }
}
