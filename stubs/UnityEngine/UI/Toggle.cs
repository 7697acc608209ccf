// Stand-in for the engine's Toggle and ToggleGroup (UI).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }

        [Serializable]
        public partial class ToggleEvent : UnityEvent<bool> { }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        bool isOnValue;
        ToggleGroup groupValue;

        public ToggleGroup group { get { return groupValue; } set { SetToggleGroup(value, true); PlayEffect(true); } }

        /// <summary>Setting a new value fires onValueChanged; in a group that forbids all-off the last one stays on.</summary>
        public bool isOn { get { return isOnValue; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (groupValue != null) groupValue.UnregisterToggle(this);
            if (setMemberValue) groupValue = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && isOnValue && IsActive()) newGroup.NotifyToggleOn(this);
        }

        void Set(bool value, bool sendCallback)
        {
            if (isOnValue == value) return;
            isOnValue = value;
            if (groupValue != null && groupValue.isActiveAndEnabled && IsActive())
            {
                if (isOnValue || (!groupValue.AnyTogglesOn() && !groupValue.allowSwitchOff))
                {
                    isOnValue = true;
                    groupValue.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect(toggleTransition == ToggleTransition.None);
            if (sendCallback) onValueChanged.Invoke(isOnValue);
        }

        void PlayEffect(bool instant)
        {
            if (graphic == null) return;
            graphic.CrossFadeAlpha(isOnValue ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(groupValue, false);
            PlayEffect(true);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        protected override void Start() { base.Start(); PlayEffect(true); }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public partial class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        [NonSerialized] List<Toggle> toggles = new List<Toggle>();

        protected override void Start() { EnsureValidState(); base.Start(); }
        protected override void OnEnable() { EnsureValidState(); base.OnEnable(); }

        void ValidateToggleIsInGroup(Toggle toggle)
        {
            if (toggle == null || !toggles.Contains(toggle))
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
        }

        /// <summary>Turns the other toggles of the group off (firing their events when sendCallback).</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            ValidateToggleIsInGroup(toggle);
            foreach (var t in toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }
        public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }

        /// <summary>Without allowSwitchOff the first toggle is turned on; of several on toggles only the first stays.</summary>
        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && toggles.Count != 0)
            {
                toggles[0].isOn = true;
                NotifyToggleOn(toggles[0]);
            }
            var active = ActiveToggles().ToList();
            if (active.Count > 1)
            {
                var first = GetFirstActiveToggle();
                foreach (var t in active)
                    if (t != first) t.isOn = false;
            }
        }

        /// <summary>
        /// The stub's group has no SetAllTogglesOff, which Unity's ToggleGroup has for turning
        /// every member off.
        /// </summary>
        public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn); }
        public Toggle GetFirstActiveToggle() { return ActiveToggles().FirstOrDefault(); }
    }
}
