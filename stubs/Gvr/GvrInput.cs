// Stand-in for the Google VR SDK's input side (GvrControllerInput, GvrBasePointer, GvrPointerPhysicsRaycaster,
// GvrPointerInputModule): plain, no real controller. The host sets the controller state, presses the app button
// and presses/releases the pointer's click (EngineHost below); the input module turns that and the raycasts into
// pointer events.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class GvrControllerInput
{
    public delegate void OnStateChangedEvent(GvrConnectionState state, GvrConnectionState oldState);
    public static event OnStateChangedEvent OnStateChanged;

    static int s_AppDownFrame = int.MinValue, s_AppUpFrame = int.MinValue;
    static GvrControllerInput() { EngineHost.OnReset += () => { State = GvrConnectionState.Disconnected; OnStateChanged = null; s_AppDownFrame = s_AppUpFrame = int.MinValue; }; }

    public static GvrConnectionState State { get; private set; } = GvrConnectionState.Disconnected;
    public static bool AppButtonDown { get { return Time.frameCount == s_AppDownFrame; } }
    public static bool AppButtonUp { get { return Time.frameCount == s_AppUpFrame; } }

    internal static void SetState(GvrConnectionState state)
    {
        GvrConnectionState old = State;
        State = state;
        if (state != old && OnStateChanged != null) OnStateChanged(state, old);
    }

    // A short press: down during the next frame, up during the one after.
    internal static void PressAppButton()
    {
        s_AppDownFrame = Time.frameCount + 1;
        s_AppUpFrame = Time.frameCount + 2;
    }
}

public abstract class GvrBasePointer : MonoBehaviour
{
    public struct PointerRay
    {
        public Ray ray;
        public float distance;
        public float distanceFromStart;
    }

    public abstract float MaxPointerDistance { get; }
    public abstract void OnPointerEnter(RaycastResult raycastResult, bool isInteractive);
    public abstract void OnPointerHover(RaycastResult raycastResult, bool isInteractive);
    public abstract void OnPointerExit(GameObject previousObject);
    public abstract void OnPointerClickDown();
    public abstract void OnPointerClickUp();
    public abstract void GetPointerRadius(out float enterRadius, out float exitRadius);

    public Transform PointerTransform { get { return transform; } }
    // What the pointer is over, as the input module found it this frame (no gameObject when nothing).
    public RaycastResult CurrentRaycastResult { get; internal set; }

    // The straight ray from the pointer along its forward axis.
    public PointerRay GetRayForDistance(float distance)
    {
        return new PointerRay { ray = new Ray(PointerTransform.position, PointerTransform.forward), distance = distance };
    }

    protected virtual void Start()
    {
        if (GvrPointerInputModule.Pointer == null) GvrPointerInputModule.Pointer = this;
    }
}

public abstract class GvrPointerPhysicsRaycaster : BaseRaycaster
{
    [SerializeField] int eventMask = -1;
    [SerializeField] int maxRaycastHits = 64;
    protected RaycastHit[] hits = new RaycastHit[64];

    public override Camera eventCamera { get { return Camera.main; } }
    public int finalEventMask { get { return eventMask; } }

    public int MaxRaycastHits
    {
        get { return maxRaycastHits; }
        set
        {
            maxRaycastHits = System.Math.Max(1, value);
            if (hits.Length != maxRaycastHits) hits = new RaycastHit[maxRaycastHits];
        }
    }

    // Casts from the current pointer along its ray up to its max distance, with its exit radius while it is over
    // something and its enter radius otherwise.
    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        GvrBasePointer pointer = GvrPointerInputModule.Pointer;
        if (pointer == null) return;
        pointer.GetPointerRadius(out float enterRadius, out float exitRadius);
        float radius = pointer.CurrentRaycastResult.gameObject != null ? exitRadius : enterRadius;
        PerformRaycast(pointer.GetRayForDistance(pointer.MaxPointerDistance), radius, eventData, resultAppendList);
    }

    protected abstract bool PerformRaycast(GvrBasePointer.PointerRay pointerRay, float radius,
        PointerEventData eventData, List<RaycastResult> resultAppendList);
}

public class GvrPointerInputModule : BaseInputModule
{
    public static GvrBasePointer Pointer { get; set; }

    // Host click presses (true) and releases (false), handled in order by the next Process.
    static readonly Queue<bool> s_Clicks = new Queue<bool>();
    static GvrPointerInputModule() { EngineHost.OnReset += () => { Pointer = null; s_Clicks.Clear(); }; }
    internal static void QueueClick(bool down) { s_Clicks.Enqueue(down); }

    readonly List<RaycastResult> m_Results = new List<RaycastResult>();
    PointerEventData m_Data;
    GvrBasePointer m_EnteredPointer;
    GameObject m_PressClick;
    bool m_Held;

    // Each frame: the nearest hit of the enabled raycasters becomes the target (none while this module is
    // disabled); the pointer and the objects' handlers hear of enter/hover/exit; then queued presses and releases
    // are handled. A release still reaches the pressed object while the module is disabled (as during a drag).
    public override void Process()
    {
        if (m_Data == null) m_Data = new PointerEventData(EventSystem.current);
        GvrBasePointer pointer = Pointer;
        bool on = isActiveAndEnabled && pointer != null;
        RaycastResult hit = default;
        if (on)
        {
            m_Results.Clear();
            foreach (BaseRaycaster r in BaseRaycaster.s_Raycasters.ToArray())
                if (r != null && r.isActiveAndEnabled) r.Raycast(m_Data, m_Results);
            foreach (RaycastResult r in m_Results)
                if (r.gameObject != null && (hit.gameObject == null || r.distance < hit.distance)) hit = r;
        }
        GameObject prev = m_Data.pointerEnter, now = hit.gameObject;
        bool interactive = now != null && ExecuteEvents.GetEventHandler<IEventSystemHandler>(now) != null;
        m_Data.pointerCurrentRaycast = hit;
        m_Data.position = hit.screenPosition;
        if (pointer != null) pointer.CurrentRaycastResult = hit;
        if (prev != now || pointer != m_EnteredPointer)
        {
            if (prev != null && m_EnteredPointer != null && m_EnteredPointer != pointer)
                m_EnteredPointer.CurrentRaycastResult = default;
            if (prev != null && m_EnteredPointer != null) m_EnteredPointer.OnPointerExit(prev);
            if (prev != now) SwitchTarget(prev, now);
            m_EnteredPointer = pointer;
            if (now != null) pointer.OnPointerEnter(hit, interactive);
        }
        else if (now != null) pointer.OnPointerHover(hit, interactive);
        m_Data.pointerEnter = now;

        while (s_Clicks.Count > 0)
        {
            if (s_Clicks.Dequeue()) Press(pointer, on, hit);
            else Release(pointer, hit);
        }
    }

    // Exit goes to prev and its parents below the first ancestor shared with now; enter to now and its parents
    // below that ancestor.
    void SwitchTarget(GameObject prev, GameObject now)
    {
        Transform common = null;
        for (Transform a = prev != null ? prev.transform : null; a != null && common == null; a = a.parent)
            for (Transform b = now != null ? now.transform : null; b != null; b = b.parent)
                if (a == b) { common = a; break; }
        for (Transform t = prev != null ? prev.transform : null; t != null && t != common; t = t.parent)
            ExecuteEvents.Execute(t.gameObject, m_Data, ExecuteEvents.pointerExitHandler);
        m_Data.pointerEnter = now;
        for (Transform t = now != null ? now.transform : null; t != null && t != common; t = t.parent)
            ExecuteEvents.Execute(t.gameObject, m_Data, ExecuteEvents.pointerEnterHandler);
    }

    void Press(GvrBasePointer pointer, bool on, RaycastResult hit)
    {
        if (m_Held || !on) return;
        m_Held = true;
        pointer.OnPointerClickDown();
        m_Data.pointerPressRaycast = hit;
        m_Data.eligibleForClick = true;
        GameObject down = ExecuteEvents.ExecuteHierarchy(hit.gameObject, m_Data, ExecuteEvents.pointerDownHandler);
        m_PressClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject);
        m_Data.pointerPress = down != null ? down : m_PressClick;
    }

    // Up goes to the pressed object; click follows when the pointer is still over the object that handled the press.
    void Release(GvrBasePointer pointer, RaycastResult hit)
    {
        if (!m_Held) return;
        m_Held = false;
        if (pointer != null) pointer.OnPointerClickUp();
        GameObject pressed = m_Data.pointerPress, click = m_PressClick;
        if (pressed != null) ExecuteEvents.Execute(pressed, m_Data, ExecuteEvents.pointerUpHandler);
        if (click != null && hit.gameObject != null && m_Data.eligibleForClick
            && ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit.gameObject) == click)
            ExecuteEvents.Execute(click, m_Data, ExecuteEvents.pointerClickHandler);
        m_Data.eligibleForClick = false;
        m_Data.pointerPress = null;
        m_PressClick = null;
    }
}

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Controller connection; GvrControllerInput.OnStateChanged(state, oldState) fires when it changes.
        public static void SetControllerState(GvrConnectionState state) { GvrControllerInput.SetState(state); }
        // App button short press: AppButtonDown during the next frame, AppButtonUp during the frame after.
        public static void PressAppButton() { GvrControllerInput.PressAppButton(); }
        // Click press and release for GvrPointerInputModule, handled by its next Process (in this order).
        public static void PointerDown() { GvrPointerInputModule.QueueClick(true); }
        public static void PointerUp() { GvrPointerInputModule.QueueClick(false); }
    }
}
