// Stand-in for the core of the Unity engine (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform and the serialization attributes). It is not the
// engine: it keeps Unity's object rules (lifecycle messages, deferred destroy, hierarchy, copies)
// so that the scripts run on plain .NET. The frame loop and the host's part are in Engine.cs.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal readonly int instanceId = ++nextId;
        internal bool destroyed;
        internal bool destroyQueued;
        string objectName;

        public virtual string name { get { return objectName ?? ""; } set { objectName = value; } }

        /// <summary>
        /// Uses the short type name, giving "Cube (GameObject)", where Unity prints the full one,
        /// "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

        public override int GetHashCode() { return instanceId; }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        /// <summary>Destroyed at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.destroyQueued) return;
            obj.destroyQueued = true;
            EngineHost.QueueDestroy(obj);
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            OnDestroyEngine();
        }

        /// <summary>Called when the object is really destroyed; stand-ins release what they hold.</summary>
        protected internal virtual void OnDestroyEngine() { }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of the given object's hierarchy, so passing a child keeps the whole
            // tree, whereas Unity keeps only root GameObjects (or components on them) and warns
            // when given a child.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Cloner.Clone(go, null);
            if (original is Component c)
            {
                GameObject copy = Cloner.Clone(c.gameObject, null);
                return (T)(Object)copy.components[c.gameObject.components.IndexOf(c)];
            }
            return (T)Cloner.CopyObject(original);
        }

        public static Object[] FindObjectsOfType(System.Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in GameObject.all)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            foreach (ScriptableObject so in ScriptableObject.all)
                if (!so.destroyed && type.IsInstanceOfType(so)) found.Add(so);
            System.Array result = System.Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;
        readonly Transform ownTransform;

        public GameObject(string name, params System.Type[] componentTypes)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.Attach(this);
            components.Add(ownTransform);
            all.Add(this);
            foreach (System.Type t in componentTypes) AddComponent(t);
        }

        public Transform transform { get { return ownTransform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept here, whereas Unity accepts only layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, and CompareTag, FindWithTag and FindGameObjectsWithTag
        /// simply compare it, whereas Unity throws when a tag not defined in the project is set and
        /// reports an error when one is looked up.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) { return tag == t; }
        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get { return activeSelfValue && (ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) EngineHost.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(System.Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            Component c = (Component)System.Activator.CreateInstance(type, true);
            Cloner.FillSerialized(c);
            c.Attach(this);
            components.Add(c);
            EngineHost.ComponentAdded(c);
            return c;
        }

        internal IEnumerable<Component> Live { get { return components.Where(c => !c.destroyed); } }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(System.Type type) { return Live.FirstOrDefault(type.IsInstanceOfType); }

        public T[] GetComponents<T>() { return Live.OfType<T>().ToArray(); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (destroyed || (!includeInactive && !activeInHierarchy)) yield break;
            yield return this;
            foreach (Transform child in ownTransform.children.ToArray())
                foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive)) yield return go;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!activeInHierarchy && !includeInactive)
                return GetComponents<T>().Concat(ownTransform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(false))).ToArray();
            return SelfAndDescendants(includeInactive).SelectMany(go => go.Live.OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            // Walks up through inactive GameObjects too, whereas Unity's GetComponentInParent
            // skips components on inactive GameObjects by default.
            for (Transform t = ownTransform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        static IEnumerable<GameObject> Active { get { return all.Where(g => !g.destroyed && g.activeInHierarchy); } }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
                return Active.FirstOrDefault(g => PathOf(g).EndsWith(name) && (name.StartsWith("/") ? "/" + PathOf(g) == name : true));
            return Active.FirstOrDefault(g => g.name == name);
        }

        static string PathOf(GameObject g) { return g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name; }

        public static GameObject FindWithTag(string tag) { return Active.FirstOrDefault(g => g.tag == tag); }

        public static GameObject[] FindGameObjectsWithTag(string tag) { return Active.Where(g => g.tag == tag).ToArray(); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in ownTransform.children.ToArray()) child.gameObject.DestroyNow();
            bool active = activeInHierarchy;
            foreach (Component c in components.ToArray()) EngineHost.ComponentDestroyed(c, active);
            ownTransform.Detach();
            all.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        GameObject owner;
        internal bool awoken, enabledCalled, started;

        internal void Attach(GameObject go) { owner = go; }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole GameObject, whereas Unity refuses to
            // destroy a Transform and logs an error asking for the GameObject instead.
            if (this is Transform) { owner.DestroyNow(); return; }
            EngineHost.ComponentDestroyed(this, owner.activeInHierarchy);
        }

        internal void MarkDestroyed() { destroyed = true; }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (awoken && gameObject.activeInHierarchy) EngineHost.EnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled { get { return enabledValue && !destroyed && gameObject.activeInHierarchy && awoken; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }

        public void StopAllCoroutines() { EngineHost.StopCoroutines(this, null); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.Invoke(this, methodName, time, repeatRate); }
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> all = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(System.Type type)
        {
            ScriptableObject so = (ScriptableObject)System.Activator.CreateInstance(type, true);
            so.name = "";
            all.Add(so);
            EngineHost.SendMessage(so, "Awake");
            EngineHost.SendMessage(so, "OnEnable");
            return so;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            EngineHost.SendMessage(this, "OnDisable");
            EngineHost.SendMessage(this, "OnDestroy");
            all.Remove(this);
            base.DestroyNow();
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue = Vector3.zero;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        internal Transform() { }

        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public Transform root { get { return parentValue == null ? this : parentValue.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Transform Find(string childName)
        {
            // Matches direct children by name only, whereas Unity's Transform.Find also accepts a
            // path such as "Arm/Hand" that reaches down several levels.
            foreach (Transform c in children) if (c.name == childName) return c;
            return null;
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if ((object)newParent == parentValue) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) EngineHost.ActivationChanged(gameObject, !wasActive);
        }

        internal void Detach()
        {
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = null;
        }

        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }
        public Vector3 localEulerAngles { get { return localRotationValue.eulerAngles; } set { localRotationValue = Quaternion.Euler(value); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                return parentValue == null ? local : parentValue.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return parentValue == null ? localPositionValue : parentValue.localToWorldMatrix.MultiplyPoint3x4(localPositionValue); }
            set { localPositionValue = parentValue == null ? value : parentValue.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotationValue = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

        /// <summary>Rotates by Euler angles (degrees) about the object's own axes.</summary>
        public void Rotate(Vector3 eulers) { localRotationValue = localRotationValue * Quaternion.Euler(eulers); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class SerializeField : System.Attribute { }

    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : System.Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class RangeAttribute : System.Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : System.Attribute
    {
        /// <summary>
        /// Holds one required type, whereas Unity's attribute can also take a second and third
        /// type, which AddComponent here would never see.
        /// </summary>
        public System.Type m_Type0;
        public RequireComponent(System.Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : System.Attribute { }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : System.Attribute
    {
        public string menuName { get; set; }
    }

    /// <summary>Copies a GameObject hierarchy for Instantiate: serialized fields are copied and references
    /// into the copied hierarchy point at the copies, as Unity does.</summary>
    static class Cloner
    {
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = null;
            EngineHost.Deferred(() =>
            {
                root = CopyTree(original, parent, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            });
            return root;
        }

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name + (parent == null ? "(Clone)" : ""));
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.layer = original.layer;
            copy.tag = original.tag;
            copy.activeSelfValue = original.activeSelfValue;
            if (parent != null) copy.transform.SetParent(parent, false);
            copy.transform.localPosition = parent != null ? original.transform.localPosition : original.transform.position;
            copy.transform.localRotation = parent != null ? original.transform.localRotation : original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)System.Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
                if (c is Behaviour b) ((Behaviour)cc).enabled = b.enabled;
                EngineHost.ComponentAdded(cc);
            }
            foreach (Transform child in original.transform.children) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        internal static Object CopyObject(Object original)
        {
            Object copy = (Object)System.Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(System.Type t)
        {
            for (; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized) yield return f;
        }

        static bool EngineField(FieldInfo f) { return f.DeclaringType.Namespace != null && f.DeclaringType.Namespace.StartsWith("UnityEngine"); }

        /// <summary>A script's field that Unity serializes: public or [SerializeField], not a delegate nor a collection other than List.</summary>
        static bool Serialized(FieldInfo f)
        {
            System.Type t = f.FieldType;
            return (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !typeof(System.Delegate).IsAssignableFrom(t)
                && (!t.IsGenericType || t.GetGenericTypeDefinition() == typeof(List<>));
        }

        /// <summary>What Unity's deserializer gives a new script's null serialized fields: empty strings, arrays,
        /// lists and events, new serializable objects.</summary>
        internal static void FillSerialized(Component c)
        {
            foreach (FieldInfo f in Fields(c.GetType()))
            {
                if (EngineField(f) || !Serialized(f) || f.GetValue(c) != null) continue;
                System.Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(c, "");
                else if (t.IsArray) f.SetValue(c, System.Array.CreateInstance(t.GetElementType(), 0));
                else if (!typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && (t.IsSerializable || t.Namespace == "UnityEngine.Events")
                         && t.GetConstructor(System.Type.EmptyTypes) != null)
                    f.SetValue(c, System.Activator.CreateInstance(t));
            }
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
                if (EngineField(f) || Serialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is System.Delegate d) return Remap(d, map);
            if (value is System.Array arr)
            {
                System.Array copy = System.Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            System.Type t = value.GetType();
            if (value is IList list && t.IsGenericType)
            {
                IList copy = (IList)System.Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (t.IsValueType && t.Namespace == "UnityEngine") return value;
            if (t.IsSerializable || t.IsValueType || (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")))
            {
                // A struct from outside UnityEngine is returned as a plain boxed copy, so object
                // references inside it are not remapped to the clones, whereas Unity remaps such
                // references in a serialized struct.
                object copy = t.IsValueType ? value : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                // Every instance field of a serializable class is copied, including private and
                // [NonSerialized] ones, whereas Unity copies only the fields it serializes (public
                // or [SerializeField]).
                if (!t.IsValueType) foreach (FieldInfo f in AllFields(t)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            // Any other reference, such as an instance of a class without [Serializable], is given
            // to the copy as the same object, whereas Unity does not serialize such a field, so
            // its clone never shares it.
            return value;
        }

        static IEnumerable<FieldInfo> AllFields(System.Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static System.Delegate Remap(System.Delegate d, Dictionary<Object, Object> map)
        {
            System.Delegate result = null;
            foreach (System.Delegate part in d.GetInvocationList())
            {
                System.Delegate p = part;
                if (part.Target is Object target && map.TryGetValue(target, out Object mapped))
                    p = System.Delegate.CreateDelegate(part.GetType(), mapped, part.Method);
                result = System.Delegate.Combine(result, p);
            }
            return result;
        }
    }
}
