/*
 * One ring handle of a rotation gizmo, a child of the object that rotates. Pressing with the left
 * button records a tangent direction at the hit point. While the mouse stays held, each Update
 * turns mouse movement into a world-space shift one unit in front of the press camera. The part of
 * that shift along the tangent rotates the parent about the handle's forward axis. The parent's
 * rotation, measured relative to the shared reference transform, is then sent through
 * RotateGizmoMain's event. Hovering tints the handle white when no drag is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RotateGizmo : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    public float rotationRatio = 1f;

    private Vector2 lastMousePosition;
    private bool pointerDown;
    private Transform gizmoParent;
    /// <summary>
    /// Tangent of the ring at the grab point: handle forward crossed with the vector from the
    /// center to the hit, so dragging along the ring turns it.
    /// </summary>
    private Vector3 axis;
    private Camera eventCam;
    private MeshRenderer mRenderer;
    private Material mat;
    private Color baseColor;
    private RotateGizmoMain gizmoMain;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            pointerDown = true;
            axis = Vector3.Cross(transform.forward, eventData.pointerCurrentRaycast.worldPosition - transform.position).normalized;
            lastMousePosition = eventData.position;
            eventCam = eventData.pressEventCamera;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover tinting is skipped while any left-button drag is held, so sweeping over other
        // handles mid-drag does not tint them.
        if (!pointerDown && !Input.GetMouseButton(0))
            mat.color = Color.white;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!pointerDown && !Input.GetMouseButton(0))
            mat.color = baseColor;
    }

    private void Start()
    {
        gizmoParent = transform.parent;
        gizmoMain = gizmoParent.GetComponent<RotateGizmoMain>();

        mRenderer = GetComponent<MeshRenderer>();
        mat = mRenderer.material;
        baseColor = mat.color;
    }

    private void Update()
    {
        if (pointerDown)
        {
            if (!Input.GetMouseButton(0)) // Probably released outside the window. Also drag outside the window will miss the first few updates
            {
                pointerDown = false;
                mat.color = baseColor;
            }
            else
            {
                Vector2 mousePosition = Input.mousePosition;

                // Both positions are projected at depth 1 with the press camera, so the shift is
                // in world units at a fixed distance.
                Vector3 delta = eventCam.ScreenToWorldPoint(AddZ(mousePosition, 1f)) - eventCam.ScreenToWorldPoint(AddZ(lastMousePosition, 1f));
                float magnitude = delta.magnitude;

                if (magnitude > 0f)
                {
                    float force = Vector3.Dot(delta / magnitude, axis);

                    // The angle works out to the shift's length along the tangent times
                    // rotationRatio: a 0.02 shift lying fully along the axis gives 0.02 * ratio
                    // degrees.
                    gizmoParent.Rotate(transform.forward, force * rotationRatio * magnitude, Space.World);

                    Transform parent = gizmoParent.parent;
                    // Reparenting with world position kept makes localRotation relative to the
                    // reference for the event; the old parent is restored at once.
                    if (gizmoMain.referenceTransform != null)
                        gizmoParent.SetParent(gizmoMain.referenceTransform, true);
                    gizmoMain.onRotate.Invoke(gizmoParent.localRotation);
                    if (gizmoMain.referenceTransform != null)
                        gizmoParent.SetParent(parent, true);
                }

                // Updated even when the mouse did not move, so each step measures only that
                // frame's movement.
                lastMousePosition = mousePosition;
            }
        }
    }

    private Vector3 AddZ(Vector2 vector, float z)
    {
        return new Vector3(vector.x, vector.y, z);
    }
}
