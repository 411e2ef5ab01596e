// Stand-in for the Unity engine (UnityEngine.UI): Selectable controls keep their values and raise their events (Button, Toggle, Slider, ScrollRect).
using System;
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
            normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255), selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1f, fadeDuration = 0.1f,
        };
    }

    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    /// <summary>Base of the controls: interactable (also through parent CanvasGroups), colors, selection through the EventSystem.</summary>
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        /// <summary>
        /// transition, colors and spriteState are only kept here and never applied to
        /// targetGraphic. Unity tints it or swaps its sprite as the control is highlighted,
        /// pressed, selected or disabled.
        /// </summary>
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

        /// <summary>interactable, and no enabled CanvasGroup above (up to one that ignores its parents) turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            foreach (var g in GetComponentsInParent<CanvasGroup>(true))
            {
                if (g.enabled && !g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        /// <summary>
        /// These handlers are empty in this stub, so pointer events change neither selection nor
        /// visual state. Unity's OnPointerDown also selects the object when it is interactable and
        /// the navigation mode is not None.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }

        /// <summary>A left click on this object as the EventSystem sends it: every active IPointerClickHandler on it gets OnPointerClick.</summary>
        protected void SendClick()
        {
            if (!gameObject.activeInHierarchy) return;
            var e = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1, pointerPress = gameObject, pointerClick = gameObject, eligibleForClick = true };
            foreach (var h in gameObject.GetComponents<IPointerClickHandler>())
            {
                if (h is Behaviour b && !b.isActiveAndEnabled) continue;
                try { h.OnPointerClick(e); } catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>Clicks the button (the console start's `click NAME`): the click goes to every click handler on the object,
        /// and onClick is invoked when the button is active, enabled and interactable.</summary>
        public void Press() => SendClick();
        void Click() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Click(); }
        public virtual void OnSubmit(BaseEventData eventData) => Click();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        /// <summary>
        /// This stub never fades graphic in or out when isOn changes; Unity does so.
        /// </summary>
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool send)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (send) onValueChanged.Invoke(value);
        }
        /// <summary>Clicks the toggle, as Button.Press does: isOn flips when active and interactable.</summary>
        public void Press() => SendClick();
        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        /// <summary>
        /// The handle is kept but never moved here. Unity anchors it at the normalized value along
        /// the slider's axis.
        /// </summary>
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public float normalizedValue
        {
            // This stub tests exact equality, where Unity uses Mathf.Approximately. For example,
            // min 0, max 4 and value 1 give 0.25.
            get => minValue == maxValue ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            return wholeNumbers ? Mathf.Round(v) : v;
        }
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }
        /// <summary>The fill rect spans the value along the direction (and a filled Image on it shows it as fillAmount).</summary>
        void UpdateVisuals()
        {
            if (m_FillRect == null) return;
            float n = normalizedValue;
            bool vertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            var fillImage = m_FillRect.GetComponent<Image>();
            // This stub returns before touching the anchors, unlike Unity, which still stretches
            // the fill rect to 0..1 when the image is Filled. For example, 0.25 with RightToLeft
            // on a plain rect gives anchorMin.x 0.75 and anchorMax.x 1.
            if (fillImage != null && fillImage.type == Image.Type.Filled) { fillImage.fillAmount = n; return; }
            Vector2 min = Vector2.zero, max = Vector2.one;
            if (vertical) { if (reverse) min.y = 1 - n; else max.y = n; }
            else { if (reverse) min.x = 1 - n; else max.x = n; }
            m_FillRect.anchorMin = min; m_FillRect.anchorMax = max;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Kept as set (0..1); 1 is the top for vertical, 0 the left for horizontal. A change raises onValueChanged.</summary>
        public Vector2 normalizedPosition { get => m_NormalizedPosition; set => SetPosition(new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y))); }
        public float horizontalNormalizedPosition { get => m_NormalizedPosition.x; set => SetPosition(new Vector2(Mathf.Clamp01(value), m_NormalizedPosition.y)); }
        public float verticalNormalizedPosition { get => m_NormalizedPosition.y; set => SetPosition(new Vector2(m_NormalizedPosition.x, Mathf.Clamp01(value))); }
        void SetPosition(Vector2 p)
        {
            if (p.x == m_NormalizedPosition.x && p.y == m_NormalizedPosition.y) return;
            // Content is never moved here, and the event fires at once. Unity places content from
            // the new position and raises onValueChanged from LateUpdate.
            m_NormalizedPosition = p;
            m_OnValueChanged.Invoke(p);
        }
        public virtual void StopMovement() => velocity = Vector2.zero;
        public virtual void Rebuild() { }
    }
}
