// Stand-in for the engine's EventSystem, input modules and raycasters; nothing is raycast here (UI).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        public GameObject firstSelectedGameObject;

        GameObject currentSelected;
        bool selectionGuard;
        BaseEventData dummyData;

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set
            {
                int i = systems.IndexOf(value);
                if (i < 0) return;
                systems.RemoveAt(i);
                systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return currentSelected; } }
        public bool alreadySelecting { get { return selectionGuard; } }
        public bool isFocused { get { return true; } }
        public BaseInputModule currentInputModule { get; private set; }

        BaseEventData baseEventDataCache
        {
            get
            {
                if (dummyData == null) dummyData = new BaseEventData(this);
                return dummyData;
            }
        }

        /// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            selectionGuard = true;
            if (selected == currentSelected)
            {
                selectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(currentSelected, pointer, ExecuteEvents.deselectHandler);
            currentSelected = selected;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            selectionGuard = false;
        }
        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, baseEventDataCache); }

        /// <summary>
        /// Both overloads always give false here, while Unity asks the current input module whether
        /// the pointer is over a UI object.
        /// </summary>
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }
        public void UpdateModules() { currentInputModule = GetComponent<BaseInputModule>(); }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
            UpdateModules();
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (firstSelectedGameObject != null && currentSelected == null) SetSelectedGameObject(firstSelectedGameObject);
        }

        protected virtual void Update()
        {
            if (current != this || currentSelected == null) return;
            // Only the selection gets its update event. Unity's Update also ticks the input
            // modules and calls Process on the current one, which this stub never does, so no
            // pointer or navigation events start here.
            ExecuteEvents.Execute(currentSelected, baseEventDataCache, ExecuteEvents.updateSelectedHandler);
        }

        public override string ToString() { return "<b>Selected:</b>" + currentSelectedGameObject; }
    }

    public abstract partial class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public virtual void Process() { }
        public virtual bool IsPointerOverGameObject(int pointerId) { return false; }
    }

    public abstract partial class PointerInputModule : BaseInputModule
    {
    }

    public partial class StandaloneInputModule : PointerInputModule
    {
    }

    public abstract partial class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
