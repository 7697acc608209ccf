// Stand-in for the engine's Dropdown: options, value and caption; the list itself is never drawn (UI).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public partial class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable]
        public partial class OptionDataList
        {
            public List<OptionData> options { get; set; } = new List<OptionData>();
        }

        [Serializable]
        public partial class DropdownEvent : UnityEvent<int> { }

        public RectTransform template;
        public Text captionText;
        public Image captionImage;
        public Text itemText;

        OptionDataList optionList = new OptionDataList();
        DropdownEvent onValueChangedValue = new DropdownEvent();
        int valueValue;
        bool expanded;

        public List<OptionData> options { get { return optionList.options; } set { optionList.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return onValueChangedValue; } set { onValueChangedValue = value; } }

        /// <summary>Clamped to the options; without options it stays; onValueChanged fires when it changes.</summary>
        public int value { get { return valueValue; } set { Set(value); } }

        public void SetValueWithoutNotify(int input) { Set(input, false); }

        void Set(int input, bool sendCallback = true)
        {
            if (options.Count == 0) return;
            int newValue = Mathf.Clamp(input, 0, options.Count - 1);
            if (newValue == valueValue) return;
            valueValue = newValue;
            RefreshShownValue();
            if (sendCallback) onValueChangedValue.Invoke(valueValue);
        }

        protected override void Awake()
        {
            base.Awake();
            if (captionImage != null) captionImage.enabled = captionImage.sprite != null;
            if (template != null) template.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            ImmediateDestroyDropdownList();
            base.OnDisable();
        }

        public void RefreshShownValue()
        {
            var data = options.Count > 0 ? options[Mathf.Clamp(valueValue, 0, options.Count - 1)] : new OptionData();
            if (captionText != null) captionText.text = data.text ?? "";
            if (captionImage != null)
            {
                captionImage.sprite = data.image;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options)
        {
            foreach (var s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }
        public void AddOptions(List<Sprite> options)
        {
            foreach (var s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            valueValue = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Unlike Unity, which builds the option list from the template and destroys it on Hide,
        /// Show and Hide only set the expanded flag. Nothing is created, and no option can be
        /// picked through the list.
        /// </summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || expanded) return;
            expanded = true;
        }

        public void Hide() { expanded = false; }

        void ImmediateDestroyDropdownList() { expanded = false; }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }
}
