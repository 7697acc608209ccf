/*
 * Holds what a gizmo's handles share: the event they raise with the new local position, and an
 * optional transform that position is measured against.
 */
using UnityEngine;
using UnityEngine.Events;

public class TranslateGizmoMain : MonoBehaviour {

    [System.Serializable]
    public class TranslateEvent : UnityEvent<Vector3> { }

    public TranslateEvent onTranslate;

    public Transform referenceTransform;
}
