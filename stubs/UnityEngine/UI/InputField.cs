// Stand-in for the engine's InputField: text with validation and limits, events, focus; keys Enter and Escape end the edit (UI).
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class InputField : Selectable, IPointerClickHandler, ISubmitHandler, IUpdateSelectedHandler
    {
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public partial class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public partial class EndEditEvent : UnityEvent<string> { }
        [Serializable]
        public partial class OnChangeEvent : UnityEvent<string> { }

        protected string m_Text = "";
        Text textComponentValue;
        Graphic placeholderValue;
        LineType lineTypeValue = LineType.SingleLine;
        bool allowInput, shouldActivateNextUpdate, wasCanceled;
        string originalText = "";

        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public OnValidateInput onValidateInput;
        public InputType inputType = InputType.Standard;
        public CharacterValidation characterValidation = CharacterValidation.None;
        public bool readOnly;
        public char asteriskChar = '*';

        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool isFocused { get { return allowInput; } }

        public Text textComponent { get { return textComponentValue; } set { textComponentValue = value; UpdateLabel(); } }
        public Graphic placeholder { get { return placeholderValue; } set { placeholderValue = value; UpdateLabel(); } }

        void SingleLine(InputType input, CharacterValidation validation)
        {
            lineTypeValue = LineType.SingleLine;
            inputType = input;
            characterValidation = validation;
        }

        /// <summary>A different text (after validation and the character limit) fires onValueChanged; the label follows.</summary>
        public string text { get { return m_Text; } set { SetText(value, true); } }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        protected virtual void SetText(string value, bool sendCallback)
        {
            if (m_Text == value) return;
            if (value == null) value = "";
            value = value.Replace("\0", "");
            if (lineTypeValue == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (onValidateInput != null || characterValidation != CharacterValidation.None)
            {
                var sb = new StringBuilder();
                foreach (char c in value)
                {
                    char ok = onValidateInput != null ? onValidateInput(sb.ToString(), sb.Length, c) : Validate(sb.ToString(), sb.Length, c);
                    if (ok != 0) sb.Append(ok);
                }
                // No character limit is applied in this stub; Unity also cuts the text to
                // characterLimit here.
                value = sb.ToString();
            }
            if (m_Text == value) return;
            m_Text = value;
            caretPosition = selectionAnchorPosition = selectionFocusPosition = Math.Min(caretPosition, m_Text.Length);
            if (sendCallback) onValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        /// <summary>The character check of the content type; 0 drops the character.</summary>
        protected char Validate(string text, int pos, char ch) { return ValidateChar(characterValidation, text, pos, ch); }

        internal static char ValidateChar(CharacterValidation characterValidation, string text, int pos, char ch)
        {
            switch (characterValidation)
            {
                case CharacterValidation.None: return ch;
                case CharacterValidation.Integer:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    return '\0';
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    if ((ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",")) return ch;
                    return '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                case CharacterValidation.Name:
                    if (char.IsLetter(ch))
                    {
                        bool wordStart = pos == 0 || text[pos - 1] == ' ';
                        return wordStart ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch);
                    }
                    if (ch == '\'' && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'' && !text.Contains("'")) return ch;
                    if (ch == ' ' && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'') return ch;
                    return '\0';
                case CharacterValidation.EmailAddress:
                    if (char.IsLetterOrDigit(ch) && ch < 128) return ch;
                    if (ch == '@' && !text.Contains("@")) return ch;
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0) return ch;
                    if (ch == '.' && (pos == 0 || text[pos - 1] != '.')) return ch;
                    return '\0';
            }
            return ch;
        }

        protected void UpdateLabel()
        {
            if (placeholderValue != null) placeholderValue.enabled = string.IsNullOrEmpty(m_Text);
            if (textComponentValue == null) return;
            textComponentValue.text = inputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
        }

        /// <summary>The field takes the focus in the next LateUpdate, as in the engine.</summary>
        public void ActivateInputField()
        {
            if (textComponentValue == null || !IsActive() || !IsInteractable()) return;
            shouldActivateNextUpdate = true;
        }

        void ActivateInputFieldInternal()
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
            allowInput = true;
            originalText = m_Text;
            wasCanceled = false;
            // The caret goes to the end with nothing selected; Unity, whose default is to select
            // all on focus, selects the whole text instead.
            caretPosition = selectionAnchorPosition = selectionFocusPosition = m_Text.Length;
            UpdateLabel();
        }

        /// <summary>Ends the edit: a cancel puts the text from before back; onEndEdit fires with the text.</summary>
        public void DeactivateInputField()
        {
            if (!allowInput) return;
            allowInput = false;
            if (placeholderValue != null) placeholderValue.enabled = string.IsNullOrEmpty(m_Text);
            if (textComponentValue != null && IsInteractable())
            {
                if (wasCanceled) text = originalText;
                onEndEdit.Invoke(m_Text);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null) m_Text = "";
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            shouldActivateNextUpdate = false;
            base.OnDisable();
        }

        protected virtual void LateUpdate()
        {
            if (shouldActivateNextUpdate)
            {
                shouldActivateNextUpdate = false;
                if (!allowInput) ActivateInputFieldInternal();
                return;
            }
            if (!allowInput) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                wasCanceled = true;
                DeactivateInputField();
                return;
            }
            bool enter = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            if (enter && lineTypeValue != LineType.MultiLineNewline)
            {
                onSubmit.Invoke(m_Text);
                DeactivateInputField();
                return;
            }
            if (readOnly) return;
            string typed = Input.inputString;
            if (string.IsNullOrEmpty(typed)) return;
            // Typed text is always added or removed at the end of the string, whatever
            // caretPosition says; Unity edits at the caret, replaces any selection, and also
            // handles arrow keys, Delete and copy and paste.
            var t = m_Text;
            foreach (char c in typed)
            {
                if (c == '\b') { if (t.Length > 0) t = t.Substring(0, t.Length - 1); }
                else if (c == '\n' || c == '\r') { if (lineTypeValue == LineType.MultiLineNewline) t += "\n"; }
                else t += c;
            }
            text = t;
            caretPosition = selectionAnchorPosition = selectionFocusPosition = m_Text.Length;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) shouldActivateNextUpdate = true;
        }

        /// <summary>
        /// Empty in this stub; Unity reads the queued keyboard events here, and LateUpdate above
        /// does that work instead.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}
