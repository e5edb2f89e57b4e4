/*
 * Builds every object of the menu scene in code and wires them together: a player rig, a canvas
 * carrying the info line, title, warning text, data carrier, loading cursor and quit button, three
 * shelves under one group, an inactive book prototype, the option controls and a log HUD.
 * Runner.Setup registers Build under Name, so it runs when that scene loads. Build reads
 * Runner.TextureProvider, so Setup has to run first. The FetchingManager sits at the centre: it
 * exists before the quit button that calls it, and it is handed its references only after the
 * canvas and the book prototype exist.
 */
using RalsaVik.DataRetrieving;
using RalsaVik.InteractiveObjects;
using RalsaVik.ObjectDisplay;
using RalsaVik.ObjectsDisplay;
using RalsaVik.UI;
using RalsaVik.UISystem;
using RalsaVik.Viewer;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

/// <summary>
/// The menu scene: FetchingManager with the menu canvas, the shelves the collection books sit on, the
/// network warning and options (mobile data, skip tutorial, cache), the HUD and the player's rig.
/// </summary>
public static class MenuScene
{
    /// <summary>
    /// The key the scene is registered and loaded under; the parlor's back button loads it by this
    /// name too.
    /// </summary>
    public const string Name = "Menu";

    public static void Build()
    {
        GameObject rig = SceneKit.BuildRig();
        // GameObject.Find only returns active objects, so this must run before anything else hides
        // the message.
        GameObject.Find("TapMessage").SetActive(false);   // the parlor's message; the menu shows its own info

        // Menu canvas in front of the player: info line, quit button, the data carrier, the loading cursor.
        GameObject canvas = SceneKit.Obj("MenuCanvas", null, new Vector3(0, 1.6f, 1.5f));
        // Canvas children are stacked by their local y: title 0.6, info 0.45, warning 0.35, quit
        // 0.25. With the canvas at y 1.6, the info line sits at 2.05 m.
        var info = SceneKit.Text<TextMeshProUGUI>("InfoText", canvas.transform, new Vector3(0, 0.45f, 0));
        GameObject carrier = SceneKit.Obj("DataCarrier", canvas.transform, new Vector3(0, -0.7f, 0.2f));
        SceneKit.Visual(carrier);
        GameObject cursor = SceneKit.Obj("LoadingCursor", canvas.transform, new Vector3(0, 0, 0.3f));
        SceneKit.Visual(cursor);
        SceneKit.Add<OVRWaitCursor>(cursor);
        var title = SceneKit.UiText("Title", canvas.transform, new Vector3(0, 0.6f, 0));
        SceneKit.Add<TextMessage>(title.gameObject, ("startingText", "Stereoscope"));
        // The director is added to the canvas itself. The open and close clips are bare assets
        // built by Asset, carrying only their names.
        var menu = SceneKit.Add<MenuCanvas>(canvas,
            ("dataCarrier", carrier), ("director", SceneKit.Add<PlayableDirector>(canvas)),
            ("openAnim", Asset<PlayableAsset>("MenuOpen")), ("closeAnim", Asset<PlayableAsset>("MenuClose")));
        var warning = SceneKit.Text<TextMeshProUGUI>("NetworkMessage", canvas.transform, new Vector3(0, 0.35f, 0));
        SceneKit.Add<NetworkMessage>(warning.gameObject);

        GameObject managerObject = SceneKit.Obj("FetchingManager");
        // Created before the quit button, whose click callback is this instance's Quit method.
        var manager = SceneKit.Add<FetchingManager>(managerObject);
        GameObject quit = SceneKit.Button("QuitButton", canvas.transform, new Vector3(0, 0.25f, 0), "Quit", manager.Quit).gameObject;

        // Shelves: pending (left), loading (middle), ready (right).
        GameObject shelves = SceneKit.Obj("Shelves", null, new Vector3(0, 1.2f, 1.3f));
        // The x offsets are relative to Shelves, so the three sit at world x -0.8, 0 and 0.8, 1.2
        // m high.
        Shelf pending = BuildShelf("PendingShelf", shelves.transform, -0.8f, "Available collections");
        Shelf loading = BuildShelf("LoadingShelf", shelves.transform, 0f, "Downloading");
        Shelf ready = BuildShelf("ReadyShelf", shelves.transform, 0.8f, "Ready to view");
        SceneKit.Add<ShelvesGroup>(shelves, ("pendingshelf", pending), ("loadingShelf", loading), ("readyShelf", ready));

        // The book prefab: kept under an inactive holder, so it never runs itself; its copies do.
        GameObject prefabs = SceneKit.Obj("Prefabs");
        prefabs.SetActive(false);
        // The book's local position (0, 1, 1) is relative to the holder, which sits at the origin.
        GameObject book = BuildBook(prefabs.transform);

        // These assignments come after the objects they refer to are built. The texture provider
        // is the one Runner.Setup created, and it is null if Setup has not run.
        SceneKit.Set(manager, "infoDisplayer", info);
        SceneKit.Set(manager, "menuDisplayer", menu);
        SceneKit.Set(manager, "bookPrototype", book);
        SceneKit.Set(manager, "quitButton", quit);
        SceneKit.Set(manager, "textureProvider", Runner.TextureProvider);

        // Options, low on the left: mobile data, skip tutorial, cache size and cleaning.
        GameObject options = SceneKit.Obj("Options", null, new Vector3(-0.6f, 0.9f, 1.1f));
        Checkbox mobile = BuildCheckbox("MobileDataCheckbox", options.transform, new Vector3(0, 0.2f, 0), "Don't use mobile data");
        // The lambda captures the checkbox, so the manager receives the exact control that was
        // clicked.
        mobile.onClick.AddListener(() => manager.NetworkChecked(mobile));
        Checkbox skip = BuildCheckbox("SkipTutorialCheckbox", options.transform, new Vector3(0, 0.05f, 0), "Skip tutorial");
        SceneKit.Add<IntroSequenceToggle>(skip.gameObject, ("toggle", skip));
        var size = SceneKit.Text<TextMeshProUGUI>("CacheSize", options.transform, new Vector3(0, -0.1f, 0));
        // The cache logic lives on its own child object. The clean button below calls into this
        // instance, so it must exist first.
        var cache = SceneKit.Add<CacheInfo>(SceneKit.Obj("CacheInfo", options.transform), ("cacheSizeLabel", size));
        SceneKit.Button("CleanCacheButton", options.transform, new Vector3(0, -0.2f, 0), "Clean cache", cache.CleanCache);

        // Log lines; kept across scenes (a later scene's HUD gives way to it).
        GameObject hud = SceneKit.Obj("HUD", null, new Vector3(0.8f, 2.1f, 1.5f));
        // The parlor builds a HUD from the same three components, each added in the same order.
        SceneKit.Add<UnityEngine.UI.Text>(hud);
        SceneKit.Add<HUD>(hud);
        SceneKit.Add<Immortalize>(hud);
    }

    /// <summary>
    /// Every call makes a new, separate instance; only its name is set.
    /// </summary>
    static T Asset<T>(string name) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    /// <summary>
    /// Each shelf holds two books per row in 0.3 × 0.4 slots. The same string is both the title's
    /// starting text and the shelf's defaultTitle.
    /// </summary>
    static Shelf BuildShelf(string name, Transform parent, float x, string defaultTitle)
    {
        GameObject go = SceneKit.Obj(name, parent, new Vector3(x, 0, 0));
        var title = SceneKit.Text<TextMeshProUGUI>("Title", go.transform, new Vector3(0, 0.35f, 0), defaultTitle);
        return SceneKit.Add<Shelf>(go, ("maxItemsPerRow", 2), ("itemSize", new Vector2(0.3f, 0.4f)),
            ("title", title), ("defaultTitle", defaultTitle));
    }

    /// <summary>
    /// Builds the prototype that the FetchingManager receives as bookPrototype. Its layout, with
    /// the stack 5 cm behind and the cover 3.5 cm in front, mirrors the desk book in the parlor.
    /// The title and counter go in as one-element arrays, which Runner.Show reads back.
    /// </summary>
    static GameObject BuildBook(Transform parent)
    {
        GameObject book = SceneKit.Obj("Book", parent, new Vector3(0, 1.0f, 1.0f));
        // Child 0 is the body the pointer hits: a click goes to the book, pointing at it highlights it.
        GameObject body = SceneKit.Obj("Body", book.transform);
        SceneKit.Visual(body);
        // The pointer hits a 20 × 30 × 6 cm box.
        SceneKit.Interactable(body, new Vector3(0.2f, 0.3f, 0.06f));

        GameObject stack = SceneKit.Obj("SlidesStack", book.transform, new Vector3(0, 0, -0.05f));
        SceneKit.Visual(stack);
        GameObject stackFront = SceneKit.Obj("StackFront", stack.transform, new Vector3(0, 0, 0.5f));
        GameObject front = SceneKit.Obj("FrontCard", book.transform);
        SceneKit.Visual(front);
        GameObject cover = SceneKit.Obj("Cover", book.transform, new Vector3(0, 0, 0.035f));
        SceneKit.Visual(cover);
        // manualUpdate is set to true here.
        var presenter = SceneKit.Add<StereoImagePresenter>(cover, ("manualUpdate", true), ("imageType", StereoImagePresenter.StereoImageType.FullFront));
        var titleText = SceneKit.Text<TextMeshPro>("Title", book.transform, new Vector3(0, 0.1f, 0.04f));
        var counter = SceneKit.Text<TextMeshPro>("Counter", book.transform, new Vector3(0, -0.12f, 0.04f));

        // The handler is added before CollectionBook, and the click and highlight wiring below
        // targets the handler.
        var handler = SceneKit.Add<CardCollectionSKUInterface>(book);
        SceneKit.Add<CollectionBook>(book, ("titleDisplays", new[] { titleText }), ("counterDisplays", new[] { counter }),
            ("slidesStack", stack.transform), ("stackFront", stackFront.transform), ("frontCard", front.transform), ("presenter", presenter));
        SceneKit.Add<Animator>(book);
        SceneKit.Add<ReticleIcon>(book, ("onIcon", SceneKit.Texture("DownloadIcon")), ("offIcon", SceneKit.Texture("OpenIcon")),
            ("altIcon", SceneKit.Texture("CancelIcon")));

        // The cast gives the static method a concrete delegate type, and Bind pairs it with the
        // handler. That way each trigger's callback takes only the event data, and highlighting
        // ignores it.
        SceneKit.Tractor(body, handler.Clicked);
        SceneKit.Trigger(body, EventTriggerType.PointerEnter, SceneKit.Bind<UnityEngine.Events.UnityAction<BaseEventData>>(handler, (System.Action<CardCollectionSKUInterface, BaseEventData>)HighlightOn));
        SceneKit.Trigger(body, EventTriggerType.PointerExit, SceneKit.Bind<UnityEngine.Events.UnityAction<BaseEventData>>(handler, (System.Action<CardCollectionSKUInterface, BaseEventData>)HighlightOff));
        return book;
    }

    static void HighlightOn(CardCollectionSKUInterface book, BaseEventData data) { book.Highlight(true); }
    static void HighlightOff(CardCollectionSKUInterface book, BaseEventData data) { book.Highlight(false); }

    /// <summary>
    /// Builds a checkbox with an 8 × 8 × 2 cm hit box and its label 0.3 m to the right. Only the
    /// background image is handed to the Checkbox; the Checkmark child's image is not.
    /// </summary>
    static Checkbox BuildCheckbox(string name, Transform parent, Vector3 localPosition, string label)
    {
        GameObject go = SceneKit.Obj(name, parent, localPosition);
        SceneKit.Interactable(go, new Vector3(0.08f, 0.08f, 0.02f));
        var background = go.AddComponent<UnityEngine.UI.Image>();
        SceneKit.Obj("Checkmark", go.transform).AddComponent<UnityEngine.UI.Image>();
        SceneKit.Text<TextMeshProUGUI>("Label", go.transform, new Vector3(0.3f, 0, 0), label);
        SceneKit.Add<ReticleIcon>(go, ("onIcon", SceneKit.Texture("CheckedIcon")), ("offIcon", SceneKit.Texture("UncheckedIcon")));
        return SceneKit.Add<Checkbox>(go, ("image", background));
    }
}
