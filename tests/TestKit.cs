using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

// The engine stand-in is one global state, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Fresh start for each test (xunit makes a new instance per test): the engine reset, src/'s statics back to
/// their first values, an empty run folder as persistentDataPath, Assets/ as dataPath, stubs/server as the
/// web, and the app's log captured in <see cref="Log"/>.
/// </summary>
public abstract class TestKit : IDisposable
{
    public static readonly string Root = FindRoot();
    public static readonly string DataPath = Path.Combine(Root, "Assets");
    public static readonly string WebRoot = Path.Combine(Root, "stubs", "server");
    /// <summary>
    /// One folder for the whole run, emptied before each test: Cacher.LOCAL_CACHE is read-only and fixed
    /// from persistentDataPath when Cacher is first used.
    /// </summary>
    public static readonly string RunFolder = Path.Combine(Path.GetTempPath(), "stereoscope-tests", Guid.NewGuid().ToString("N"));
    public static string CacheFolder { get { return Path.Combine(RunFolder, "cards"); } }

    const BindingFlags StaticFields = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly List<(FieldInfo field, object value)> firstValues;

    /// <summary>What the app logged during this test.</summary>
    protected readonly StringWriter Log = new StringWriter();

    static TestKit()
    {
        UsePaths();
        // src/'s own types (global namespace, RalsaVik, CALNELIA) keep singletons, flags and events in
        // statics that outlive a test; their values before any test ran are put back each time.
        firstValues = typeof(HUD).Assembly.GetTypes()
            .Where(t => (t.Namespace == null || t.Namespace.StartsWith("RalsaVik") || t.Namespace.StartsWith("CALNELIA"))
                && !t.ContainsGenericParameters && !t.Name.StartsWith("<"))
            .SelectMany(t => t.GetFields(StaticFields))
            .Where(f => !f.IsInitOnly && !f.IsLiteral)
            .Select(f => (f, f.GetValue(null))).ToList();
    }

    protected TestKit()
    {
        EngineHost.Reset();
        foreach (var (field, value) in firstValues) field.SetValue(null, value);
        if (Directory.Exists(RunFolder)) Directory.Delete(RunFolder, true);
        Directory.CreateDirectory(RunFolder);
        UsePaths();
        EngineHost.LogOutput = Log;
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        EngineHost.LogOutput = null;
        try { Directory.Delete(RunFolder, true); } catch (IOException) { }
    }

    static void UsePaths()
    {
        EngineHost.DataPath = DataPath;
        EngineHost.PersistentDataPath = RunFolder;
        EngineHost.WebRoot = WebRoot;
    }

    static string FindRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Stereoscope.sln"))) return dir.FullName;
        throw new DirectoryNotFoundException("no Stereoscope.sln above " + AppContext.BaseDirectory);
    }

    /// <summary>Runs frames of <paramref name="step"/> seconds for <paramref name="seconds"/>.</summary>
    protected static void Frames(float seconds, float step = 0.05f)
    {
        for (float t = 0; t < seconds - 1e-4f; t += step) EngineHost.Step(step);
    }

    /// <summary>Runs frames until <paramref name="done"/> holds, for at most <paramref name="maxSeconds"/>; false if it never did.</summary>
    protected static bool Until(Func<bool> done, float maxSeconds = 5f, float step = 0.05f)
    {
        for (float t = 0; !done(); t += step)
        {
            if (t > maxSeconds) return false;
            EngineHost.Step(step);
        }
        return true;
    }

    /// <summary>Builds objects as a scene file holds them: fields are set before Awake and OnEnable run. Call first in a test.</summary>
    protected static void Scene(Action build)
    {
        EngineHost.RegisterScene("TestScene", build);
        SceneManager.LoadScene("TestScene");
    }

    /// <summary>Starts behind the licence check, as after coming back from the parlor (FetchingManager.firstLoad false).</summary>
    protected static void BehindLicence()
    {
        typeof(RalsaVik.DataRetrieving.FetchingManager).GetField("firstLoad", StaticFields).SetValue(null, false);
    }

    /// <summary>The example's runner on this test's folders, writing what it shows to <see cref="Log"/>.</summary>
    protected Runner StartRunner()
    {
        Runner.Setup(DataPath, RunFolder, WebRoot);
        return new Runner(Log);
    }

    /// <summary>Puts a file of stubs/server (path below the web root) into the cache under <paramref name="name"/>.</summary>
    protected static void Cache(string name, string serverFile)
    {
        Directory.CreateDirectory(CacheFolder);
        File.Copy(Path.Combine(WebRoot, serverFile), Path.Combine(CacheFolder, name), true);
    }

    protected static bool Cached(string name) { return File.Exists(Path.Combine(CacheFolder, name)); }
}
