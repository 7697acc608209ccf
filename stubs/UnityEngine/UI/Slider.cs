// Stand-in for the engine's Slider: clamped values, change events and the fill/handle anchors (UI).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Slider : Selectable, IPointerDownHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public partial class SliderEvent : UnityEvent<float> { }

        RectTransform handleRectValue;
        Direction directionValue = Direction.LeftToRight;
        float minValueValue, maxValueValue = 1f, valueValue;
        bool wholeNumbersValue;
        SliderEvent onValueChangedValue = new SliderEvent();

        public SliderEvent onValueChanged { get { return onValueChangedValue; } set { onValueChangedValue = value; } }
        public RectTransform handleRect { get { return handleRectValue; } set { handleRectValue = value; UpdateVisuals(); } }
        public Direction direction { get { return directionValue; } set { if (directionValue != value) { directionValue = value; UpdateVisuals(); } } }
        public float minValue { get { return minValueValue; } set { if (minValueValue != value) { minValueValue = value; Set(valueValue); UpdateVisuals(); } } }
        public float maxValue { get { return maxValueValue; } set { if (maxValueValue != value) { maxValueValue = value; Set(valueValue); UpdateVisuals(); } } }
        public bool wholeNumbers { get { return wholeNumbersValue; } set { if (wholeNumbersValue != value) { wholeNumbersValue = value; Set(valueValue); UpdateVisuals(); } } }

        /// <summary>Clamped to minValue..maxValue (rounded with wholeNumbers); onValueChanged fires when the stored value changes.</summary>
        public virtual float value { get { return wholeNumbersValue ? Mathf.Round(valueValue) : valueValue; } set { Set(value); } }
        public float normalizedValue
        {
            get { return Mathf.Approximately(minValueValue, maxValueValue) ? 0f : Mathf.InverseLerp(minValueValue, maxValueValue, value); }
            set { this.value = Mathf.Lerp(minValueValue, maxValueValue, value); }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValueValue, maxValueValue);
            return wholeNumbersValue ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (valueValue == newValue) return;
            valueValue = newValue;
            UpdateVisuals();
            if (sendCallback) onValueChangedValue.Invoke(newValue);
        }

        int axis { get { return directionValue == Direction.LeftToRight || directionValue == Direction.RightToLeft ? 0 : 1; } }
        bool reverseValue { get { return directionValue == Direction.RightToLeft || directionValue == Direction.TopToBottom; } }

        /// <summary>
        /// Only the handle's anchors follow the value here; the stub has no fillRect, which Unity's
        /// Slider also stretches to the value.
        /// </summary>
        void UpdateVisuals()
        {
            float n = normalizedValue;
            if (handleRectValue != null)
            {
                var min = Vector2.zero;
                var max = Vector2.one;
                min[axis] = max[axis] = reverseValue ? 1 - n : n;
                handleRectValue.anchorMin = min;
                handleRectValue.anchorMax = max;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(valueValue, false);
            UpdateVisuals();
        }

        bool MayDrag(PointerEventData eventData) { return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left; }

        // The pointer position taken in the local space of the handle's parent rect.
        void UpdateDrag(PointerEventData eventData)
        {
            var clickRect = (handleRectValue != null ? handleRectValue.parent : null) as RectTransform;
            if (clickRect == null) return;
            var r = clickRect.rect;
            float size = axis == 0 ? r.width : r.height;
            if (size <= 0) return;
            // Unlike Unity, which converts the screen point through the event camera and keeps the
            // offset of a press on the handle, the stub maps the raw screen position with
            // InverseTransformPoint, so a drag puts the value under the pointer.
            var local = clickRect.InverseTransformPoint(new Vector3(eventData.position.x, eventData.position.y, 0f));
            float offset = axis == 0 ? local.x - r.xMin : local.y - r.yMin;
            float v = Mathf.Clamp01(offset / size);
            normalizedValue = reverseValue ? 1f - v : v;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            // A press on the handle keeps the value; elsewhere the value jumps to the pointer.
            if (handleRectValue != null && eventData.pointerEnter != null && eventData.pointerEnter.transform.IsChildOf(handleRectValue)) return;
            UpdateDrag(eventData);
        }

        /// <summary>
        /// The stub has no OnMove override, so arrow keys don't step the value as on Unity's
        /// Slider.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { if (MayDrag(eventData)) UpdateDrag(eventData); }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }
}
