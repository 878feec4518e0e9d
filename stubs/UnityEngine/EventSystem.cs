// Stand-in for the engine: the UI event system (raycasts over UI graphics, pointer and submit events).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>Marks the event handler interfaces.</summary>
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    /// <summary>Data passed with an event.</summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    /// <summary>A pointer event: the screen position and the object that took the press.</summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public GameObject pointerPress { get; set; }
    }

    /// <summary>One UI object under the pointer.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    /// <summary>Finds the UI under the pointer and sends pointer events to it.</summary>
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        private static EventSystem fallback;
        private static PointerEventData press;
        private static GameObject pressClickHandler;

        /// <summary>The last enabled event system, or a default one when none is.</summary>
        public static EventSystem current
        {
            get
            {
                for (int i = enabledSystems.Count - 1; i >= 0; i--)
                {
                    if (enabledSystems[i] != null && enabledSystems[i].isActiveAndEnabled) return enabledSystems[i];
                }
                return fallback ?? (fallback = new EventSystem());
            }
        }

        void OnEnable()
        {
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
        }

        void OnDisable()
        {
            enabledSystems.Remove(this);
        }

        /// <summary>Active, enabled raycast-target graphics whose rectangle holds the pointer, topmost (latest in
        /// hierarchy order) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Graphic[] graphics = Object.FindObjectsOfType<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                RectTransform rect = graphics[i].transform as RectTransform;
                if (graphics[i].raycastTarget && graphics[i].isActiveAndEnabled && rect != null && rect.containsScreenPoint(eventData.position))
                {
                    RaycastResult result = new RaycastResult();
                    result.gameObject = graphics[i].gameObject;
                    raycastResults.Add(result);
                }
            }
        }

        private static GameObject topHit(PointerEventData eventData)
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            current.RaycastAll(eventData, hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        /// <summary>Called once a frame by the frame loop: on the mouse-down edge the first pointer-down handler
        /// on the top hit or its parents gets OnPointerDown; on the up edge that object gets OnPointerUp, and
        /// OnPointerClick goes to the click handler pressed when the pointer is still over it.</summary>
        internal static void dispatchPointerEvents()
        {
            if (Input.GetMouseButtonDown(0))
            {
                press = new PointerEventData(current);
                press.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                GameObject over = topHit(press);
                press.pointerPress = ExecuteEvents.ExecuteHierarchy(over, press, ExecuteEvents.pointerDownHandler);
                pressClickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            }
            if (Input.GetMouseButtonUp(0) && press != null)
            {
                press.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                if (press.pointerPress != null) ExecuteEvents.Execute(press.pointerPress, press, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(topHit(press));
                if (pressClickHandler != null && clickHandler == pressClickHandler)
                    ExecuteEvents.Execute(clickHandler, press, ExecuteEvents.pointerClickHandler);
                press = null;
                pressClickHandler = null;
            }
        }
    }

    /// <summary>Sends an event to the components of an object that handle it.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, e) => h.OnSubmit(e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);

        private static List<T> handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            List<T> found = new List<T>();
            if (target == null || !target.activeInHierarchy) return found;
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled)) found.Add(handler);
            }
            return found;
        }

        /// <summary>Calls functor on every active component of target implementing T; true when there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> found = handlers<T>(target);
            foreach (T handler in found) functor(handler, eventData);
            return found.Count > 0;
        }

        /// <summary>Executes on root or the nearest parent that handles T; returns that object or null.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            }
            return null;
        }

        /// <summary>root or its nearest parent with a handler of T, or null.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
            {
                if (handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            }
            return null;
        }
    }
}
