// Stand-in for the Unity engine (UnityEngine.EventSystems): pointer and selection handler interfaces, event data and the EventSystem (plain: no raycasts).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    /// <summary>Base of the UI components (a MonoBehaviour: it defines no script messages).</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }
    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentEventSystem = eventSystem; }
        public EventSystem currentEventSystem { get; }
        public GameObject selectedObject { get => currentEventSystem?.currentSelectedGameObject; set => currentEventSystem?.SetSelectedGameObject(value, this); }
    }
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public float distance, index;
        public int depth, sortingLayer, sortingOrder;
        public Vector3 worldPosition, worldNormal;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
        public void Clear() => this = default;
    }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject lastPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
        /// <summary>
        /// Always null in this stub; Unity gives the camera of the raycaster behind the entering or
        /// pressing raycast.
        /// </summary>
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
    }

    /// <summary>Keeps the selected object and tells ISelectHandler/IDeselectHandler components when it changes. No raycasts: the pointer is over nothing.</summary>
    public class EventSystem : UIBehaviour
    {
        static EventSystem explicitCurrent;
        GameObject selected;
        bool selecting;
        public static EventSystem current
        {
            get => explicitCurrent != null && explicitCurrent.isActiveAndEnabled ? explicitCurrent : FindAnyObjectByType<EventSystem>();
            set => explicitCurrent = value;
        }
        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting => selecting;
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        /// <summary>
        /// Always true here; in Unity it follows whether the application has focus.
        /// </summary>
        public bool isFocused => true;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject newSelected, BaseEventData pointer)
        {
            if (selecting) { Debug.LogError("Attempting to select " + newSelected + "while already selecting an object."); return; }
            selecting = true;
            try
            {
                if (newSelected == selected) return;
                var old = selected;
                selected = newSelected;
                if (old != null) foreach (var h in old.GetComponents<IDeselectHandler>()) Run(() => h.OnDeselect(pointer));
                if (newSelected != null) foreach (var h in newSelected.GetComponents<ISelectHandler>()) Run(() => h.OnSelect(pointer));
            }
            finally { selecting = false; }
        }
        static void Run(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
        /// <summary>
        /// Always false because no raycasts run in this stub, unlike Unity, where it is true while
        /// the pointer is over an object that a raycaster hits.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
        /// <summary>
        /// Only empties the list; Unity fills it with the sorted hits of the active raycasters.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }
}
