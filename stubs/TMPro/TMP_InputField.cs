// Stand-in for the Unity engine (TMPro): TMP_InputField keeps its text and raises its events; Submit(text) is what typing then Enter does.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected RectTransform m_TextViewport;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] bool m_ReadOnly;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_ResetOnDeActivation = true;
        [SerializeField] bool m_RestoreOriginalTextOnEscape = true;
        [SerializeField] bool m_OnFocusSelectAll = true;
        [SerializeField] float m_CaretBlinkRate = 0.85f;
        [SerializeField] int m_CaretWidth = 1;
        [SerializeField] Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] float m_PointSize = 14f;
        [SerializeField] TMP_FontAsset m_GlobalFontAsset;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] bool m_Focused;

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        protected virtual void SetText(string value, bool sendCallback)
        {
            if (value == null) value = string.Empty;
            value = value.Replace("\0", string.Empty);
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }
        /// <summary>The text component shows the text (asterisks for a password).</summary>
        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_ContentType == ContentType.Password || m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
        public TMP_FontAsset fontAsset { get => m_GlobalFontAsset; set => m_GlobalFontAsset = value; }
        public float pointSize { get => m_PointSize; set => m_PointSize = value; }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) SetText(m_Text, true); } }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; EnforceContentType(); } }
        public InputType inputType { get => m_InputType; set { m_InputType = value; m_ContentType = ContentType.Custom; } }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set { m_CharacterValidation = value; m_ContentType = ContentType.Custom; } }
        public LineType lineType { get => m_LineType; set { m_LineType = value; if (m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected) m_ContentType = ContentType.Custom; } }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public char asteriskChar { get => m_AsteriskChar; set => m_AsteriskChar = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool richText { get => m_RichText; set => m_RichText = value; }
        public bool resetOnDeActivation { get => m_ResetOnDeActivation; set => m_ResetOnDeActivation = value; }
        public bool restoreOriginalTextOnEscape { get => m_RestoreOriginalTextOnEscape; set => m_RestoreOriginalTextOnEscape = value; }
        public bool onFocusSelectAll { get => m_OnFocusSelectAll; set => m_OnFocusSelectAll = value; }
        public float caretBlinkRate { get => m_CaretBlinkRate; set => m_CaretBlinkRate = value; }
        public int caretWidth { get => m_CaretWidth; set => m_CaretWidth = value; }
        public Color caretColor { get => m_CaretColor; set => m_CaretColor = value; }
        public Color selectionColor { get => m_SelectionColor; set => m_SelectionColor = value; }
        public int caretPosition { get; set; }
        public int stringPosition { get => caretPosition; set => caretPosition = value; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool isFocused => m_Focused;
        public OnValidateInput onValidateInput { get; set; }

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard: m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Autocorrected: m_InputType = InputType.AutoCorrect; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Integer; break;
                case ContentType.DecimalNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Decimal; break;
                case ContentType.Alphanumeric: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                case ContentType.Name: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Name; break;
                case ContentType.EmailAddress: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.EmailAddress; break;
                case ContentType.Password: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Pin: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.Digit; break;
            }
        }

        /// <summary>Keeps the characters that typing would let through (content type validation, onValidateInput, line type, character limit).</summary>
        string Typed(string input)
        {
            var result = new System.Text.StringBuilder();
            foreach (char c0 in input ?? string.Empty)
            {
                if (m_CharacterLimit > 0 && result.Length >= m_CharacterLimit) break;
                if ((c0 == '\n' || c0 == '\r') && m_LineType != LineType.MultiLineNewline) continue;
                char c = onValidateInput != null ? onValidateInput(result.ToString(), result.Length, c0) : Validate(result.ToString(), result.Length, c0);
                if (c != '\0') result.Append(c);
            }
            return result.ToString();
        }
        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                // In this stub Regex and CustomValidator let every character through. TMP checks
                // the character against the field's regex, or calls the assigned validator.
                case CharacterValidation.None: case CharacterValidation.Regex: case CharacterValidation.CustomValidator: return ch;
                case CharacterValidation.Digit: return char.IsDigit(ch) ? ch : '\0';
                case CharacterValidation.Integer: return char.IsDigit(ch) || ch == '-' && pos == 0 && !text.Contains('-') ? ch : '\0';
                case CharacterValidation.Decimal:
                    if (char.IsDigit(ch) || ch == '-' && pos == 0 && !text.Contains('-')) return ch;
                    return (ch == '.' || ch == ',') && !text.Contains('.') && !text.Contains(',') ? ch : '\0';
                case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(ch) ? ch : '\0';
                // Here Name keeps each accepted character as typed. TMP's Name validation also
                // changes letter case, capitalising the first letter of each word.
                case CharacterValidation.Name: return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : '\0';
                // EmailAddress only checks the character set here, so a second '@' or two dots in
                // a row get through. TMP's email validation refuses both.
                case CharacterValidation.EmailAddress: return char.IsLetterOrDigit(ch) || "!#$%&'*+-/=?^_`{|}~.@".IndexOf(ch) >= 0 ? ch : '\0';
            }
            return ch;
        }

        /// <summary>Types the text into the field and presses Enter (the console start's `type NAME TEXT`): the field is selected
        /// (onSelect, if it was not), its text is set to what typing lets through (onValueChanged if it changed), then onEndEdit and
        /// onSubmit are raised. Nothing happens when the field is inactive, disabled, not interactable or read-only.</summary>
        public void Submit(string typed)
        {
            if (!IsActive() || !IsInteractable() || m_ReadOnly) return;
            var es = EventSystem.current;
            if (es != null) { if (es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject); }
            else if (!m_Focused) m_OnSelect.Invoke(m_Text);
            m_Focused = true;
            // The whole typed string is set in one step, so onValueChanged fires at most once per
            // Submit. TMP's keyboard input raises it after each accepted character.
            text = Typed(typed);
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
            m_OnSubmit.Invoke(m_Text);
        }

        public void ActivateInputField() { if (IsActive() && IsInteractable()) m_Focused = true; }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (m_Focused) { m_Focused = false; m_OnEndEdit.Invoke(m_Text); }
            var es = EventSystem.current;
            if (clearSelection && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
        }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); m_OnSelect.Invoke(m_Text); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); m_OnDeselect.Invoke(m_Text); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !m_Focused) ActivateInputField(); }
        /// <summary>
        /// MoveTextEnd and MoveTextStart ignore shift in this stub. They only move the caret and
        /// leave selectionAnchorPosition and selectionFocusPosition unchanged, whereas TMP extends
        /// the selection when shift is true.
        /// </summary>
        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
        public void MoveTextStart(bool shift) => caretPosition = 0;
        public void ForceLabelUpdate() => UpdateLabel();
    }
}
