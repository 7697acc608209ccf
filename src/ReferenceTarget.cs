/*
 * Each late update, places this object at the target's position and rotation, combined with the
 * offset's local position and rotation.
 */
using UnityEngine;

public class ReferenceTarget : MonoBehaviour
{
    public Transform target;
    public Transform offset;

    void LateUpdate()
    {
        if (target == null)
            return;

        // The offset's local position is added unrotated, in world axes, so turning the target
        // does not swing the offset around it.
        transform.position = target.position + offset.localPosition;
        transform.rotation = target.rotation * offset.localRotation;
    }
}
