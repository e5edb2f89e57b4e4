using System.Linq;
using RalsaVik.DataRetrieving;
using RalsaVik.Navigation;
using RalsaVik.UISystem;
using RalsaVik.Utils;
using RalsaVik.Viewer;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The parlor's jobs (P1..P18 of JOBS.md), reached as the user does: behind the licence check the menu
/// loads, the collections download, a click on a ready book launches the parlor; then the example's commands.</summary>
public class ParlorJobTests : TestKit
{
    const string Harbours = "Old Harbours";
    Runner runner;

    static StereoDisplay Scope { get { return StereoDisplay.Instance; } }
    static GameObject Find(string name) { return GameObject.Find(name); }
    static Transform T(string name) { GameObject go = Find(name); Assert.True(go != null, name + " is not shown"); return go.transform; }
    static string Text(string name) { return T(name).GetComponent<TMP_Text>().text; }
    static string Title { get { return Text("CardTitle"); } }
    static Material Mat(string name) { return T(name).GetComponent<Renderer>().material; }
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 2e-3f) { Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " != " + actual); }
    static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
    static string Shows(string presenter) { return ((CardImage)SceneKit.Get(T(presenter).GetComponent<StereoImagePresenter>(), "activeCard"))?.config.title; }
    int Count(string line) { return Log.ToString().Split('\n').Count(l => l.Contains(line)); }

    public override void Dispose()
    {
        EngineHost.ProductName = "";
        base.Dispose();
    }

    /// <summary>Runs commands as the program reads them; none may fail or quit the app.</summary>
    void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            var sb = Log.GetStringBuilder();
            int start = sb.Length;
            Assert.True(runner.Execute(command), command + ": the app quit");
            Assert.DoesNotContain("error: ", sb.ToString(start, sb.Length - start));
        }
    }

    void Menu(bool intro = false, string device = "Oculus")
    {
        runner = StartRunner();
        runner.FrameTime = 0.05f;
        EngineHost.XRDevice = device;
        if (!intro) PlayerPrefs.SetInt("kSkipTutorial", 1);
        BehindLicence();
        runner.LoadMenu();
    }

    /// <summary>Waits for both books to be ready, clicks one, and waits for the parlor to show its first card.</summary>
    void Launch(string book = Harbours)
    {
        Assert.True(Until(() => Object.FindObjectsOfType<CardCollectionSKUInterface>()
            .Count(b => ((SKUDownloader)SceneKit.Get(b, "fetcher"))?.IsReady() == true) == 2, 10));
        Do("click " + book);
        Assert.True(Until(() => Scope != null && Scope.ActiveCard != null && Scope.canAdvance, 10));
        Frames(0.3f);
    }

    void Enter(string book = Harbours, bool intro = false, bool controller = false, string device = "Oculus")
    {
        Menu(intro, device);
        if (controller) Do("controller connected");
        Launch(book);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void P1_Intro(bool controller)
    {
        Enter(intro: true, controller: controller);
        Assert.EndsWith(controller ? "tut_cont1.png" : "tut_gaze1.png", Scope.ActiveCard.config.imgLink);
        Assert.Equal("Welcome", Title);
        Assert.Null(Find("DeskCard"));
        Assert.Null(Find("DeskBook"));
        Do("click Stereoscope");
        Assert.Equal("Next Card", Title);
        Do("click Stereoscope", "wait 1.1");
        Assert.Equal("Old Harbour", Title);
        Assert.Equal(new[] { "Old Harbour", "Old Harbour" }, new[] { "LeftDisplay", "Front" }.Select(Shows));
        Assert.Equal((Harbours, "2/2"), (Text("DeskBook/Title"), Text("DeskBook/Counter")));
        Assert.True(Until(() => Shows("Cover") == "Old Harbour", 2));
        Assert.NotNull(Find("Notepad"));
    }

    [Fact]
    public void P2_Stereoscope()
    {
        Enter();
        Assert.Equal("Old Harbour", Title);
        Assert.NotNull(Find("TapMessage"));
        Do("click Stereoscope", "wait 1.1");
        Transform scope = T("Stereoscope");
        Near(V(0, 1.6f, 0.57f), scope.position);  // the near anchor
        Near(Vector3.one * 4.4f, scope.localScale);
        Assert.Equal(0.001f, T("LeftDisplay").localPosition.x, 5);
        Assert.Equal(-0.001f, T("RightDisplay").localPosition.x, 5);
        Assert.Equal(0.7f, Mat("ScreenFade").color.a, 3);
        Assert.True(T("ScreenFade").GetComponent<Renderer>().enabled);  // the dimming shows
        Assert.Null(Find("TapMessage"));
        // Old Harbour is crisp: its full-size texture once in view; each eye pane shows its half of the card.
        CardImage image = Scope.ActiveCard.StereoImage;
        Assert.Same(image.RawTex, Mat("LeftDisplay").mainTexture);
        Vector2[] left = T("LeftDisplay").GetComponent<MeshFilter>().mesh.uv, right = T("RightDisplay").GetComponent<MeshFilter>().mesh.uv;
        Assert.Equal(new[] { new Vector2(0.02f, 0.05f), new Vector2(0.48f, 0.95f) }, left.Take(2));
        Assert.Equal(new[] { new Vector2(0.52f, 0.05f), new Vector2(0.98f, 0.95f) }, right.Take(2));
        Do("click Stereoscope", "wait 0.5");
        Assert.Equal("Lighthouse Point", Title);
        Assert.Same(Scope.ActiveCard.StereoImage.FilteredTex, Mat("LeftDisplay").mainTexture);
        // Looking away sends it back to the desk.
        Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
        Frames(1.1f);
        Near(V(0, 1.3f, 0.9f), scope.position);
        Near(Vector3.one, scope.localScale);
        Assert.Equal(0f, Mat("ScreenFade").color.a, 3);
        Assert.False(T("ScreenFade").GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void P3_Navigation()
    {
        Enter();
        string[] shown = new[] { "key DownArrow", "key DownArrow", "key UpArrow", "button DpadDown", "button DpadUp" }
            .Select(k => { Do(k); Assert.True(Until(() => Scope.canAdvance)); return Title; }).ToArray();
        Assert.Equal(new[] { "Lighthouse Point", "Old Harbour", "Lighthouse Point", "Old Harbour", "Lighthouse Point" }, shown);
        Assert.All(CollectionsProvider.Instance.selectedCollection.Cards, c => Assert.NotNull(c.StereoImage.RawTex));
        // The index of the card shown last is kept for this collection, and the next visit starts there.
        Assert.Equal(1, EngineHost.Prefs["lastIndexoldharbours"]);
        Do("app");
        Assert.True(Until(() => Find("FetchingManager") != null));
        Launch();
        Assert.Equal("Lighthouse Point", Title);
    }

    [Fact]
    public void P4_CalibrationKeys()
    {
        Enter();
        Do("key W", "key D", "key RightArrow");  // not in view: no change
        Assert.Equal(new[] { 4.4f, 0.001f, 0.57f }, new[] { Scope.currentImageScale, Scope.currentImageOffset, Scope.currentImageDistance });
        // Dragging the handle with the controller: pulled to the eyes, the distance follows down to its nearest.
        Do("controller connected", "hold Stereoscope 2.5", "wait 0.3", "controller disconnected");
        Assert.Equal(StereoDisplay.minNearDist, Scope.currentImageDistance);
        Near(V(0, 1.6f, StereoDisplay.minNearDist), T("Stereoscope").position);
        Camera.main.transform.rotation = Quaternion.identity;  // eyes straight ahead, on it as it moves away
        Do("key RightArrow");
        Assert.Equal(0.43f * 1.05f, Scope.currentImageDistance, 5);
        for (int i = 0; i < 15; i++) Do("key RightArrow");
        Assert.Equal(StereoDisplay.maxNearDist, Scope.currentImageDistance);
        for (int i = 0; i < 15; i++) Do("key LeftArrow");
        Assert.Equal(StereoDisplay.minNearDist, Scope.currentImageDistance);
        Do("key W", "key S");
        Assert.Equal(4.4f * 1.05f * 0.95f, Scope.currentImageScale, 4);
        Do("key D", "button X");
        Assert.Equal(0.003f, Scope.currentImageOffset, 5);
        Do("key A", "button B", "button B", "button B", "wait 2.6");
        Assert.Equal(0f, Scope.currentImageOffset);
        Assert.Equal(0f, T("LeftDisplay").localPosition.x);
        Assert.Equal("Offset:0 Distance:0.43<alpha=#00>", Text("Notepad"));
        // The D-pad's right and left (touchpad or gamepad) do what the arrow keys do.
        Do("button DpadRight");
        Assert.Equal(0.43f * 1.05f, Scope.currentImageDistance, 5);
        Do("button DpadLeft");
        Assert.Equal(StereoDisplay.minNearDist, Scope.currentImageDistance);
    }

    [Fact]
    public void P5_GuidedCalibration()
    {
        Enter();
        Do("click CalibrationSign", "wait 2.6");
        Assert.Equal("VIEWING DISTANCE:\n1. Click once to begin.\n2. Turn head to set distance.\n3. Click again to accept.", Text("CalibrationSign"));
        Assert.Null(Find("Stereoscope"));
        Assert.Null(Find("SimpleSwitch"));
        Assert.Equal("CalibrationSky", RenderSettings.skybox.name);
        Do("click CalibrationSign");
        Assert.NotNull(Find("Stereoscope"));
        Assert.Equal("RegularSky", RenderSettings.skybox.name);
        // A click on the stereoscope is taken by the calibration too: it does not come into view.
        Do("click Stereoscope", "wait 2.6");
        Assert.Null(Find("Stereoscope"));
        Assert.StartsWith("IMAGE OFFSET:\n1. Click once to begin.", Text("CalibrationSign"));
        Assert.Equal(1, Count("Analytics event ReCenter"));
        Do("click CalibrationSign");
        Assert.NotNull(Find("Stereoscope"));
        Do("click CalibrationSign");
        Assert.Equal(2, Count("Analytics event ReCenter"));
        Assert.NotNull(Find("SimpleSwitch"));
        Do("click Stereoscope", "wait 1.1");  // back to normal: clicks reach the stereoscope
        Near(T("NearAnchor").position, T("Stereoscope").position);
    }

    [Fact]
    public void P6_DeskCard()
    {
        Enter();
        Transform card = T("DeskCard");
        Vector3 desk = V(0.35f, 0.76f, 0.75f), toDesk = V(0.35f, 0, 0.75f).normalized, facing = (desk - V(0, 1.6f, 0)).normalized;
        Near(desk, card.position);
        Do("click DeskCard", "wait 2.1");
        Near(V(0, 1.4f, 0) + toDesk * 0.5f, card.position);  // half a metre towards the desk, 0.2 m below the eyes
        Near(facing, card.forward);  // facing from the eyes to the desk
        Do("click DeskCard", "wait 2.1");
        Near(-facing, card.forward);  // flipped
        Do("click DeskCard", "wait 2.1");
        Near(desk, card.position);
        Assert.Equal(3, Count("Analytics event ToggleCard"));
        Do("click Stereoscope", "wait 2.1");
        Near(V(0.7f, 1.3f, 0.47f), card.position);  // beside the stereoscope in view
        Do("app", "wait 2.1");
        Near(desk, card.position);
        // A held drag with the controller: the card follows it, a metre ahead at a quarter down to the desk.
        Do("controller connected", "hold DeskCard 3");
        Near(V(0.2f, 1.6f - 0.84f * 0.25f, 1.3f), card.position);
        Assert.True(Vector3.Dot(card.forward, (card.position - V(0, 1.6f, 0)).normalized) > 0.95f);  // its front to the eyes, as picked up
    }

    [Fact]
    public void P7_Telephone()
    {
        Enter();
        Transform ear = T("Telephone"), cord = T("Cord");
        Vector3 rest = ear.position;
        var sound = T("TelephoneBase").GetComponent<AudioSource>();
        float length = Scope.ActiveCard.Narration.Clip.length;
        Do("click Telephone");
        Assert.True(sound.isPlaying);
        Frames(length - 0.3f);
        Assert.Equal(0, Count("Telephone: narration finished"));
        Assert.True(Until(() => Count("Telephone: narration finished") == 1, 0.5f));
        Frames(2f);
        Near(V(-0.3f, 1.6f, 0.1f), ear.position);  // at the ear, above its anchor
        Near(ear.position, cord.TransformPoint(cord.GetComponent<MeshFilter>().sharedMesh.vertices.Last()));
        Do("click Telephone", "wait 2.1");
        Near(rest, ear.position);
        Assert.False(sound.isPlaying);
        Do("click Telephone", "click Telephone", "wait 2.1");
        Assert.Equal(1, Count("Telephone: narration finished"));  // put down before the end: no finish
        // Dragged with the controller it follows, held within a metre of the ear anchor.
        Do("controller connected", "hold Telephone 3");
        Near(V(-0.3f, 1.6f, 0.1f) + V(0.5f, 0, 1.2f) / 1.3f, ear.position);
        Near(ear.position, cord.TransformPoint(cord.GetComponent<MeshFilter>().sharedMesh.vertices.Last()));
        Assert.Equal(2, Count("Telephone: narration finished")); // picked up by the drag, it played to the end
    }

    [Fact]
    public void P8_Map()
    {
        Enter("Mountain Railways");
        // The harbour's slices come from the assets server, the railway's from Mapbox; both are cached.
        for (int i = 0; i < 4; i++) Assert.True(Cached("harbour_map" + i + ".png") && Cached("railway_map" + i + ".png"));
        Card card = Scope.ActiveCard;
        Assert.Equal("Mountain Railway", card.title);
        Material back = Mat("BackMap"), front = Mat("ForwardMap");
        Assert.True(Until(() => back.GetTexture("_Map3") != null, 2));
        Assert.Equal(4, Enumerable.Range(0, 4).Select(i => back.GetTexture("_Map" + i)).Where(t => t != null).Distinct().Count());
        Vector2 d = card.Map.Displacement;
        Assert.Equal(new Vector4(0.5f, 0.5f, d.x * 0.5f, 0.5f - d.y * 0.5f), back.GetVector("_MapOffset"));
        Frames(0.6f);
        Assert.Equal(0.8f, front.GetFloat("_Displacement"), 4);  // the front map rolled up
        Assert.Null(front.GetTexture("_Map0"));
        Do("key DownArrow", "key DownArrow", "wait 0.6");  // past the viaduct (no map) back to the railway
        Assert.Equal("Mountain Railway", Title);
        for (int i = 0; i < 4; i++) Assert.Same(card.Map.MapSlices[i].FilteredTex, front.GetTexture("_Map" + i));
        Assert.Equal(0f, front.GetFloat("_Displacement"), 4);
    }

    [Fact]
    public void P9_Notepad()
    {
        const string first = "Remember: Tap your touchpad to click on things in the scene. Try it here!";
        const string second = "Click on the stereoscope over the desk to bring it to your face.";
        Enter();
        Do("wait 2.5");
        Assert.Equal(first + "<alpha=#00>", Text("Notepad"));
        Do("click Notepad", "wait 1.4");
        string text = Text("Notepad");
        int cut = text.IndexOf("<alpha=#00>");
        Assert.InRange(cut, 1, second.Length - 1);  // typed out over time
        Assert.Equal(second, text.Remove(cut, 11));
        Do("wait 1.2");
        Assert.Equal(second + "<alpha=#00>", Text("Notepad"));
        for (int i = 0; i < 12; i++) Do("click Notepad");
        Do("controller connected", "click Notepad", "wait 2.6");  // with the controller the tip comes on the press
        Assert.Equal(first + "<alpha=#00>", Text("Notepad"));  // 14 tips, then the first again
        Assert.Equal(15, Count("Analytics event NotepadClick"));
    }

    [Fact]
    public void P10_Chair()
    {
        Enter();
        Transform rig = T("OVRCameraRig"), chair = T("Chair");
        Near(V(0, 1.6f, 0), rig.position);
        Do("click Chair", "wait 1.1");
        Assert.Equal("sit", EngineHost.Prefs["posture"]);
        Near(V(0, 0, -0.05f), chair.position);
        Near(V(0, 1.15f, 0), rig.position);
        Assert.Equal(1, Count("Analytics event Chair: State=Sit Down"));
        Do("click Stereoscope", "wait 1.1");
        Near(V(0, 1.15f, 0.57f), T("Stereoscope").position);
        Do("click Chair", "wait 1.1");
        Assert.Equal("stand", EngineHost.Prefs["posture"]);
        Near(V(0, 1.6f, 0), rig.position);
        Near(V(0, 0, -0.55f), chair.position);
        Do("click Stereoscope", "wait 1.1");
        Near(V(0, 1.6f, 0.57f), T("Stereoscope").position);
    }

    [Fact]
    public void P11_Gramophone()
    {
        Enter();
        Transform record = T("Record"), needle = T("Needle");
        var music = T("Gramophone").GetComponent<AudioSource>();
        Do("click Gramophone", "wait 1");
        Assert.True(music.isPlaying);
        Assert.Equal(1, Count("Analytics event StartMusic"));
        float angle = record.localEulerAngles.y;
        Do("wait 0.5");  // 78 rpm: 468 degrees a second
        Assert.Equal((angle + 234) % 360, record.localEulerAngles.y, 1);
        Assert.Equal(record.localEulerAngles.y / 360, needle.localEulerAngles.y, 3);
        Do("click Gramophone");
        Assert.False(music.isPlaying);
        float saved = (float)EngineHost.Prefs["GramaphonePosition"];
        Assert.InRange(saved, 1.5f, 1.8f);
        Assert.Equal(1, Count("Analytics event StopMusic: duration="));
        // Kept across a visit to the menu: the next play resumes where it stopped.
        Do("app");
        Assert.True(Until(() => Find("FetchingManager") != null));
        Launch();
        music = T("Gramophone").GetComponent<AudioSource>();
        Do("wait 1", "click Gramophone");
        Assert.InRange(music.time, saved, saved + 0.15f);
    }

    [Fact]
    public void P12_Clock()
    {
        Enter();
        Transform little = T("LittleHand"), big = T("BigHand");
        // Clockwise from twelve: the minute hand 6 degrees a minute, the hour hand 30 an hour plus half a degree a minute.
        System.Func<float, Vector3> hand = deg => V(Mathf.Sin(deg * Mathf.Deg2Rad), Mathf.Cos(deg * Mathf.Deg2Rad), 0);
        Assert.True(Until(() =>
        {
            System.DateTime now = System.DateTime.Now;
            return Vector3.Distance(hand(now.Minute * 6f), big.localRotation * Vector3.up) < 1e-3f
                && Vector3.Distance(hand(now.Hour % 12 * 30f + now.Minute * 0.5f), little.localRotation * Vector3.up) < 1e-3f;
        }, 1));
        var ticking = T("Clock").GetComponent<AudioSource>();
        Assert.True(ticking.isPlaying);
        Do("click Clock");
        Assert.False(ticking.enabled || ticking.isPlaying);
        Do("click Clock");
        Assert.True(ticking.enabled && ticking.isPlaying);
    }

    [Fact]
    public void P13_Lighting()
    {
        Enter();
        Material walls = T("Walls").GetComponent<Renderer>().sharedMaterial;
        Material scopeBody = T("Stereoscope").GetComponentsInChildren<Renderer>().First(r => r.name == "Body").sharedMaterial;
        System.Func<float[]> state = () => new[] { walls.GetFloat("_Reflectivity"), scopeBody.GetFloat("_Reflectivity") }
            .Concat(new[] { "Notepad", "CalibrationSign", "CardTitle" }.Select(n => T(n).GetComponent<TMP_Text>().color.a)).ToArray();
        Assert.Equal(new[] { 1f, 1f, 1f, 1f, 1f }, state());
        Do("click LightSwitch");
        Assert.Equal(1, Count("Lighting scenario 1 loaded: Night"));
        Assert.Equal(new[] { 0f, 2f, 0.1f, 0.1f, 0.1f }, state());
        Assert.Equal(Color.black, walls.GetColor("_ReflectColor"));
        Do("click LightSwitch");
        Assert.Equal(1, Count("Lighting scenario 2 loaded: Evening"));
        Assert.Equal(new[] { 1f, 1f, 1f, 1f, 1f }, state());
        Do("click LightSwitch");
        Assert.Equal(2, Count("Lighting scenario 0 loaded: Day"));
    }

    [Fact]
    public void P14_Back()
    {
        Enter();
        Do("click Stereoscope", "wait 1.1", "app", "wait 1.1");
        Near(V(0, 1.3f, 0.9f), T("Stereoscope").position);  // the first press sends the stereoscope back
        // Sent back while still coming into view, it stays back at the smaller texture.
        Do("click Stereoscope", "wait 0.3", "app", "wait 1.1");
        Near(V(0, 1.3f, 0.9f), T("Stereoscope").position);
        Assert.Same(Scope.ActiveCard.StereoImage.FilteredTex, Mat("LeftDisplay").mainTexture);
        runner.FrameTime = 0.3f;  // held a frame of 0.3 s: a long press
        Do("app");
        runner.FrameTime = 0.05f;
        Assert.True(Scope != null);
        // With no scene to go back to, the press asks to quit.
        var back = Object.FindObjectOfType<BackButton>();
        SceneKit.Set(back, "sceneToLoad", "");
        Assert.False(runner.Execute("app"));
        Assert.True(EngineHost.QuitRequested);
        Assert.True(Scope != null);
        EngineHost.QuitRequested = false;
        SceneKit.Set(back, "sceneToLoad", MenuScene.Name);
        Do("app");
        Assert.True(Scope == null);
        Assert.NotNull(Object.FindObjectOfType<FetchingManager>());
        // Only the new menu's books follow the collection; the parlor's and the first menu's let go.
        Assert.True(Until(() => Object.FindObjectsOfType<CardCollectionSKUInterface>().Length == 2, 5));
        Assert.All(CollectionsProvider.Instance.selectedCollection.OnCollectionUpdated.GetInvocationList(),
            d => Assert.True((Object)d.Target != null, "a destroyed book"));
    }

    [Fact]
    public void P15_Pointers()
    {
        Enter();
        IconisedReticle head = SceneKit.HeadPointer;
        GvrBasePointer hand = SceneKit.HandPointer;
        Do("click Notepad", "wait 1");
        Assert.Equal("NextIcon", head.GetComponent<Renderer>().material.GetTexture("_MainTex").name);
        Assert.Equal(2 * Mathf.Tan(1 * Mathf.Deg2Rad), head.ReticleOuterDiameter, 4);  // grown to a 2 degree ring
        Assert.Equal("Tap on the stereoscope to begin!", Text("TapMessage"));
        var music = T("Gramophone").GetComponent<Gramaphone>();
        Do("hold Gramophone 1");  // gaze has no drag: a click
        Assert.True(music.turnedOn);
        Do("controller connected", "click Gramophone");
        Assert.False(head.gameObject.activeSelf);
        Assert.True(hand.gameObject.activeSelf);
        Assert.Same(hand, GvrPointerInputModule.Pointer);
        Assert.True(T("GearVRController").gameObject.activeSelf);
        Assert.Equal("Using your controller, click on the stereoscope to begin!", Text("TapMessage"));
        LineRenderer laser = SceneKit.Laser.Laser;
        Assert.True(laser.positionCount > 2);  // a parabola, not a straight ray
        Assert.False(music.turnedOn);
        Do("controller disconnected");
        Assert.True(head.gameObject.activeSelf);
        Assert.False(hand.gameObject.activeSelf);
        Assert.Null(Find("GearVRController"));
        Assert.Equal("Tap on the stereoscope to begin!", Text("TapMessage"));
        // Connected before the parlor loads: its raycaster casts the parabola from the start, ending at the notepad.
        Do("controller connected", "app");
        Launch();
        Do("click Notepad");
        Near(T("Notepad").position, ParabolicPhysicsRaycaster.ParabolicPoints.Last(), 0.1f);
        // The pointer reports where the parabola hit, not a point on its straight ray.
        Near(ParabolicPhysicsRaycaster.ParabolicPoints.Last(), GvrPointerInputModule.Pointer.CurrentRaycastResult.worldPosition, 0.01f);
    }

    [Theory, InlineData("", 1.25f, 0f, OVRManager.TiledMultiResLevel.LMSMedium, "GearVRController"),
        InlineData("Oculus Go", 1.5f, 72f, OVRManager.TiledMultiResLevel.LMSLow, "OculusGoController")]
    public void P16_PlatformSetup(string product, float scale, float frequency, OVRManager.TiledMultiResLevel multiRes, string model)
    {
        EngineHost.ProductName = product;
        Enter(controller: true);
        Assert.Equal(scale, UnityEngine.XR.XRSettings.eyeTextureResolutionScale);
        Assert.Equal(frequency, OVRManager.display.displayFrequency);
        Assert.Equal(multiRes, OVRManager.tiledMultiResLevel);
        Transform[] models = Enumerable.Range(0, SceneKit.Controller.childCount).Select(SceneKit.Controller.GetChild).Where(c => c.name.EndsWith("Controller")).ToArray();
        Assert.Equal(new[] { model }, models.Where(c => c.gameObject.activeSelf).Select(c => c.name));
        // The other platforms' parts are gone: Daydream's model, the Cardboard frame counter.
        Assert.True(models.Single(c => c.name == "DaydreamController").GetComponent<MeshRenderer>() == null);
        Assert.True(T("CardboardFPS").GetComponent<CardboardFPS>() == null && T("CardboardFPS").GetComponent<UnityEngine.UI.Text>() == null);
        Assert.NotNull(T("FPSCartoon").GetComponent<FPSCartoon>());
    }

    [Theory, InlineData("Oculus", "(screen): FPS: 20"), InlineData("Cardboard", "CardboardFPS: 20fps")]
    public void P17_Diagnostics(string device, string counter)
    {
        Enter(device: device);
        Do("click LightSwitch", "wait 4", "show");
        string shown = Log.ToString();
        shown = shown.Substring(shown.LastIndexOf("texts:"));
        Assert.Contains("  HUD: Lighting Scenario 2\n", shown);
        Assert.Contains("  GearDebug: 0.57\n", shown);
        Assert.Contains("  WelcomeMessage: Welcome to the parlor\n", shown);
        Assert.Contains(counter + "\n", shown);
    }

    [Fact]
    public void P18_SceneHelpers()
    {
        Menu();
        float turn = T("LoadingCursor").localEulerAngles.z;
        Do("wait 1.5");
        Assert.Equal((turn + 270) % 360, T("LoadingCursor").localEulerAngles.z, 1);  // the wait cursor turns 60 degrees a second
        GameObject hud = Find("HUD");
        Launch();
        Assert.Same(hud, Find("HUD"));  // immortal: the menu's HUD lives on, the parlor's copy goes
        Assert.Single(Object.FindObjectsOfType<HUD>());
        Assert.NotNull(Find("Room"));
        Color tint = Mat("Embers").GetColor("_TintColor");
        Assert.Equal(new Color(1f, 0.45f, 0.1f, 0.5f), tint);  // colour tinted, alpha kept
        Assert.Equal(tint, T("FireLight").GetComponent<Light>().color);
        Do("click SimpleSwitch");
        Assert.True(new[] { "DeskCard", "TelephoneBase", "Map", "Notepad", "Gramophone", "Clock", "CalibrationSign" }.All(n => Find(n) == null));
        Do("click SimpleSwitch");
        Assert.NotNull(Find("Notepad"));

        // The public helpers, with values worked out by hand.
        GameObject[] interactive = LayerHelper.FindGameObjectsWithLayer(8);
        Assert.Contains(Find("Stereoscope"), interactive);
        Assert.DoesNotContain(Find("Room"), interactive);
        Assert.Null(LayerHelper.FindGameObjectsWithLayer(4));
        Assert.Same(Scope, Find("Stereoscope").GetOrAddComponent<StereoDisplay>());
        Assert.Equal(-90f, MathUtils.SignedAngle(Vector3.right, Vector3.forward, Vector3.up), 3);
        var pov = new GameObject("Pov").transform;
        Assert.Equal(45f, MathUtils.VerticalAngleTo(pov, V(1, 5, 1)), 3);
        Near(V(0.5f, 0.75f, 0), MathUtils.CalculateBezierPoint(0.5f, Vector3.zero, Vector3.up, V(1, 1, 0), Vector3.right), 1e-5f);
        new GameObject("A").transform.SetParent(pov);
        new GameObject("B").transform.SetParent(pov);
        pov.gameObject.DestroyChildren();
        Assert.Equal(2, pov.childCount);  // destroyed at the end of the frame
        Frames(0.05f);
        Assert.Equal(0, pov.childCount);
        Assert.Equal(new[] { 0.5f, 1f, 36f, -36f, 0f, 0.6f, 1f }, new[] { AngularHelp.Scale(7.5f, 5, 10), AngularHelp.Scale(15, 0, 10),
            AngularHelp.CalcAdjustment(0.3f, 0.2f), AngularHelp.CalcAdjustment(0.7f, 0.2f), AngularHelp.CalcAdjustment(0.5f, 0.2f),
            AngularHelp.ClampToCenterRange(0.9f, 0.2f), AngularHelp.ClampToCenterRangeAndScale(0.6f, 0.2f, 2f) }.Select(v => (float)System.Math.Round(v, 4)));
        Assert.Equal("a/b/c", CombineHelper.CombinePaths("a", "b", "c"));
        Assert.Equal("/x/y", CombineHelper.CombinePaths("a", "/x", "y"));  // a rooted part drops what came before
        Card.jsonConfig[] read = JsonHelper.FromJson<Card.jsonConfig>("{ \"Items\" : [{\"title\":\"T\",\"mapZoom\":3}] }");
        Assert.Equal(("T", 3), (read.Single().title, read[0].mapZoom));
        Assert.Null(JsonHelper.FromJson<Card.jsonConfig>("[not json, at all and longer]"));
        Assert.Equal(1, Count("Problem with the JSON index request![not json, at all and lon"));
        Assert.Equal(new[] { 1, 2 }, JsonHelper.FromJson<int>(JsonHelper.ToJson(new[] { 1, 2 })));
    }
}
