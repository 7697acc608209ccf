// Stand-in for the engine's event data: BaseEventData, PointerEventData, AxisEventData and RaycastResult (UI).
namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public abstract partial class AbstractEventData
    {
        protected bool m_Used;

        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
        public virtual bool used { get { return m_Used; } }
    }

    public partial class BaseEventData : AbstractEventData
    {
        readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }

        public BaseInputModule currentInputModule { get { return eventSystem != null ? eventSystem.currentInputModule : null; } }
        public GameObject selectedObject
        {
            get { return eventSystem != null ? eventSystem.currentSelectedGameObject : null; }
            set { if (eventSystem != null) eventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public partial class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir { get; set; }

        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector2 screenPosition;

        public bool isValid { get { return module != null && gameObject != null; } }
        public void Clear() { this = default(RaycastResult); }
        public override string ToString() { return "Name: " + gameObject + "\nscreenPosition: " + screenPosition + "\ndistance: " + distance; }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }

        GameObject pointerPressValue;
        public GameObject pointerPress
        {
            get { return pointerPressValue; }
            set
            {
                if (pointerPressValue == value) return;
                lastPress = pointerPressValue;
                pointerPressValue = value;
            }
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            eligibleForClick = false;
            pointerId = -1;
            useDragThreshold = true;
        }

        /// <summary>
        /// This is shorter than Unity's, which also lists delta, the raycasts, pointerEnter and
        /// more. Only position, button and pointerPress appear here.
        /// </summary>
        public override string ToString() { return "<b>Position</b>: " + position + "\n<b>button</b>: " + button + "\n<b>pointerPress</b>: " + pointerPress; }
    }
}
