// Stand-in for UnityEngine.UI's interactive controls (Selectable, Button, Toggle/ToggleGroup, Slider, Scrollbar, ScrollRect, InputField, Dropdown): they hold their values and raise their events; Button.Press() clicks as a player would; a ScrollRect's velocity scrolls it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>
        /// Transitions and colors are only stored: no tint, sprite swap or animation is applied
        /// when the state changes, unlike Unity.
        /// </summary>
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public Animator animator => GetComponent<Animator>();
        protected bool isPointerInside { get; private set; }
        protected bool isPointerDown { get; private set; }
        protected bool hasSelection { get; private set; }

        protected override void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }
        protected override void OnDisable() { isPointerDown = isPointerInside = false; }

        // Interactable and not in a CanvasGroup that forbids interaction, as Unity decides.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => hasSelection = false;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        // Clicks the button as a player would: onClick is raised if the button is active and interactable.
        public void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive()) m_Group.RegisterToggle(this);
                if (m_Group != null && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this);
            }
        }

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // Unity also requires the group itself to be active and enabled; here only this
            // toggle's own activity is checked.
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, notify);
                }
            }
            // The alpha is set at once; Unity fades the graphic over a short time unless the
            // toggle's transition is None.
            if (graphic != null) graphic.canvasRenderer?.SetAlpha(m_IsOn ? 1f : 0f);
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable() { base.OnEnable(); if (m_Group != null) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this, false); } }
        protected override void OnDisable() { m_Group?.UnregisterToggle(this); base.OnDisable(); }

        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }
        internal void UnregisterToggle(Toggle t) => m_Toggles.Remove(t);
        public void NotifyToggleOn(Toggle toggle) => NotifyToggleOn(toggle, true);
        /// <summary>
        /// Unity throws when the toggle is not registered with the group; here any toggle is
        /// accepted and every other toggle in the group is switched off.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (var t in m_Toggles.ToList())
                if (t != toggle)
                {
                    if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
                }
        }
        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
        public void SetAllTogglesOff() { bool old = allowSwitchOff; allowSwitchOff = true; foreach (var t in m_Toggles.ToList()) t.isOn = false; allowSwitchOff = old; }
    }

    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public Direction direction { get; set; }
        public RectTransform fillRect { get; set; }

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (m_Value == v) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }

        /// <summary>
        /// Dragging does nothing here; in Unity it moves the value to the pointer.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get; set; } = 0.2f;
        public Direction direction { get; set; }
        public float value
        {
            get => m_Value;
            set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 m_Normalized = new Vector2(0f, 1f);
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 velocity { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public float horizontalNormalizedPosition { get => m_Normalized.x; set => SetNormalized(new Vector2(value, m_Normalized.y)); }
        public float verticalNormalizedPosition { get => m_Normalized.y; set => SetNormalized(new Vector2(m_Normalized.x, value)); }

        void SetNormalized(Vector2 v)
        {
            if (v == m_Normalized) return;
            m_Normalized = v;
            if (horizontalScrollbar != null) horizontalScrollbar.value = v.x;
            onValueChanged.Invoke(v);
        }

        public void StopMovement() => velocity = Vector2.zero;

        // Inertia, as Unity's clamped ScrollRect: a horizontal velocity (content units a second, content moving right
        // for a positive one) scrolls across the content's part beyond the view, slowing by Unity's deceleration rate.
        protected virtual void LateUpdate()
        {
            float hidden = content != null ? content.rect.width - ((RectTransform)transform).rect.width : 0f;
            // Only horizontal velocity scrolls; a vertical one is never applied, and the drag and
            // scroll-wheel handlers below are empty, unlike Unity's, which move the content.
            if (velocity.x == 0f || hidden <= 0f) return;
            float dt = Time.unscaledDeltaTime;
            // With 400 units hidden, a velocity of 200 and a 0.5 s frame, the position drops by
            // 0.25 and the velocity falls to about 73.
            horizontalNormalizedPosition = Mathf.Clamp01(m_Normalized.x - velocity.x * dt / hidden);
            bool stops = m_Normalized.x == 0f || m_Normalized.x == 1f || Mathf.Abs(velocity.x) < 1f;
            velocity = stops ? Vector2.zero : velocity * Mathf.Pow(0.135f, dt);
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data) { }
    }

    public class InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public Text textComponent { get; set; }
        public bool readOnly { get; set; }
        bool isFocused;
        int caretPosition;

        public string text { get => m_Text; set => SetText(value, true); }

        void SetText(string value, bool notify)
        {
            value ??= "";
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = value;
            if (notify) onValueChanged.Invoke(value);
        }

        // Types characters as a player would (each one validated), then leaves the field: onValueChanged per character, onEndEdit at the end.
        public void ActivateInputField() => isFocused = true;
        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
        public void Append(string input) { foreach (char c in input) Append(c); }
        public void Append(char input)
        {
            if (readOnly) return;
            char c = Validate(input);
            if (c != '\0') text = m_Text + c;
        }

        char Validate(char c)
        {
            // Unity accepts only '0' to '9' for numbers and only ASCII letters and digits for
            // Alphanumeric; char.IsDigit and char.IsLetterOrDigit also pass other Unicode digits
            // and letters, and Name and EmailAddress fall to the default and pass every character,
            // where Unity validates them.
            switch (contentType)
            {
                case ContentType.IntegerNumber: case ContentType.Pin: return char.IsDigit(c) || (c == '-' && m_Text.Length == 0) ? c : '\0';
                case ContentType.DecimalNumber: return char.IsDigit(c) || (c == '.' && !m_Text.Contains('.')) || (c == '-' && m_Text.Length == 0) ? c : '\0';
                case ContentType.Alphanumeric: return char.IsLetterOrDigit(c) ? c : '\0';
                default: return c;
            }
        }

        public virtual void OnSubmit(BaseEventData eventData) => DeactivateInputField();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get => m_Options; set => m_Options = value ?? new List<OptionData>(); }

        public int value { get => m_Value; set => Set(value, true); }
        void Set(int v, bool notify)
        {
            // With no options Unity leaves the value as it is; here it becomes 0, raising
            // onValueChanged when it was not 0 already.
            v = m_Options.Count == 0 ? 0 : Mathf.Clamp(v, 0, m_Options.Count - 1);
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }

        /// <summary>
        /// Nothing is shown; Unity builds and opens the option list.
        /// </summary>
        public void Show() { }
        public void Hide() { }
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
    }
}
