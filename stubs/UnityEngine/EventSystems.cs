// Stand-in for Unity's event system (UnityEngine.EventSystems: EventSystem, input modules, raycasters, pointer
// event data, ExecuteEvents, the pointer handler interfaces, EventTrigger) and the one-argument UnityEvent:
// plain, no real engine. Handlers are found on components by interface, as Unity does.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in m_Calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public Vector2 position { get; set; }
        public bool eligibleForClick { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public int index;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
    }

    public abstract class BaseInputModule : MonoBehaviour
    {
        public abstract void Process();
    }

    public abstract class BaseRaycaster : MonoBehaviour
    {
        // Raycasters currently enabled on active objects, in the order they were enabled.
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();
        static BaseRaycaster() { EngineHost.OnReset += () => s_Raycasters.Clear(); }

        public abstract Camera eventCamera { get; }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        protected virtual void OnEnable() { if (!s_Raycasters.Contains(this)) s_Raycasters.Add(this); }
        protected virtual void OnDisable() { s_Raycasters.Remove(this); }
        protected virtual void Start() { }
    }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        static EventSystem() { EngineHost.OnReset += () => s_Systems.Clear(); }

        BaseInputModule m_CurrentInputModule;

        // The most recently enabled event system.
        public static EventSystem current { get { return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; } }

        // The first enabled input module on this object; it stays current when later disabled, so it can be
        // enabled again through this property.
        public BaseInputModule currentInputModule
        {
            get
            {
                if (m_CurrentInputModule == null)
                    foreach (BaseInputModule m in GetComponents<BaseInputModule>())
                        if (m.isActiveAndEnabled) { m_CurrentInputModule = m; break; }
                return m_CurrentInputModule;
            }
        }

        /// <summary>
        /// Re-adding at the end makes this system the one that current returns, and disabling drops
        /// it. Unity also appends in OnEnable, but its current returns the first system in its
        /// list, so there the earliest enabled system stays current.
        /// </summary>
        void OnEnable() { s_Systems.Remove(this); s_Systems.Add(this); }
        void OnDisable() { s_Systems.Remove(this); }

        // As in Unity, the current module is processed each frame; a disabled module decides itself what it still does.
        void Update()
        {
            if (current != this) return;
            BaseInputModule module = currentInputModule;
            if (module != null) module.Process();
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);

        // Components of the target that implement T, skipping disabled behaviours and inactive objects.
        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (target == null || !target.activeInHierarchy) return list;
            foreach (Component c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        // Calls the functor on every handler of T on the target; true if there was one. A handler's exception is
        // logged and the others still run, as in Unity.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try { functor(h, eventData); }
                catch (System.Exception e) { Debug.LogError(e); }
            }
            return handlers.Count > 0;
        }

        // Executes on the first object from root up through its parents that handles T; returns that object.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }
    }

    /// <summary>
    /// Only the five pointer types exist in this stub. Unity's enum keeps these same five numbers
    /// and goes on with drag, drop, scroll, select, move, submit and cancel types.
    /// </summary>
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4 }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, IPointerClickHandler
    {
        [System.Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [System.Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Run(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in triggers.ToArray())
                if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { Run(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Run(EventTriggerType.PointerExit, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { Run(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Run(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { Run(EventTriggerType.PointerClick, eventData); }
    }
}
