// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (selection, pointer-over test), event data, handler interfaces and ExecuteEvents, which really calls the handlers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour() { }
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() => used = true;
        public void Reset() => used = false;
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set => m_EventSystem?.SetSelectedGameObject(value, this);
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public Vector3 worldPosition { get; set; }
        public Vector2 screenPosition { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject lastPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag((PointerEventData)d);
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop((PointerEventData)d);
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll((PointerEventData)d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler =>
            go == null || !go.activeInHierarchy ? new List<T>() :
            go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();

        // Calls the handlers of type T on the target's active components; true if there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        // Executes on the first object from root upwards that handles T, and returns it.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;

        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set
            {
                if (value == null) { s_Systems.Clear(); return; }
                s_Systems.Remove(value);
                s_Systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => m_Selected;
        public bool alreadySelecting { get; private set; }
        public int pixelDragThreshold { get; set; } = 10;

        protected override void OnEnable() { base.OnEnable(); if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            alreadySelecting = true;
            try
            {
                if (selected == m_Selected) return;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        // True when the mouse is over a UI element that takes raycasts (see UI.GraphicRaycaster).
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        /// <summary>
        /// pointerId is ignored, so every id gets the answer for the current mouse position. Unity
        /// asks the input module about the pointer with that id.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => UI.GraphicRaycaster.RaycastAll(Input.mousePosition).Count > 0;

        // The pointer input (Unity's StandaloneInputModule, folded in here): the mouse as Input reports it,
        // raycast against the UI, raises enter/exit, down/up/click and drag/drop on the handlers, and submit on the selected object.
        PointerEventData m_Pointer;
        protected virtual void Update()
        {
            if (current != this) return;
            m_Pointer ??= new PointerEventData(this) { pointerId = -1 };
            var p = m_Pointer;
            Vector2 pos = Input.mousePosition;
            p.delta = pos - p.position;
            p.position = pos;
            // Only the left mouse button is read here. Right and middle presses raise no down, up,
            // click or drag events, unlike StandaloneInputModule. Touches and Move or Cancel
            // navigation are not processed either.
            p.button = PointerEventData.InputButton.Left;
            p.Reset();
            var hits = UI.GraphicRaycaster.RaycastAll(pos);
            GameObject hit = hits.Count > 0 ? hits[0].gameObject : null;
            p.pointerCurrentRaycast = new RaycastResult { gameObject = hit, screenPosition = pos };

            if (hit != p.pointerEnter)
            {
                for (Transform t = p.pointerEnter != null ? p.pointerEnter.transform : null; t != null; t = t.parent)
                    if (hit == null || !hit.transform.IsChildOf(t)) ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerExitHandler);
                GameObject old = p.pointerEnter;
                p.pointerEnter = hit;
                for (Transform t = hit != null ? hit.transform : null; t != null; t = t.parent)
                    if (old == null || !old.transform.IsChildOf(t)) ExecuteEvents.Execute(t.gameObject, p, ExecuteEvents.pointerEnterHandler);
            }

            if (Input.GetMouseButtonDown(0))
            {
                p.pressPosition = pos;
                p.eligibleForClick = true;
                p.pointerPressRaycast = p.pointerCurrentRaycast;
                p.rawPointerPress = hit;
                GameObject press = ExecuteEvents.ExecuteHierarchy(hit, p, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                // Selection is cleared only when the press hits no UI at all. Unity's input module
                // clears it whenever the ISelectHandler above the pressed object is not the
                // selected one. So pressing a non-selectable element keeps the selection here.
                if (press == null && hit == null) SetSelectedGameObject(null, p);
                p.clickCount = press == p.lastPress && Time.unscaledTime - p.clickTime < 0.3f ? p.clickCount + 1 : 1;
                p.clickTime = Time.unscaledTime;
                p.pointerPress = press;
                p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
                p.dragging = false;
            }
            if (Input.GetMouseButton(0) && p.pointerDrag != null)
            {
                if (!p.dragging && (pos - p.pressPosition).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)
                {
                    ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
                    p.dragging = true;
                    p.eligibleForClick = false;
                }
                if (p.dragging && p.delta.sqrMagnitude > 0f) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
            }
            if (Input.GetMouseButtonUp(0))
            {
                ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                if (p.pointerPress != null && p.pointerPress == clickHandler && p.eligibleForClick)
                    ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerClickHandler);
                if (p.dragging)
                {
                    ExecuteEvents.ExecuteHierarchy(hit, p, ExecuteEvents.dropHandler);
                    ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler);
                }
                p.lastPress = p.pointerPress;
                p.pointerPress = p.rawPointerPress = p.pointerDrag = null;
                p.eligibleForClick = p.dragging = false;
            }
            if (Input.mouseScrollDelta.sqrMagnitude > 0f)
            {
                p.scrollDelta = Input.mouseScrollDelta;
                ExecuteEvents.ExecuteHierarchy(hit, p, ExecuteEvents.scrollHandler);
            }
            // Submit goes to the selected object (an input field ends its editing)
            if (Input.GetButtonDown("Submit") && m_Selected != null) ExecuteEvents.Execute(m_Selected, new BaseEventData(this), ExecuteEvents.submitHandler);
        }
    }
}
