// Stand-in for the Unity player loop and its static services (Time, Application, Debug, Input,
// PlayerPrefs, Resources, JsonUtility, SceneManager, coroutines and yield instructions). It is not
// the engine: EngineHost is the host's part (what Unity itself does), driven by the example.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's part: frames, scenes, paths and device settings.</summary>
    public static partial class EngineHost
    {
        public static string DataPath = "Assets";
        public static string PersistentDataPath = "run";
        public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string XRDevice = "Oculus";
        public static string[] LayerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Interactable" };
        public static bool QuitRequested;
        public static TextWriter LogOutput;

        internal static event System.Action<float> AfterLateUpdate;
        internal static event System.Action EndOfFrame;
        internal static event System.Action OnReset;

        static readonly Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Component> pendingStart = new List<Component>();
        static readonly List<Component> deferred = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<SceneLoadOperation> sceneLoads = new List<SceneLoadOperation>();
        static readonly Dictionary<(System.Type, string), MethodInfo> messages = new Dictionary<(System.Type, string), MethodInfo>();
        static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static int deferDepth;
        internal static int frame;
        internal static float time, deltaTime, levelLoadTime;

        class Timer { public MonoBehaviour owner; public string method; public float at, repeat; }

        public static void RegisterScene(string name, System.Action build) { scenes[name] = build; }

        public static void PressKey(KeyCode key) { pendingKeys.Add(key); }

        public static IReadOnlyDictionary<string, object> Prefs { get { return PlayerPrefs.Values; } }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Step(float dt)
        {
            frame++;
            deltaTime = dt;
            time += dt;
            keysDown = pendingKeys;
            pendingKeys = new HashSet<KeyCode>();
            RunStarts();
            Broadcast("Update");
            RunCoroutines(false);
            RunTimers();
            Broadcast("LateUpdate");
            AfterLateUpdate?.Invoke(dt);
            // OnGUI is sent once per frame here, unlike Unity, which calls it at least twice per
            // frame: once for layout and once for each repaint or input event.
            Broadcast("OnGUI");
            RunCoroutines(true);
            EndOfFrame?.Invoke();
            ProcessDestroys();
            ProcessSceneLoads();
            keysDown = new HashSet<KeyCode>();
        }

        /// <summary>Drops every object and all frame state at once, with no messages (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                foreach (Component c in go.components) c.MarkDestroyed();
                go.destroyed = true;
            }
            GameObject.all.Clear();
            foreach (ScriptableObject so in ScriptableObject.all) so.destroyed = true;
            ScriptableObject.all.Clear();
            components.Clear(); pendingStart.Clear(); deferred.Clear(); coroutines.Clear(); timers.Clear();
            destroyQueue.Clear(); sceneLoads.Clear(); pendingKeys.Clear(); keysDown.Clear();
            frame = 0; time = deltaTime = levelLoadTime = 0; deferDepth = 0;
            QuitRequested = false;
            Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PlayerPrefs.Values = null;
            OnReset?.Invoke();
        }

        internal static void Log(string line) { (LogOutput ?? System.Console.Out).WriteLine(line); }

        // ---- messages

        internal static MethodInfo FindMessage(System.Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
            for (System.Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (found != null) break;
            }
            return messages[(type, name)] = found;
        }

        internal static object SendMessage(Object target, string name)
        {
            MethodInfo m = FindMessage(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
        }

        static void LogException(System.Exception e) { Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }

        static bool Enabled(Component c) { return !(c is Behaviour b) || b.enabled; }

        static void Broadcast(string message)
        {
            foreach (Component c in components.ToArray())
                if (c.started && !c.destroyed && Enabled(c) && c.gameObject.activeInHierarchy) SendMessage(c, message);
        }

        // ---- lifecycle

        internal static void ComponentAdded(Component c)
        {
            if (c is Transform) return;
            components.Add(c);
            if (deferDepth > 0) deferred.Add(c);
            else if (c.gameObject.activeInHierarchy) Activate(c);
        }

        /// <summary>Runs build with Awake and OnEnable held back, then sends them in creation order.</summary>
        internal static void Deferred(System.Action build)
        {
            deferDepth++;
            try { build(); }
            finally { deferDepth--; }
            if (deferDepth > 0) return;
            Component[] list = deferred.ToArray();
            deferred.Clear();
            foreach (Component c in list)
                if (!c.destroyed && c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                SendMessage(c, "Awake");
                if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            }
            if (Enabled(c) && !c.enabledCalled)
            {
                c.enabledCalled = true;
                SendMessage(c, "OnEnable");
            }
            if (!c.started && !pendingStart.Contains(c)) pendingStart.Add(c);
        }

        static void Deactivate(Component c)
        {
            if (c.enabledCalled)
            {
                c.enabledCalled = false;
                SendMessage(c, "OnDisable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                if (nowActive) { if (deferDepth > 0) { if (!deferred.Contains(c)) deferred.Add(c); } else Activate(c); }
                else { Deactivate(c); StopCoroutines(c as MonoBehaviour, null); }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (value) Activate(b);
            else Deactivate(b);
        }

        internal static void ComponentDestroyed(Component c, bool active)
        {
            if (c.destroyed) return;
            if (!(c is Transform) && c.awoken)
            {
                if (active) Deactivate(c);
                SendMessage(c, "OnDestroy");
            }
            StopCoroutines(c as MonoBehaviour, null);
            CancelInvoke(c as MonoBehaviour, null);
            components.Remove(c);
            pendingStart.Remove(c);
            if (!(c is Transform)) c.gameObject.components.Remove(c);
            c.OnDestroyEngine();
            c.MarkDestroyed();
        }

        static void RunStarts()
        {
            bool progressed = true;
            while (progressed)
            {
                progressed = false;
                foreach (Component c in pendingStart.ToArray())
                {
                    if (c.destroyed) { pendingStart.Remove(c); continue; }
                    if (!Enabled(c) || !c.awoken || !c.gameObject.activeInHierarchy) continue;
                    pendingStart.Remove(c);
                    c.started = true;
                    progressed = true;
                    if (SendMessage(c, "Start") is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
                }
            }
        }

        internal static void QueueDestroy(Object obj) { destroyQueue.Add(obj); }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in list) if (!o.destroyed) o.DestroyNow();
            }
        }

        // ---- coroutines and timers

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner != null && !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            c.lastFrame = frame;
            try
            {
                if (!c.routine.MoveNext()) { Finish(c); return; }
            }
            catch (System.Exception e) { LogException(e); Finish(c); return; }
            object y = c.routine.Current;
            c.wait = y;
            if (y is WaitForSeconds w) c.waitUntil = time + w.seconds;
            else if (y is IEnumerator nested && !(y is CustomYieldInstruction)) c.wait = StartCoroutine(c.owner, nested) ?? (object)new WaitForEndOfFrame();
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            foreach (Coroutine waiter in coroutines.ToArray())
                if (!waiter.done && waiter.wait == c) Advance(waiter);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && time >= c.waitUntil - 1e-5f;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                case CustomYieldInstruction cy: return !endOfFrame && !cy.keepWaiting;
                case Coroutine other: return other.done;
                default: return !endOfFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || (!endOfFrame && c.lastFrame == frame)) continue;
                if (c.owner != null && c.owner.destroyed) { c.done = true; coroutines.Remove(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner == null) return;
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == (object)owner && (routine == null || c.routine == routine)) c.Stop();
        }

        internal static void StopCoroutine(Coroutine c) { c.done = true; coroutines.Remove(c); }

        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            timers.Add(new Timer { owner = owner, method = method, at = time + delay, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            if (owner != null) timers.RemoveAll(t => t.owner == (object)owner && (method == null || t.method == method));
        }

        static void RunTimers()
        {
            foreach (Timer t in timers.ToArray())
            {
                if (t.owner != null && t.owner.destroyed) { timers.Remove(t); continue; }
                if (time < t.at - 1e-5f) continue;
                if (t.repeat > 0) t.at += t.repeat; else timers.Remove(t);
                if (t.owner.isActiveAndEnabled) SendMessage(t.owner, t.method);
            }
        }

        // ---- scenes

        internal static AsyncOperation LoadScene(string name, bool async)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            SceneLoadOperation op = new SceneLoadOperation { sceneName = name, startFrame = frame };
            if (!async && frame == 0) { DoLoad(name); op.Finish(); return op; }
            if (!async) op.immediate = true;
            sceneLoads.Add(op);
            return op;
        }

        static void ProcessSceneLoads()
        {
            foreach (SceneLoadOperation op in sceneLoads.ToArray())
            {
                if (op.immediate || (op.allowSceneActivation && op.loadProgress >= 0.9f))
                {
                    sceneLoads.Remove(op);
                    DoLoad(op.sceneName);
                    op.Finish();
                    return;
                }
                if (frame > op.startFrame) op.loadProgress = 0.9f;
            }
        }

        static void DoLoad(string name)
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.transform.parent == null && !go.keepOnLoad && !go.destroyed) go.DestroyNow();
            levelLoadTime = time;
            Deferred(scenes[name]);
        }
    }

    public static class Time
    {
        public static float time { get { return EngineHost.time; } }
        public static float deltaTime { get { return EngineHost.deltaTime; } }
        /// <summary>
        /// smoothDeltaTime is the raw deltaTime in this stub, unlike Unity, which smooths it over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return EngineHost.deltaTime; } }
        public static float timeSinceLevelLoad { get { return EngineHost.time - EngineHost.levelLoadTime; } }
        public static int frameCount { get { return EngineHost.frame; } }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>
    /// Unity also has BelowNormal and High; here only Low and Normal exist.
    /// </summary>
    public enum ThreadPriority { Low = 0, Normal = 2 }

    public static class Application
    {
        public static string dataPath { get { return Path.GetFullPath(EngineHost.DataPath); } }
        public static string persistentDataPath { get { return Path.GetFullPath(EngineHost.PersistentDataPath); } }
        public static NetworkReachability internetReachability { get { return EngineHost.Reachability; } }
        // There is no editor here: scenes always run in play mode.
        public static bool isPlaying { get { return true; } }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>
        /// Unity's Quit logs nothing and closes the player; here it logs a line and only sets
        /// QuitRequested, so frames keep running until the host stops stepping.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineHost.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { EngineHost.Log(message?.ToString() ?? "Null"); }
        public static void LogWarning(object message) { EngineHost.Log("Warning: " + message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { EngineHost.Log("Error: " + message); }
    }

    /// <summary>
    /// Only these keys exist, and their numeric values follow declaration order, unlike Unity,
    /// where KeyCode.A is 97.
    /// </summary>
    public enum KeyCode { A, D, S, W, UpArrow, DownArrow, RightArrow, LeftArrow }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return EngineHost.keysDown.Contains(key); }
    }

    public struct LayerMask
    {
        public static int NameToLayer(string layerName) { return System.Array.IndexOf(EngineHost.LayerNames, layerName); }
    }

    /// <summary>Kept in memory; Save writes them to a file under persistentDataPath, read back on first use.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        internal static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                        foreach (string[] row in System.Text.Json.JsonSerializer.Deserialize<string[][]>(File.ReadAllText(FilePath)))
                            values[row[1]] = row[0] == "i" ? int.Parse(row[2]) : row[0] == "f" ? float.Parse(row[2], System.Globalization.CultureInfo.InvariantCulture) : (object)row[2];
                }
                return values;
            }
            set { values = value; }
        }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static T Get<T>(string key, T defaultValue) { return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue; }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            string[][] rows = Values.Select(p => new[] { p.Value is int ? "i" : p.Value is float ? "f" : "s", p.Key,
                p.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString() }).ToArray();
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(rows));
        }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
    }

    public static class Resources
    {
        /// <summary>Reads {dataPath}/Resources/{path}.txt for a TextAsset.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(Application.dataPath, "Resources", path + ".txt");
            // Only TextAsset loads in this stub, and only from a .txt file; any other type gives
            // null. Unity loads any asset type and also reads .json or .bytes files into a
            // TextAsset.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file)) return null;
            return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here, and the operation is already done when returned, unlike
            // Unity, which frees unreferenced assets over the following frames.
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }

    /// <summary>Maps JSON to public fields; a parse error throws.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json also maps public properties that have setters and skips private fields
        /// marked for serialization, unlike Unity's JsonUtility, which works on serialized fields
        /// only.
        /// </summary>
        static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true, IgnoreReadOnlyProperties = true };

        public static T FromJson<T>(string json) { return System.Text.Json.JsonSerializer.Deserialize<T>(json, options); }

        public static string ToJson(object obj) { return obj == null ? "" : System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), options); }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float waitUntil;
        internal int lastFrame;
        internal bool done;

        internal Coroutine() { }

        internal void Stop() { if (!done) EngineHost.StopCoroutine(this); }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool finished;
        protected internal AsyncOperation() { }
        public virtual bool isDone { get { return finished; } }
        public virtual float progress { get { return finished ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// priority is stored but changes nothing in this stub.
        /// </summary>
        public int priority { get; set; }
        protected internal void Finish() { finished = true; }
    }

    sealed class SceneLoadOperation : AsyncOperation
    {
        internal string sceneName;
        internal int startFrame;
        internal float loadProgress;
        internal bool immediate;
        /// <summary>
        /// Scene loads report 0, then 0.9 after the frame they started in, then 1 when done, with
        /// none of Unity's gradual progress in between.
        /// </summary>
        public override float progress { get { return isDone ? 1f : loadProgress; } }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        /// <summary>The scene loads at the end of the frame; the old one's objects are destroyed.</summary>
        public static void LoadScene(string sceneName) { EngineHost.LoadScene(sceneName, false); }

        /// <summary>
        /// The mode argument is ignored and Single is the only mode, unlike Unity, which also has
        /// Additive.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return EngineHost.LoadScene(sceneName, true); }
    }
}
