/*
 * Holds the rotation event and reference transform shared by the handles that are its children.
 */
using UnityEngine;

public class RotateGizmoMain : MonoBehaviour
{
    [System.Serializable]
    public class RotateEvent : UnityEngine.Events.UnityEvent<Quaternion> { }
    public RotateEvent onRotate;
    public Transform referenceTransform;
}
