/*
 * Drives the app from text commands. Setup fills EngineHost's static settings, registers both
 * scenes and creates the shared texture provider. The constructor points engine logging at the
 * given writer, and LoadMenu then starts the menu. Execute splits each line into a command and an
 * argument, feeds input to EngineHost, and advances whole frames of FrameTime so effects land
 * before the next line. Show prints the visible state, reading some private fields through
 * SceneKit.Get and reflection.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RalsaVik.DataRetrieving;
using RalsaVik.InteractiveObjects;
using RalsaVik.ObjectsDisplay;
using RalsaVik.Viewer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: sets up the engine stand-in, loads scenes and runs frames, and carries out the
/// commands a user (or a test) gives, one per line.
/// </summary>
public class Runner
{
    /// <summary>The moving objects `show` reports, by name.</summary>
    static readonly string[] Moving = { "Stereoscope", "DeskCard", "Telephone" };

    /// <summary>The SmoothTextureProvider asset the scenes refer to (made by Setup).</summary>
    public static SmoothTextureProvider TextureProvider { get; private set; }

    readonly TextWriter output;
    /// <summary>
    /// One frame lasts 1/60 s. Wait(1) therefore runs 60 frames, and click spends three frames,
    /// about 0.05 s.
    /// </summary>
    public float FrameTime = 1f / 60;

    public Runner(TextWriter output)
    {
        this.output = output;
        // LogOutput is static, so engine logs go to the writer of the most recently constructed
        // Runner.
        EngineHost.LogOutput = output;
    }

    /// <summary>
    /// Must run before LoadMenu, because MenuScene.Build reads TextureProvider.
    /// </summary>
    public static void Setup(string dataPath, string persistentDataPath, string webRoot)
    {
        Directory.CreateDirectory(persistentDataPath);
        EngineHost.DataPath = dataPath;
        EngineHost.PersistentDataPath = persistentDataPath;
        EngineHost.WebRoot = webRoot;
        EngineHost.XRDevice = "Oculus";
        // Unnamed layer slots are empty strings, which places "Interactable" at index 8.
        EngineHost.LayerNames = new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Interactable" };
        EngineHost.RegisterScene(MenuScene.Name, MenuScene.Build);
        EngineHost.RegisterScene(ParlorScene.Name, ParlorScene.Build);

        TextureProvider = ScriptableObject.CreateInstance<SmoothTextureProvider>();
        TextureProvider.name = "SmoothTextureProvider";
        SceneKit.Set(TextureProvider, "holdTexture", SceneKit.Texture("HoldTexture", 16));
        SceneKit.Set(TextureProvider, "copyingMaterial", new Material(Shader.Find("CALNELIA/SmoothCopy")));
    }

    public void LoadMenu()
    {
        SceneManager.LoadScene(MenuScene.Name);
        // Runs one frame so the loaded scene's objects start before the first command.
        Step(1);
    }

    /// <summary>Carries out one command line; false on quit or when the app asked to quit.</summary>
    public bool Execute(string commandLine)
    {
        string line = commandLine.Trim();
        // Blank lines and lines starting with # are skipped, but still report whether a quit was
        // requested.
        if (line.Length == 0 || line.StartsWith("#")) return !EngineHost.QuitRequested;
        int space = line.IndexOf(' ');
        // Only the command is lower-cased; the argument keeps its case, so "Click Book" targets
        // "Book".
        string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
        switch (command)
        {
            case "wait":
                // Errors only print a message; the loop goes on.
                if (TryNumber(arg, out float seconds)) Wait(seconds); else Error("wait needs SECONDS");
                break;
            case "click":
                // A frame after aiming lets the pointer register its new target before the press,
                // and another separates press from release.
                if (Aim(arg)) { Step(1); EngineHost.PointerDown(); Step(1); EngineHost.PointerUp(); Step(1); }
                break;
            case "hold":
                // The split is at the last space, so names may contain spaces. For "hold Big Clock
                // 1.5", the name is "Big Clock" and the 1.5 s hold runs 90 frames between down and
                // up.
                int cut = arg.LastIndexOf(' ');
                if (cut < 0 || !TryNumber(arg.Substring(cut + 1), out float held)) Error("hold needs NAME SECONDS");
                else if (Aim(arg.Substring(0, cut).Trim())) { Step(1); EngineHost.PointerDown(); Wait(held); EngineHost.PointerUp(); Step(1); }
                break;
            case "key":
                if (System.Enum.TryParse(arg, true, out KeyCode key)) { EngineHost.PressKey(key); Step(1); }
                else Error("unknown key " + arg);
                break;
            case "button":
                if (System.Enum.TryParse(arg, true, out OVRInput.RawButton button)) { EngineHost.PressOVRButton(button); Step(1); }
                else Error("unknown button " + arg);
                break;
            case "app":
                EngineHost.PressAppButton();
                // The app button gets two frames rather than one.
                Step(2);
                break;
            case "controller":
                if (arg == "connected" || arg == "disconnected")
                {
                    EngineHost.SetControllerState(arg == "connected" ? GvrConnectionState.Connected : GvrConnectionState.Disconnected);
                    Step(1);
                }
                else Error("controller connected|disconnected");
                break;
            case "network":
                // Only the reachability value changes; no frame runs, so the effect appears on
                // later frames.
                if (arg == "lan") EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                else if (arg == "mobile") EngineHost.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
                else if (arg == "none") EngineHost.Reachability = NetworkReachability.NotReachable;
                else Error("network lan|mobile|none");
                break;
            case "show":
                Show();
                break;
            case "quit":
                // Stops the loop even when no quit was requested.
                return false;
            default:
                Error("unknown command " + command);
                break;
        }
        return !EngineHost.QuitRequested;
    }

    /// <summary>Prints what the user sees: texts, presented cards, moving objects, saved settings and shelves.</summary>
    public void Show()
    {
        output.WriteLine("texts:");
        // The texts section is always printed, even with nothing under it. Each line shows the
        // owning object's full hierarchy path.
        foreach (Object o in Object.FindObjectsOfType(typeof(Behaviour)))
        {
            string text = o is TMP_Text tmp ? tmp.text : o is UnityEngine.UI.Text ui ? ui.text : null;
            if (!string.IsNullOrEmpty(text)) output.WriteLine("  " + PathOf(((Component)o).transform) + ": " + text);
        }
        // Reads a non-public static GUI field by reflection. If the field does not exist, ?.
        // yields null and the line is skipped.
        string label = (string)typeof(GUI).GetField("LastLabel", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.GetValue(null);
        if (!string.IsNullOrEmpty(label)) output.WriteLine("  (screen): " + label);

        var presenters = Object.FindObjectsOfType<StereoImagePresenter>();
        if (presenters.Length > 0) output.WriteLine("cards:");
        foreach (StereoImagePresenter p in presenters)
        {
            // Reads the presenter's private activeCard; a null value prints "(none)".
            var image = (CardImage)SceneKit.Get(p, "activeCard");
            output.WriteLine("  " + PathOf(p.transform) + ": " + (image == null ? "(none)" : image.config.title));
        }

        // Only listed names that GameObject.Find resolves, which means active ones, appear.
        var moving = Moving.Select(GameObject.Find).Where(g => g != null).ToList();
        if (moving.Count > 0) output.WriteLine("positions:");
        foreach (GameObject go in moving) output.WriteLine("  " + go.name + ": " + Format(go.transform.position));

        output.WriteLine("prefs:");
        // Sorting keys ordinally keeps the output order the same from run to run.
        foreach (var pref in EngineHost.Prefs.OrderBy(p => p.Key, System.StringComparer.Ordinal))
            output.WriteLine("  " + pref.Key + " = " + System.Convert.ToString(pref.Value, CultureInfo.InvariantCulture));

        var shelves = Object.FindObjectsOfType<Shelf>();
        if (shelves.Length > 0) output.WriteLine("shelves:");
        foreach (Shelf shelf in shelves)
        {
            // Skips destroyed or inactive entries, then prints each book as "[title] [counter]"
            // from the first display of each array.
            var books = ((List<CardCollectionSKUInterface>)SceneKit.Get(shelf, "elements")).Where(b => b != null && b.gameObject.activeInHierarchy)
                .Select(b => b.GetComponent<CollectionBook>()).Where(b => b != null)
                .Select(b => First(b, "titleDisplays") + " " + First(b, "counterDisplays"));
            output.WriteLine("  " + shelf.name + ": " + string.Join(", ", books));
        }
    }

    static string First(CollectionBook book, string field)
    {
        var texts = (TextMeshPro[])SceneKit.Get(book, field);
        // Gives an empty string for an empty array.
        return texts.Length > 0 ? "[" + texts[0].text + "]" : "";
    }

    void Wait(float seconds)
    {
        // Rounds to whole frames: 0.5 s gives 30 frames, and any negative value gives 0. Unlike
        // Step, it stops early once a quit is requested.
        int frames = Mathf.Max(0, Mathf.RoundToInt(seconds / FrameTime));
        for (int i = 0; i < frames && !EngineHost.QuitRequested; i++) EngineHost.Step(FrameTime);
    }

    void Step(int frames)
    {
        for (int i = 0; i < frames; i++) EngineHost.Step(FrameTime);
    }

    /// <summary>
    /// Turns the head, and the pointer (the hand's, when the controller is connected), so the pointer's ray
    /// goes through the centre of the target's collider. The target is an active object of that name, or else
    /// the object holding a shown text with that content (a book by its title, a button by its label).
    /// </summary>
    bool Aim(string name)
    {
        Collider target = FindTarget(name);
        if (target == null) { Error("nothing to click named " + name); return false; }
        // A box or sphere centre is turned into world space; any other collider falls back to its
        // object's position.
        Vector3 centre = target is BoxCollider box ? box.transform.TransformPoint(box.center)
            : target is SphereCollider sphere ? sphere.transform.TransformPoint(sphere.center) : target.transform.position;
        Camera camera = Camera.main;
        if (camera != null) camera.transform.LookAt(centre);
        GvrBasePointer pointer = GvrPointerInputModule.Pointer;
        // The camera and the pointer are each skipped when absent, and the method still returns
        // true.
        if (pointer != null) pointer.PointerTransform.LookAt(centre);
        return true;
    }

    static Collider FindTarget(string name)
    {
        // An exact name match on an active object comes first. Otherwise the first behaviour whose
        // text equals the name wins.
        GameObject go = GameObject.Find(name);
        if (go == null)
            foreach (Object o in Object.FindObjectsOfType(typeof(Behaviour)))
            {
                string text = o is TMP_Text tmp ? tmp.text : o is UnityEngine.UI.Text ui ? ui.text : null;
                if (text == name) { go = ((Component)o).gameObject; break; }
            }
        // Walks up the hierarchy, taking the first enabled collider in each level's subtree. For a
        // menu book's Title text, which has no collider, the walk reaches Book and finds Body's
        // box.
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            Collider c = t.GetComponentsInChildren<Collider>().FirstOrDefault(col => col.enabled);
            if (c != null) return c;
        }
        return null;
    }

    static string PathOf(Transform t)
    {
        // Builds paths such as "Book/Body" by recursing to the root.
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    static string Format(Vector3 v)
    {
        // Two decimals in invariant culture, for example (0.00, 1.30, 0.90).
        return string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
    }

    static bool TryNumber(string s, out float value)
    {
        // Invariant culture means "0.5" parses on any system locale.
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    void Error(string message)
    {
        // Reports on the same writer as all other output, without throwing.
        output.WriteLine("error: " + message);
    }
}
