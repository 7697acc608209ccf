// Stand-in for the engine's Selectable and Button, with the color block, navigation and selection states (UI).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public partial struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color(1f, 1f, 1f, 1f),
                    highlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    pressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
                    selectedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor && pressedColor == other.pressedColor
                && selectedColor == other.selectedColor && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        }
        public override bool Equals(object obj) { return obj is ColorBlock b && Equals(b); }
        public override int GetHashCode() { return normalColor.GetHashCode() ^ pressedColor.GetHashCode(); }
        public static bool operator ==(ColorBlock a, ColorBlock b) { return a.Equals(b); }
        public static bool operator !=(ColorBlock a, ColorBlock b) { return !a.Equals(b); }
    }

    [Serializable]
    public partial struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }

        public bool Equals(Navigation other)
        {
            return mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }

    [Serializable]
    public partial struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    [Serializable]
    public partial class AnimationTriggers
    {
    }

    public partial class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        static readonly List<Selectable> all = new List<Selectable>();

        bool interactableValue = true;
        Graphic targetGraphicValue;
        ColorBlock colorsValue = ColorBlock.defaultColorBlock;
        bool isPointerInside, isPointerDown, hasSelection;

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get { return colorsValue; } set { colorsValue = value; OnSetProperty(); } }
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get { return targetGraphicValue; } set { targetGraphicValue = value; OnSetProperty(); } }
        public Image image { get { return targetGraphicValue as Image; } set { targetGraphic = value; } }

        /// <summary>Turning it off drops the selection if this object is selected.</summary>
        public bool interactable
        {
            get { return interactableValue; }
            set
            {
                if (interactableValue == value) return;
                interactableValue = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        /// <summary>Interactable, and no enabled CanvasGroup above (up to one that ignores its parents) forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactableValue) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (targetGraphicValue == null) targetGraphicValue = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            all.Add(this);
            hasSelection = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            all.Remove(this);
            InstantClearState();
            base.OnDisable();
        }

        protected override void OnCanvasGroupChanged() { OnSetProperty(); }
        void OnSetProperty() { DoStateTransition(currentSelectionState, true); }

        protected virtual void InstantClearState()
        {
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            if (transition == Transition.ColorTint && targetGraphicValue != null) targetGraphicValue.CrossFadeColor(Color.white, 0f, true, true);
            else if (transition == Transition.SpriteSwap && image != null) image.overrideSprite = null;
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy) return;
            Color tint;
            Sprite sprite;
            switch (state)
            {
                case SelectionState.Highlighted: tint = colorsValue.highlightedColor; sprite = spriteState.highlightedSprite; break;
                case SelectionState.Pressed: tint = colorsValue.pressedColor; sprite = spriteState.pressedSprite; break;
                case SelectionState.Selected: tint = colorsValue.selectedColor; sprite = spriteState.selectedSprite; break;
                case SelectionState.Disabled: tint = colorsValue.disabledColor; sprite = spriteState.disabledSprite; break;
                default: tint = colorsValue.normalColor; sprite = null; break;
            }
            // Only ColorTint and SpriteSwap act here; with Transition.Animation nothing happens,
            // while Unity sets the matching trigger on the Animator.
            if (transition == Transition.ColorTint && targetGraphicValue != null)
                targetGraphicValue.CrossFadeColor(tint * colorsValue.colorMultiplier, instant ? 0f : colorsValue.fadeDuration, true, true);
            else if (transition == Transition.SpriteSwap && image != null)
                image.overrideSprite = sprite;
        }

        void EvaluateAndTransitionToSelectionState() { if (IsActive() && IsInteractable()) DoStateTransition(currentSelectionState, false); }

        /// <summary>
        /// Only Explicit mode yields a neighbour in this stub; for Automatic, Horizontal and
        /// Vertical, Unity searches the other active selectables in that direction. Here, arrow-key
        /// moves find nothing unless links are set by hand.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() { return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnLeft : null; }
        public virtual Selectable FindSelectableOnRight() { return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnRight : null; }
        public virtual Selectable FindSelectableOnUp() { return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnUp : null; }
        public virtual Selectable FindSelectableOnDown() { return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnDown : null; }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
                eventData.Use();
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; EvaluateAndTransitionToSelectionState(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; EvaluateAndTransitionToSelectionState(); }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent onClickValue = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return onClickValue; } set { onClickValue = value; } }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClickValue.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
            if (!IsActive() || !IsInteractable()) return;
            DoStateTransition(SelectionState.Pressed, false);
            // The pressed state is left at once here; Unity starts a coroutine that returns to the
            // current state only after fadeDuration, so the press is visible.
            DoStateTransition(currentSelectionState, false);
        }
    }
}
