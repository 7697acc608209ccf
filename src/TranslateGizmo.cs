/*
 * Makes a handle that drags its parent gizmo along the handle's up axis with the left mouse
 * button. The handle highlights on hover while no drag is running.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TranslateGizmo : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler {

    public float translationRatio = 1f;

    Vector2 lastMousePosition;
    bool pointerDown;

    Transform gizmoParent;
    Vector3 axis;
    Camera eventCam;
    MeshRenderer mRenderer;
    Material mat;
    Color baseColor;

    TranslateGizmoMain gizmoMain;

    /// <summary>
    /// Only the left button starts a drag. The axis, the start position and the camera are stored
    /// so Update can follow the mouse.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Left) {
            pointerDown = true;
            axis = transform.up;
            lastMousePosition = eventData.position;
            eventCam = eventData.pressEventCamera;
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (!pointerDown && !Input.GetMouseButton(0)) {
            mat.color = Color.white;
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (!pointerDown && !Input.GetMouseButton(0)) {
            mat.color = baseColor;
        }
    }

    /// <summary>
    /// Caches the parent, its TranslateGizmoMain and the material whose colour shows the hover
    /// state.
    /// </summary>
    void Start () {
        gizmoParent = transform.parent;
        gizmoMain = gizmoParent.GetComponent<TranslateGizmoMain>();
        mRenderer = GetComponent<MeshRenderer>();
        mat = mRenderer.material;
        baseColor = mat.color;
    }
    
    /// <summary>
    /// The mouse button is polled every frame, and releasing it ends the drag and clears the
    /// highlight.
    /// </summary>
    void Update () {

        if (pointerDown) {
            if (Input.GetMouseButton(0)) {
                Vector2 currentMousePosition = Input.mousePosition;
                // Both mouse positions are turned into world points at depth 1, and their
                // difference is the world-space movement.
                Vector3 screenVectorChange = (eventCam.ScreenToWorldPoint(AddZ(currentMousePosition, 1)) - eventCam.ScreenToWorldPoint(AddZ(lastMousePosition, 1)));
                float mouseMagnitude = screenVectorChange.magnitude;
                if (mouseMagnitude > 0) {
                    // Only the part of the movement along the axis is used. Example: a world move
                    // of length 0.2 at 60° to the axis gives a dot product of 0.5, so the parent
                    // moves 0.1 × translationRatio.
                    float dotProduct = Vector3.Dot(screenVectorChange / mouseMagnitude, axis);
                    gizmoParent.Translate(transform.up * dotProduct * translationRatio * mouseMagnitude, Space.World);
                    Transform current = gizmoParent.parent;
                    if (gizmoMain.referenceTransform != null) {
                        // The gizmo is put under referenceTransform for a moment, keeping its
                        // world position, so the reported localPosition is relative to that
                        // transform. Then the old parent is restored.
                        gizmoParent.SetParent(gizmoMain.referenceTransform, true);
                    }
                    gizmoMain.onTranslate.Invoke(gizmoParent.localPosition);
                    if (gizmoMain.referenceTransform != null) {
                        gizmoParent.SetParent(current, true);
                    }
                }
                lastMousePosition = currentMousePosition;
            } else {
                pointerDown = false;
                mat.color = baseColor;
            }
        }

    }

    /// <summary>
    /// Add z coordinate to vector.
    /// </summary>
    /// <param name="vector">Vector.</param>
    /// <param name="z">The z coordinate to add.</param>
    Vector3 AddZ(Vector2 vector, float z) {
        return new Vector3(vector.x, vector.y, z);
    }

}
