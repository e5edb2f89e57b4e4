using System.Collections.Generic;
using CALNELIA.Rope;
using RalsaVik.InteractiveObjects;
using RalsaVik.Map;
using RalsaVik.Navigation;
using RalsaVik.ObjectDisplay;
using RalsaVik.UISystem;
using RalsaVik.Viewer;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using static RalsaVik.Viewer.StereoImagePresenter;

/// <summary>
/// The parlor ("GearParlor"): the player stands (or sits on the chair) before a desk holding the stereoscope,
/// the desk card, the telephone, the notepad and the collection's book, with the map, the clock, the light
/// switch and the calibration sign on the right wall and the gramophone at the right. The eye is at 1.6 m,
/// the desk ahead (+z); clickable objects are placed so that no other one lies close to the line of sight
/// to them (the pointer keeps to what it is over within its exit radius). Objects are made in the order their Awake and OnEnable need: the rig and the chair, then
/// the stereoscope, then what listens to it; the intro sequencer last, so every other Start runs before it
/// simplifies the scene.
/// </summary>
public static class ParlorScene
{
    public const string Name = "GearParlor";
    const string Full = "ExcludedFromSimple", Room = "ExcludedFromPreview";

    public static void Build()
    {
        SceneKit.BuildRig();
        Transform eye = SceneKit.Camera.transform;
        GameObject tapMessage = GameObject.Find("TapMessage");

        GameObject fade = SceneKit.Obj("ScreenFade", eye);
        SceneKit.Visual(fade, "Oculus/Fade").sharedMaterial.color = new Color(0, 0, 0, 0);
        fade.GetComponent<MeshRenderer>().enabled = false;
        var fader = SceneKit.Add<ScreenFade>(fade);

        GameObject hud = SceneKit.Obj("HUD", null, new Vector3(0.9f, 2.1f, 1.4f));
        SceneKit.Add<UnityEngine.UI.Text>(hud);
        SceneKit.Add<HUD>(hud);
        SceneKit.Add<Immortalize>(hud);

        // The room, hidden by the preview mode; its materials darken with the lights.
        GameObject room = SceneKit.Obj("Room");
        room.tag = Room;
        var walls = Body(room.transform, "Walls", new Vector3(0, 1.5f, 1.6f), new Vector3(3.5f, 3f, 1f));
        var floor = Body(room.transform, "Floor", Vector3.zero, new Vector3(3.5f, 3.5f, 1f));
        floor.transform.localRotation = Quaternion.Euler(90, 0, 0);
        var desk = Body(room.transform, "Desk", new Vector3(0, 0.375f, 0.9f), new Vector3(1.4f, 0.75f, 0.6f));
        Body(room.transform, "ScopeStand", new Vector3(0, 1f, 0.9f), new Vector3(0.04f, 0.5f, 0.04f));
        GameObject embers = SceneKit.Obj("Embers", room.transform, new Vector3(1.4f, 0.3f, 1.4f));
        SceneKit.Visual(embers, "Particles/Additive").sharedMaterial.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
        SceneKit.Obj("FireLight", embers.transform).AddComponent<Light>();
        SceneKit.Add<Colorizer>(embers, ("TintColor", new Color(1f, 0.45f, 0.1f, 1f)));
        SceneKit.Add<ParticleSystemScaler>(embers);
        SceneKit.Add<DemoReactivator>(embers);

        // The chair and the camera heights it moves the rig between.
        GameObject standingCamera = SceneKit.Obj("StandingCameraAnchor", null, new Vector3(0, 1.6f, 0));
        GameObject seatedCamera = SceneKit.Obj("SeatedCameraAnchor", null, new Vector3(0, 1.15f, 0));
        GameObject standingChair = SceneKit.Obj("StandingChairPose", null, new Vector3(0, 0, -0.55f));
        GameObject seatedChair = SceneKit.Obj("SeatedChairPose", null, new Vector3(0, 0, -0.05f));
        GameObject chairObject = Clickable("Chair", null, standingChair.transform.position, new Vector3(0.45f, 0.5f, 0.45f), new Vector3(0, 0.25f, 0));
        var chair = SceneKit.Add<Chair>(chairObject, ("seatedCamera", seatedCamera), ("standingCamera", standingCamera),
            ("seatedChair", seatedChair), ("standingChair", standingChair), ("pressSound", Sound(chairObject, "Creak", 0.5f)));
        SceneKit.Tractor(chairObject, chair.OnClick);

        // The stereoscope: on its stand on the desk (far anchor), brought before the eyes (near anchor, which
        // drops with the seated camera).
        GameObject farAnchor = SceneKit.Obj("FarAnchor", null, new Vector3(0, 1.3f, 0.9f));
        GameObject viewAnchor = SceneKit.Obj("ViewAnchor", null, standingCamera.transform.position);
        GameObject wrapper = SceneKit.Obj("VerticalPositionWrapper", viewAnchor.transform);
        GameObject nearAnchor = SceneKit.Obj("NearAnchor", wrapper.transform, new Vector3(0, 0, StereoDisplay.minNearDist));
        GameObject scope = Clickable("Stereoscope", null, farAnchor.transform.position, new Vector3(0.18f, 0.08f, 0.08f), Vector3.zero);
        var display = SceneKit.Add<StereoDisplay>(scope);
        SceneKit.Add<PreviewExcluder>(scope);
        var scopeBody = Body(scope.transform, "Body", new Vector3(0, 0, -0.02f), new Vector3(0.2f, 0.1f, 0.01f));
        var left = Pane<StereoImagePresenter>("LeftDisplay", scope.transform, StereoImageType.LeftEye, new Vector3(0.09f, 0.08f, 1));
        var right = Pane<StereoImagePresenter>("RightDisplay", scope.transform, StereoImageType.RightEye, new Vector3(0.09f, 0.08f, 1));
        var centre = Pane<StereoImageBlinkPresenter>("CentreDisplay", scope.transform, StereoImageType.FullFront, new Vector3(0.18f, 0.08f, 1));
        SceneKit.Set(centre, "blinkDuration", 0.4f);
        GameObject handle = SceneKit.Obj("Handle", scope.transform, new Vector3(0, -0.06f, -0.03f));
        SceneKit.Set(display, "chair", chair);
        display.presenters = new StereoImagePresenter[] { left, right, centre };
        display.farAnchor = farAnchor.transform;
        display.nearAnchor = nearAnchor.transform;
        display.target = farAnchor.transform;
        display.verticalPositionWrapper = wrapper.transform;
        display.standingCameraAnchor = standingCamera.transform;
        display.seatedCameraAnchor = seatedCamera.transform;
        display.fader = fader;
        display.leftDisplay = left.gameObject;
        display.rightDisplay = right.gameObject;
        display.centreDisplay = centre.gameObject;
        display.pressSound = Sound(scope, "Click", 0.2f);
        display.tapMessage = tapMessage;
        Icon(scope, "ViewIcon", "NextIcon");
        var tracktor = SceneKit.Add<StereoscopeTracktor>(scope, ("stereoscope", display), ("controller", SceneKit.Controller),
            ("handle", handle.transform), ("angleSensitivity", 0.01f), ("laser", SceneKit.Laser));
        SceneKit.Tractor(scope, () => display.OnClick(), tracktor.StartTracking, tracktor.StopTracking);

        var title = SceneKit.Text<TextMeshPro>("CardTitle", null, new Vector3(0, 0.8f, 0.62f));
        SceneKit.Add<CardTitle>(title.gameObject);

        // The desk card: shows the current card front and back; picked up, flipped, put down, displayed
        // beside the stereoscope while it is in view.
        GameObject cardAnchor = SceneKit.Obj("DeskCardAnchor", null, new Vector3(0.35f, 0.76f, 0.75f));
        cardAnchor.transform.rotation = Quaternion.Euler(90, 0, 0);
        GameObject card = Clickable("DeskCard", null, cardAnchor.transform.position, new Vector3(0.18f, 0.09f, 0.02f), Vector3.zero);
        card.transform.rotation = cardAnchor.transform.rotation;
        card.tag = Full;
        var front = Pane<StereoImagePresenter>("Front", card.transform, StereoImageType.FullFront, new Vector3(0.18f, 0.09f, 1), -0.002f);
        var back = Pane<StereoImagePresenter>("Back", card.transform, StereoImageType.FullBack, new Vector3(0.18f, 0.09f, 1), 0.002f);
        back.transform.localRotation = Quaternion.Euler(0, 180, 0);
        Icon(card, "PickIcon", "PutDownIcon");
        var zoom = SceneKit.Add<CardZoom>(card, ("deskAnchor", cardAnchor.transform), ("scopeOffset", new Vector3(0.7f, -0.3f, -0.1f)),
            ("presenters", new StereoImagePresenter[] { front, back }), ("laserReticle", SceneKit.Laser.GetComponentInChildren<MeshRenderer>()),
            ("dropRenderQueue", 3000), ("displayRenderQueue", 4000), ("heightDistanceOffset", -0.2f),
            ("pickUpSound", Sound(card, "Pick", 0.3f)), ("dropSound", Sound(card, "Drop", 0.3f)));
        var follow = SceneKit.Add<CardFollow>(card, ("controller", SceneKit.Controller), ("laser", SceneKit.Laser));
        SceneKit.Tractor(card, zoom.NextAction, follow.FollowController, follow.StopFollowingController);

        // The telephone: its handset ("Telephone", what a click picks up) rises to the ear (above the ear
        // anchor) and plays the card's narration; the cord runs from the base to the handset.
        GameObject phone = SceneKit.Obj("TelephoneBase", null, new Vector3(-0.45f, 0.76f, 0.85f));
        phone.tag = Full;
        var phoneBody = Body(phone.transform, "Body", new Vector3(0, 0.05f, 0), new Vector3(0.2f, 0.1f, 0.2f));
        GameObject earpiece = Clickable("Telephone", phone.transform, new Vector3(0, 0.13f, 0), new Vector3(0.2f, 0.06f, 0.07f), Vector3.zero);
        Body(earpiece.transform, "Body", Vector3.zero, new Vector3(0.2f, 0.05f, 0.05f));
        GameObject cordBase = SceneKit.Obj("CordBase", phone.transform, new Vector3(0.08f, 0.04f, 0));
        GameObject earAnchor = SceneKit.Obj("EarAnchor", null, new Vector3(-0.3f, 0.76f, 0.1f));
        Icon(phone, "ListenIcon", "HangUpIcon");
        var telephone = SceneKit.Add<Telephone>(phone, ("sound", Sound(phone, "Receiver", 0f)), ("deskAnchor", earAnchor.transform),
            ("earphiece", earpiece.transform), ("controller", SceneKit.Controller), ("laser", SceneKit.Laser));
        ((UnityEvent)SceneKit.Get(telephone, "OnAudioFinished")).AddListener(() => HUD.Log("Telephone: narration finished"));
        SceneKit.Tractor(phone, telephone.TogglePickup, telephone.FollowController, telephone.StopFollowingController);
        GameObject cord = SceneKit.Obj("Cord", phone.transform);
        cord.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Cord" };
        cord.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Cord" };
        SceneKit.Add<RopeDrawer>(cord);
        SceneKit.Add<InteractiveRope>(cord, ("fixedLockers", new[] { cordBase.transform, earpiece.transform }), ("ropeLenght", 1.6f));

        // The map on the wall behind the desk: two layers, the new card's slices on one, the other rolled up.
        GameObject map = SceneKit.Obj("Map", null, new Vector3(-0.6f, 1.55f, 1.45f));
        map.tag = Full;
        var backMap = Body(map.transform, "BackMap", Vector3.zero, new Vector3(0.6f, 0.6f, 1), "CALNELIA/MapSlices");
        var forwardMap = Body(map.transform, "ForwardMap", new Vector3(0, 0, -0.01f), new Vector3(0.6f, 0.6f, 1), "CALNELIA/MapSlices");
        SceneKit.Add<MapCardPresenter>(map, ("backMap", backMap), ("forwardMap", forwardMap));

        // The selected collection's book on the desk.
        GameObject book = SceneKit.Obj("DeskBook", null, new Vector3(0.55f, 0.9f, 1.05f));
        GameObject stack = SceneKit.Obj("SlidesStack", book.transform, new Vector3(0, 0, -0.05f));
        SceneKit.Visual(stack);
        GameObject stackFront = SceneKit.Obj("StackFront", stack.transform, new Vector3(0, 0, 0.5f));
        GameObject frontCard = SceneKit.Obj("FrontCard", book.transform);
        SceneKit.Visual(frontCard);
        var cover = Pane<StereoImagePresenter>("Cover", book.transform, StereoImageType.FullFront, new Vector3(0.18f, 0.09f, 1), -0.035f);
        SceneKit.Set(cover, "manualUpdate", true);
        var bookTitle = SceneKit.Text<TextMeshPro>("Title", book.transform, new Vector3(0, 0.1f, -0.04f));
        var counter = SceneKit.Text<TextMeshPro>("Counter", book.transform, new Vector3(0, -0.12f, -0.04f));
        var collectionBook = SceneKit.Add<CollectionBook>(book, ("titleDisplays", new[] { bookTitle }), ("counterDisplays", new[] { counter }),
            ("slidesStack", stack.transform), ("stackFront", stackFront.transform), ("frontCard", frontCard.transform), ("presenter", cover));

        // The notepad: a tip per click (on press with a controller), typed out.
        GameObject pad = Clickable("Notepad", null, new Vector3(0.55f, 0.77f, 0.45f), new Vector3(0.15f, 0.02f, 0.2f), Vector3.zero);
        pad.tag = Full;
        var padText = SceneKit.Add<TextMeshPro>(pad);
        var notepad = SceneKit.Add<Notepad>(pad, ("skipStartupSound", true),
            ("writingSound", Sound(pad, "Writing", 1f)), ("pageSound", Sound(pad, "Page", 0.3f)));
        Icon(pad, "NextIcon", "NextIcon");
        var schemes = new List<InteractionScheme>();
        foreach (GvrConnectionState state in System.Enum.GetValues(typeof(GvrConnectionState)))
        {
            var scheme = new InteractionScheme { type = state, OnClick = new UnityEvent(), OnDown = new UnityEvent() };
            (state == GvrConnectionState.Connected ? scheme.OnDown : scheme.OnClick).AddListener(notepad.NonStaticShowNextTip);
            schemes.Add(scheme);
        }
        SceneKit.Add<ControlSchemeSwapper>(pad, ("schemes", schemes));

        // The gramophone on its side table.
        GameObject gramophone = Clickable("Gramophone", null, new Vector3(0.95f, 0.9f, -0.1f), new Vector3(0.35f, 0.3f, 0.35f), Vector3.zero);
        gramophone.tag = Full;
        GameObject record = SceneKit.Obj("Record", gramophone.transform, new Vector3(0, 0.05f, 0));
        GameObject needle = SceneKit.Obj("Needle", gramophone.transform, new Vector3(0.12f, 0.08f, 0));
        Icon(gramophone, "PlayIcon", "StopIcon");
        var gramaphone = SceneKit.Add<Gramaphone>(gramophone, ("record", record.transform), ("needle", needle.transform), ("RPM", 78f),
            ("needleRotation", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 25))), ("playWhenTurnedOn", Sound(gramophone, "Record", 180f)));
        SceneKit.Tractor(gramophone, gramaphone.OnClick);

        // The clock on the right wall; a click stops or starts its ticking.
        GameObject clockObject = Clickable("Clock", null, new Vector3(1.3f, 1.95f, 0.2f), new Vector3(0.3f, 0.3f, 0.05f), Vector3.zero);
        clockObject.tag = Full;
        clockObject.transform.rotation = Quaternion.Euler(0, 90, 0);
        GameObject littleHand = SceneKit.Obj("LittleHand", clockObject.transform, new Vector3(0, 0, -0.03f));
        GameObject bigHand = SceneKit.Obj("BigHand", clockObject.transform, new Vector3(0, 0, -0.035f));
        var clock = SceneKit.Add<Clock>(clockObject, ("littleHand", littleHand), ("bigHand", bigHand),
            ("nativeTicking", Sound(clockObject, "Ticking", 1f, true)));
        SceneKit.Tractor(clockObject, clock.ToggleSound);

        // The light switch on the right wall and the lighting scenarios (index 1 is the dark one).
        GameObject lighting = SceneKit.Obj("Lighting");
        SceneKit.Add<LevelLightmapData>(lighting).lightingScenarios.AddRange(new[] { "Day", "Night", "Evening" });
        GameObject lightSwitch = Clickable("LightSwitch", null, new Vector3(1.3f, 1.2f, 0.35f), new Vector3(0.05f, 0.12f, 0.08f), Vector3.zero);
        Icon(lightSwitch, "LightIcon", "LightIcon");

        // The calibration sign on the right wall, and the switch between the full and the simple scene.
        GameObject simpleSwitch = Clickable("SimpleSwitch", null, new Vector3(1.3f, 1.2f, 0.6f), new Vector3(0.05f, 0.12f, 0.08f), Vector3.zero);
        GameObject sign = Clickable("CalibrationSign", null, new Vector3(1.3f, 1.7f, 0.85f), new Vector3(0.5f, 0.35f, 0.05f), Vector3.zero);
        sign.tag = Full;
        sign.transform.rotation = Quaternion.Euler(0, 90, 0);
        var signText = SceneKit.Add<TextMeshPro>(sign);
        var calibrater = SceneKit.Add<Calibrater>(sign, ("simpleSwitch", simpleSwitch),
            ("regularMat", new Material(Shader.Find("Skybox/Parlor")) { name = "RegularSky" }),
            ("configMat", new Material(Shader.Find("Skybox/Calibration")) { name = "CalibrationSky" }));
        Icon(sign, "CalibrateIcon", "CalibrateIcon");
        SceneKit.Tractor(sign, calibrater.OnClick);

        var switcher = SceneKit.Add<LightmapSwitcher>(lightSwitch, ("hideMaterials", new[] { walls.sharedMaterial, floor.sharedMaterial, desk.sharedMaterial }),
            ("highlightMaterials", new[] { scopeBody.sharedMaterial, phoneBody.sharedMaterial }), ("texts", new[] { padText, signText, title }));
        SceneKit.Tractor(lightSwitch, switcher.ToggleLight);

        // The app's keys and back button, and the debug texts.
        GameObject manager = SceneKit.Obj("AppManager");
        SceneKit.Add<AppManager>(manager);
        SceneKit.Add<BackButton>(manager, ("sceneToLoad", MenuScene.Name), ("backables", new Component[] { display }));
        SceneKit.Add<GearDebug>(SceneKit.Text<TextMeshPro>("GearDebug", null, new Vector3(-0.6f, 0.8f, 0.65f)).gameObject);
        SceneKit.Add<TextMessage>(SceneKit.UiText("WelcomeMessage", null, new Vector3(0.6f, 2.2f, 1.55f)).gameObject,
            ("startingText", "Welcome to the parlor"));

        // The intro: the simple scene and the tutorial in the stereoscope, then the selected collection.
        GameObject intro = SceneKit.Obj("IntroSequencer");
        var simple = SceneKit.Add<SimpleExcluder>(intro);
        SceneKit.Tractor(simpleSwitch, simple.ToggleSimple);
        SceneKit.Add<IntroSequencer>(intro, ("simpleMode", simple), ("simpleObjects", new[] { book, simpleSwitch, lightSwitch }),
            ("stereoViewer", display), ("tapMeMessage", tapMessage), ("book", collectionBook));
    }

    /// <summary>An object the pointers can click: a box on the "Interactable" layer (size and centre in metres).</summary>
    static GameObject Clickable(string name, Transform parent, Vector3 position, Vector3 size, Vector3 center)
    {
        GameObject go = SceneKit.Obj(name, parent, position);
        SceneKit.Interactable(go, size).center = center;
        return go;
    }

    /// <summary>A visible quad child, scaled to the given size.</summary>
    static MeshRenderer Body(Transform parent, string name, Vector3 localPosition, Vector3 scale, string material = "Standard")
    {
        GameObject go = SceneKit.Obj(name, parent, localPosition);
        go.transform.localScale = scale;
        return SceneKit.Visual(go, material);
    }

    /// <summary>A card pane: a quad (four uvs) showing a card image through a presenter.</summary>
    static T Pane<T>(string name, Transform parent, StereoImageType type, Vector3 scale, float z = 0.04f) where T : StereoImagePresenter
    {
        MeshRenderer quad = Body(parent, name, new Vector3(0, 0, z), scale, "Unlit/Texture");
        return SceneKit.Add<T>(quad.gameObject, ("imageType", type));
    }

    static void Icon(GameObject go, string on, string off)
    {
        SceneKit.Add<ReticleIcon>(go, ("onIcon", SceneKit.Texture(on)), ("offIcon", SceneKit.Texture(off)));
    }

    /// <summary>An audio source with a silent clip of the given length (none when 0); only a looping one plays on awake.</summary>
    static AudioSource Sound(GameObject go, string clip, float seconds, bool loop = false)
    {
        var source = go.AddComponent<AudioSource>();
        source.playOnAwake = loop;
        source.loop = loop;
        if (seconds > 0) source.clip = AudioClip.Create(clip, (int)(seconds * 22050), 1, 22050, false);
        return source;
    }
}
