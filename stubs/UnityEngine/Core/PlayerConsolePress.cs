// Stand-in for the mouse pressing on an object: the console's press command.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class PlayerConsole
    {
        /// <summary>
        /// A left press on the object at the mouse position: pointer enter and down on it or its nearest handling
        /// parent; the button stays held from the next frame until "button 0 up". A scene object (not screen UI)
        /// is seen through the main camera and hit where the mouse ray meets the sphere of its renderer's largest
        /// extent around it, on the camera's side (no renderer, or a miss: the ray's point nearest to it).
        /// </summary>
        public static void Press(GameObject go)
        {
            if (!go.activeInHierarchy) { Print("not active: " + go.name); return; }
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = Input.mousePosition, pressPosition = Input.mousePosition, clickTime = Time.unscaledTime, pointerEnter = go, pointerPress = go, rawPointerPress = go, eligibleForClick = true };
            var cam = Camera.main;
            if (!(go.transform is RectTransform) && cam != null)
            {
                var ray = cam.ScreenPointToRay(Input.mousePosition);
                var e = go.GetComponent<Renderer>()?.bounds.extents ?? Vector3.zero;
                float r = Mathf.Max(e.x, Mathf.Max(e.y, e.z)), t = Vector3.Dot(go.transform.position - ray.origin, ray.direction);
                float d2 = r * r - (ray.GetPoint(t) - go.transform.position).sqrMagnitude;
                if (d2 > 0f) t -= Mathf.Sign(t) * Mathf.Sqrt(d2);
                var hit = new RaycastResult { gameObject = go, worldPosition = ray.GetPoint(t), screenPosition = Input.mousePosition, distance = t };
                data.pointerCurrentRaycast = data.pointerPressRaycast = hit;
                data.pressEventCamera = cam;
            }
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            Input.QueueMouseButton(0, true);
        }
    }
}
