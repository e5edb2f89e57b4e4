using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RalsaVik.CustomReticle;
using RalsaVik.UISystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Builders the scene files share. What a scene file in Unity holds (objects, components, serialized fields,
/// persistent event calls) is set up here in code.
/// </summary>
public static class SceneKit
{
    /// <summary>Parts of the rig that BuildRig made last (the scenes wire them into their own objects).</summary>
    public static Camera Camera { get; private set; }
    public static Transform Controller { get; private set; }
    public static ParabolicLaserVisual Laser { get; private set; }
    public static IconisedReticle HeadPointer { get; private set; }
    public static GvrBasePointer HandPointer { get; private set; }

    public static GameObject Obj(string name, Transform parent = null, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>A box collider on the "Interactable" layer: what the pointers and the stereoscope's gaze ray hit.</summary>
    public static BoxCollider Interactable(GameObject go, Vector3 size)
    {
        var box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
        box.size = size;
        go.layer = LayerMask.NameToLayer("Interactable");
        return box;
    }

    /// <summary>Adds a component with its serialized fields set, as a scene file holds it.</summary>
    public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        T c = go.AddComponent<T>();
        foreach (var (field, value) in fields) Set(c, field, value);
        return c;
    }

    /// <summary>Sets a field (any access, declared on the type or a base) or a settable property.</summary>
    public static void Set(object target, string name, object value)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, all);
            if (f != null) { f.SetValue(target, Convert(value, f.FieldType)); return; }
            PropertyInfo p = t.GetProperty(name, all);
            if (p != null && p.GetSetMethod(true) != null) { p.SetValue(target, Convert(value, p.PropertyType)); return; }
        }
        throw new System.MissingMemberException(target.GetType().Name + " has no field " + name);
    }

    public static object Get(object target, string name)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, all);
            if (f != null) return f.GetValue(target);
            PropertyInfo p = t.GetProperty(name, all);
            if (p != null && p.GetGetMethod(true) != null) return p.GetValue(target);
        }
        throw new System.MissingMemberException(target.GetType().Name + " has no field " + name);
    }

    // An array given for a List field fills a new list, as the inspector does.
    static object Convert(object value, System.Type type)
    {
        if (value is System.Array arr && !type.IsArray && typeof(IList).IsAssignableFrom(type))
        {
            var list = (IList)System.Activator.CreateInstance(type);
            foreach (object o in arr) list.Add(o);
            return list;
        }
        return value;
    }

    public static T Text<T>(string name, Transform parent, Vector3 localPosition, string text = "") where T : TMP_Text
    {
        T label = Add<T>(Obj(name, parent, localPosition));
        label.text = text;
        return label;
    }

    public static UnityEngine.UI.Text UiText(string name, Transform parent, Vector3 localPosition, string text = "")
    {
        var label = Add<UnityEngine.UI.Text>(Obj(name, parent, localPosition));
        label.text = text;
        return label;
    }

    /// <summary>A visible object: MeshRenderer (with its own material) and MeshFilter holding a unit quad.</summary>
    public static MeshRenderer Visual(GameObject go, string material = "Standard")
    {
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find(material)) { name = go.name };
        go.AddComponent<MeshFilter>().sharedMesh = Quad();
        return r;
    }

    public static Mesh Quad()
    {
        var m = new Mesh { name = "Quad" };
        m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
        m.uv = new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) };
        m.triangles = new[] { 0, 1, 2, 1, 0, 3 };
        return m;
    }

    public static Texture2D Texture(string name, int size = 4)
    {
        return new Texture2D(size, size) { name = name };
    }

    /// <summary>
    /// The tractor selector on an interactive object: click, and hold-to-drag with a controller, with the
    /// rig's laser. Give method groups of components (not lambdas) so copies of the object call their copies.
    /// </summary>
    public static TractorSelector Tractor(GameObject go, UnityAction click, UnityAction dragStarted = null, UnityAction dragEnded = null)
    {
        var sel = Add<TractorSelector>(go, ("laserVisual", Laser));
        if (click != null) sel.OnClick.AddListener(click);
        if (dragStarted != null) sel.OnDragStarted.AddListener(dragStarted);
        if (dragEnded != null) sel.OnDragEnded.AddListener(dragEnded);
        return sel;
    }

    /// <summary>An EventTrigger entry calling action (e.g. a Bind-made persistent call) on the given pointer event.</summary>
    public static EventTrigger Trigger(GameObject go, EventTriggerType type, UnityAction<BaseEventData> action)
    {
        var trigger = go.GetComponent<EventTrigger>() ?? Add<EventTrigger>(go);
        var entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(action);
        trigger.triggers.Add(entry);
        return trigger;
    }

    /// <summary>
    /// A persistent call with a fixed argument, as the inspector makes one: a static method bound to its
    /// first argument, the target object, so that copies of the object (Instantiate) call on their copy.
    /// </summary>
    public static D Bind<D>(Object target, System.Delegate staticMethod) where D : System.Delegate
    {
        return (D)System.Delegate.CreateDelegate(typeof(D), target, staticMethod.Method);
    }

    /// <summary>A ControlSchemeSwapper: what a click (and a press) does with head gaze and with the controller.</summary>
    public static RalsaVik.InteractiveObjects.ControlSchemeSwapper Schemes(GameObject go, UnityAction gazeClick, UnityAction controllerClick,
        UnityAction controllerDown = null)
    {
        var swapper = Add<RalsaVik.InteractiveObjects.ControlSchemeSwapper>(go);
        foreach (GvrConnectionState state in new[] { GvrConnectionState.Disconnected, GvrConnectionState.Connected })
        {
            var scheme = new RalsaVik.InteractiveObjects.InteractionScheme { type = state, OnClick = new UnityEvent(), OnDown = new UnityEvent() };
            UnityAction click = state == GvrConnectionState.Connected ? controllerClick : gazeClick;
            if (click != null) scheme.OnClick.AddListener(click);
            if (state == GvrConnectionState.Connected && controllerDown != null) scheme.OnDown.AddListener(controllerDown);
            swapper.schemes.Add(scheme);
        }
        return swapper;
    }

    /// <summary>A UI button in the world: Button, its Image, a collider the pointer hits and a label.</summary>
    public static UnityEngine.UI.Button Button(string name, Transform parent, Vector3 localPosition, string label, UnityAction click)
    {
        GameObject go = Obj(name, parent, localPosition);
        Interactable(go, new Vector3(0.3f, 0.1f, 0.02f));
        go.AddComponent<UnityEngine.UI.Image>();
        var button = Add<UnityEngine.UI.Button>(go);
        button.onClick.AddListener(click);
        Text<TextMeshProUGUI>("Label", go.transform, Vector3.zero, label);
        return button;
    }

    /// <summary>
    /// The player: "OVRCameraRig" (moved by the chair) holding the MainCamera with the event raycaster and
    /// the head pointer, and the controller with its models and the hand pointer (laser and reticle);
    /// the event system, the pointer switching, the controller's looks, the tap message, the platform
    /// setup and quality settings, and the frame counters.
    /// </summary>
    public static GameObject BuildRig()
    {
        GameObject rig = Obj("OVRCameraRig", null, new Vector3(0, 1.6f, 0));
        GameObject space = Obj("TrackingSpace", rig.transform);

        GameObject eye = Obj("CenterEyeAnchor", space.transform);
        eye.tag = "MainCamera";
        Camera = Add<Camera>(eye);
        Add<ParabolicPhysicsRaycaster>(eye, ("parabolicStrenght", new AnimationCurve(new Keyframe(0, 6), new Keyframe(0.5f, 10), new Keyframe(1, 12))));

        GameObject head = Obj("HeadPointer", eye.transform);
        Visual(head, "GoogleVR/Reticle");
        HeadPointer = Add<IconisedReticle>(head, ("defaultIcon", Texture("DefaultIcon")));

        GameObject controller = Obj("Controller", space.transform, new Vector3(0.2f, -0.5f, 0.3f));
        Controller = controller.transform;
        var bodies = new List<ControllerBody>();
        foreach (ControllerBody.Type type in new[] { ControllerBody.Type.GearVR, ControllerBody.Type.OculusGo, ControllerBody.Type.Daydream })
        {
            GameObject model = Obj(type + "Controller", controller.transform);
            Visual(model);
            bodies.Add(new ControllerBody { type = type, visual = model });
        }
        GameObject hand = Obj("HandPointer", controller.transform);
        Visual(hand, "GoogleVR/Reticle");
        HandPointer = Add<IconisedReticle>(hand, ("defaultIcon", Texture("DefaultIcon")));
        GameObject laser = Obj("Laser", hand.transform);
        laser.AddComponent<LineRenderer>();
        GameObject reticle = Obj("Reticle", laser.transform);
        Visual(reticle, "GoogleVR/Reticle");
        Laser = Add<ParabolicLaserVisual>(laser, ("tracktorRayColor", new Color(0.3f, 0.8f, 1f, 1f)),
            ("reticle", reticle.AddComponent<UnityEngine.UI.Image>()), ("controller", Controller));

        GameObject events = Obj("EventSystem");
        Add<EventSystem>(events);
        Add<GvrPointerInputModule>(events);

        Add<PointerSetter>(rig, ("headPointer", HeadPointer), ("handPointer", HandPointer));
        Add<ControllerVisual>(controller, ("controllers", bodies));

        var tap = Text<TextMeshPro>("TapMessage", rig.transform, new Vector3(0, -0.3f, 1.2f));
        Add<RalsaVik.UI.TapMessage>(tap.gameObject);

        Add<QualitySetter>(rig);
        // Frame counters: a text on Cardboard, a screen label on Gear VR / Go (the other platforms' parts go).
        GameObject stats = Obj("CardboardFPS", eye.transform, new Vector3(0, 0.4f, 1.5f));
        var statsText = Add<UnityEngine.UI.Text>(stats);
        var cardboardFps = Add<CardboardFPS>(stats);
        var gearFps = Add<FPSCartoon>(Obj("FPSCartoon", eye.transform));
        Add<PlatformSpecificComponents>(rig,
            ("daydreamObjects", new Component[] { bodies[2].visual.GetComponent<MeshRenderer>() }),
            ("cardboardObjects", new Component[] { cardboardFps, statsText }),
            ("gearVRObjects", new Component[] { gearFps, bodies[0].visual.GetComponent<MeshRenderer>(), bodies[1].visual.GetComponent<MeshRenderer>() }));
        return rig;
    }
}
