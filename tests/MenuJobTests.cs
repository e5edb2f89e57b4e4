/*
 * Drives the menu scene through a Runner from the shared test kit, checking each behaviour by
 * reading the scene graph, the log and the cache folder after simulated frames. Menu builds a
 * runner and can swap the streaming-assets list for one written into a bundle folder; Show
 * captures only the log text that one "show" command appends, and Line picks a single line out of
 * it. Book finds a collection by its TextMeshPro title and treats the title's parent as the book,
 * and ShelfOf names that book's parent. Tests wait with Until or "wait N" commands, so timings
 * depend on FrameTime, which is 0.05 s unless a test changes it.
 */
using System.IO;
using System.Linq;
using RalsaVik.DataRetrieving;
using RalsaVik.ObjectDisplay;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The menu scene's jobs (M1..M10 of JOBS.md), run through the example's scenes and command runner.</summary>
public class MenuJobTests : TestKit
{
    /// <summary>
    /// The files the harbour collection's download must leave in the cache; M5 and M7 check each
    /// one once the book reaches the ready shelf.
    /// </summary>
    static readonly string[] HarbourFiles = { "harbour.png", "harbour.ogg", "harbour_map0.png", "harbour_map1.png", "harbour_map2.png",
        "harbour_map3.png", "lighthouse.png" };
    /// <summary>
    /// The railway collection's files; M5 checks each is cached when Mountain Railways becomes
    /// ready.
    /// </summary>
    static readonly string[] RailwayFiles = { "railway.png", "railway.ogg", "railway_map0.png", "railway_map1.png", "railway_map2.png",
        "railway_map3.png", "viaduct.png", "viaduct.ogg" };

    /// <summary>
    /// Read once, when the class is initialised, from the example's own Resources folder, so tests
    /// can take, insert or drop names from the real list.
    /// </summary>
    static readonly string[] Listed = File.ReadAllLines(Path.Combine(DataPath, "Resources", "streamingAssetsList.txt"));

    /// <summary>The menu, by default behind the licence check; a <paramref name="list"/> replaces streamingAssetsList.txt.</summary>
    Runner Menu(bool behindLicence = true, System.Collections.Generic.IEnumerable<string> list = null)
    {
        // Unless behindLicence is false, BehindLicence is called before the runner starts; M1 is
        // the only test that passes false.
        if (behindLicence) BehindLicence();
        Runner runner = StartRunner();
        // With 0.05 s per simulated frame, "wait 1" runs about 20 frames.
        runner.FrameTime = 0.05f;
        if (list != null)
        {
            // The streaming-assets address is fixed from dataPath on first use: on Assets/, before dataPath
            // points at a bundle holding only the list.
            Assert.Contains(DataPath, Cacher.STREAMINGASSETS_PREFIX);
            // Only the list is written to the bundle folder under RunFolder; the streaming files
            // themselves are still found through the prefix fixed earlier.
            EngineHost.DataPath = Path.Combine(RunFolder, "bundle");
            Directory.CreateDirectory(Path.Combine(EngineHost.DataPath, "Resources"));
            File.WriteAllLines(Path.Combine(EngineHost.DataPath, "Resources", "streamingAssetsList.txt"), list);
        }
        // LoadMenu comes after the list is written, so the menu reads the replacement.
        runner.LoadMenu();
        return runner;
    }

    /// <summary>What `show` prints now.</summary>
    string Show(Runner runner)
    {
        // The log's length is taken before the command so the returned text holds only what this
        // "show" printed. For example, if the log held 500 characters, Substring(500) returns just
        // the new output.
        int from = Log.GetStringBuilder().Length;
        runner.Execute("show");
        return Log.ToString().Substring(from);
    }

    /// <summary>The line `show` prints that starts with <paramref name="key"/> (e.g. "ReadyShelf:", "kSkipTutorial =").</summary>
    static string Line(string shown, string key)
    {
        // Lines are trimmed before matching, so indented output still matches. A missing key gives
        // "" rather than null, which lets M7 compare the absent message line with "".
        return shown.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(key)) ?? "";
    }

    static string Text(string name) { return GameObject.Find(name).GetComponent<TMP_Text>().text; }

    static GameObject Book(string title)
    {
        // FirstOrDefault gives null when no title matches, which M1 relies on to assert that no
        // book exists; if two books share a title, the first one found wins.
        return Object.FindObjectsOfType<TextMeshPro>().Where(t => t.text == title).Select(t => t.transform.parent.gameObject).FirstOrDefault();
    }

    /// <summary>The shelf a book sits on (its parent, once it slid in).</summary>
    static string ShelfOf(string title)
    {
        // The null-conditional keeps a missing book from throwing; ShelfOf then yields null, which
        // never equals a shelf name in Settle or Until.
        Transform parent = Book(title)?.transform.parent;
        return parent == null ? null : parent.name;
    }

    /// <summary>Waits until the books sit on <paramref name="shelf"/>, slid into their slots (3 s after the reparenting).</summary>
    static void Settle(Runner runner, string shelf, params string[] titles)
    {
        // Allows up to 5 s for every title to be reparented, and fails the test if any one is
        // still elsewhere.
        Assert.True(Until(() => titles.All(t => ShelfOf(t) == shelf), 5));
        runner.Execute("wait 3");
    }

    /// <summary>
    /// Find is checked before Text because Text would throw on a missing object.
    /// </summary>
    static bool MenuReady() { return GameObject.Find("InfoText") != null && Text("InfoText") == "Select a collection"; }

    [Fact]
    public void M1_Licence()
    {
        // Without the licence step the menu must show its message, offer Quit, and load nothing.
        Runner runner = Menu(behindLicence: false);
        runner.Execute("wait 1");
        string shown = Show(runner);
        Assert.Equal("MenuCanvas/InfoText: You need to access the app throught the Oculus Platform.", Line(shown, "MenuCanvas/InfoText:"));
        Assert.True(GameObject.Find("QuitButton").activeInHierarchy);
        Assert.Null(Book("Old Harbours"));
        // The cache folder may not exist at all; either an absent folder or an empty one passes.
        Assert.False(Directory.Exists(CacheFolder) && Directory.GetFiles(CacheFolder).Length > 0, "nothing is loaded");
        Assert.DoesNotContain("Checking local pre-cache...", Log.ToString());

        // Execute returns false when the command made the app quit, so false here, together with
        // QuitRequested, shows that Quit ends the app.
        Assert.False(runner.Execute("click Quit"));
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void M2_PreCache()
    {
        // A missing name between the others; a cached file.
        Directory.CreateDirectory(CacheFolder);
        // A file already in the cache must not be overwritten by the pre-cache copy; its "kept"
        // content is checked below.
        File.WriteAllText(Path.Combine(CacheFolder, "tut_gaze1.png"), "kept");
        // The list becomes the first name, an empty line, "missing.png", then the rest. The
        // missing name must be reported without stopping the load.
        Menu(list: Listed.Take(1).Concat(new[] { "", "missing.png" }).Concat(Listed.Skip(1)));
        Assert.True(Until(MenuReady, 3));

        Assert.Contains("missing.png not found in streaming assets", Log.ToString());
        Assert.False(Cached("missing.png"));
        Assert.Equal("kept", File.ReadAllText(Path.Combine(CacheFolder, "tut_gaze1.png")));
        // Every other non-empty listed name must be copied byte for byte from StreamingAssets into
        // the cache.
        foreach (string name in Listed.Where(n => n.Length > 0 && n != "tut_gaze1.png"))
            Assert.Equal(File.ReadAllBytes(Path.Combine(DataPath, "StreamingAssets", name)), File.ReadAllBytes(Path.Combine(CacheFolder, name)));
    }

    [Fact]
    public void M3_Tutorials()
    {
        // First a bundle without the controller tutorial: it is reported and loading goes on.
        Runner runner = Menu(list: Listed.Where(n => n != "10_en_cont_tutorial.json"));
        Assert.True(Until(MenuReady, 3));
        Assert.Contains("Could not find tutorial!", Log.ToString());
        // The missing tutorial leaves its key null, while the gaze tutorial still loads with its
        // two cards.
        Assert.Null(CollectionsProvider.Instance[CollectionsProvider.TUTORIAL_KEY_CONT]);
        Assert.Equal(new[] { "Welcome", "Next Card" }, CollectionsProvider.Instance[CollectionsProvider.TUTORIAL_KEY_GAZE].Cards.Select(c => c.config.title));
        Assert.NotNull(Book("Old Harbours"));

        // With the full bundle both tutorials load.
        EngineHost.DataPath = DataPath;
        // DataPath was restored just above, so this reload reads the full list.
        runner.LoadMenu();
        Assert.True(Until(MenuReady, 3));
        Assert.Equal(2, CollectionsProvider.Instance[CollectionsProvider.TUTORIAL_KEY_CONT].Cards.Count);
        Assert.Equal(2, CollectionsProvider.Instance[CollectionsProvider.TUTORIAL_KEY_GAZE].Cards.Count);
    }

    [Fact]
    public void M4_CollectionList()
    {
        Runner runner = Menu();
        Assert.True(Until(MenuReady, 3));
        // The SKU list and both collection lists must be cached, because the offline start below
        // builds the books from them.
        foreach (string name in new[] { "10_en_SKUlist.json", "10_en_harbours.json", "10_en_railways.json" }) Assert.True(Cached(name), name);
        Assert.True(Until(() => ShelfOf("Old Harbours") == "ReadyShelf" && ShelfOf("Mountain Railways") == "ReadyShelf", 5));
        string shown = Show(runner);
        Assert.Equal("ReadyShelf: [Old Harbours] [2/2], [Mountain Railways] [2/2]", Line(shown, "ReadyShelf:"));

        // A later start without the network makes the books from the cached lists.
        runner.Execute("network none");
        // Clearing the singleton makes the reload rebuild the list rather than reuse the one in
        // memory; with the network off, it must come from the cached JSON.
        SKUList._instance = null;
        runner.LoadMenu();
        Assert.True(Until(MenuReady, 3));
        Assert.True(Until(() => ShelfOf("Old Harbours") == "ReadyShelf" && ShelfOf("Mountain Railways") == "ReadyShelf", 2));
        shown = Show(runner);
        Assert.Equal("ReadyShelf: [Old Harbours] [2/2], [Mountain Railways] [2/2]", Line(shown, "ReadyShelf:"));
        Assert.Equal("MenuCanvas/InfoText: Select a collection", Line(shown, "MenuCanvas/InfoText:"));
    }

    [Fact]
    public void M5_Download()
    {
        Runner runner = Menu();
        Assert.True(Until(MenuReady, 3));
        // Within a second of the menu being ready, one collection is downloading while the other
        // waits, which sets up the swap below.
        Assert.True(Until(() => ShelfOf("Old Harbours") == "LoadingShelf" && ShelfOf("Mountain Railways") == "PendingShelf", 1));

        // Cancel the running download, start the other one.
        runner.Execute("click Old Harbours");
        runner.Execute("click Mountain Railways");
        runner.Execute("wait 0.6");
        Assert.Equal("PendingShelf", ShelfOf("Old Harbours"));
        Assert.Equal("LoadingShelf", ShelfOf("Mountain Railways"));

        // Every counter text seen on each check is collected until the book is ready, so the test
        // can prove an intermediate "1/2" was shown and not only the final value.
        var counters = new System.Collections.Generic.HashSet<string>();
        TMP_Text counter = Book("Mountain Railways").transform.Find("Counter").GetComponent<TMP_Text>();
        Assert.True(Until(() => { counters.Add(counter.text); return ShelfOf("Mountain Railways") == "ReadyShelf"; }, 4));
        Assert.Contains("1/2", counters);
        Assert.Equal("2/2", counter.text);
        Assert.All(RailwayFiles, f => Assert.True(Cached(f), f));

        // The next collection needing cards follows by itself.
        Assert.True(Until(() => ShelfOf("Old Harbours") == "ReadyShelf", 4));
        Assert.All(HarbourFiles, f => Assert.True(Cached(f), f));
        // The ready shelf lists books in the order they arrived, so Mountain Railways comes first
        // here.
        Assert.Equal("ReadyShelf: [Mountain Railways] [2/2], [Old Harbours] [2/2]", Line(Show(runner), "ReadyShelf:"));
    }

    [Fact]
    public void M6_Launch()
    {
        Runner runner = Menu();
        Settle(runner, "ReadyShelf", "Old Harbours");
        GameObject other = Book("Mountain Railways");
        runner.Execute("click Old Harbours");
        runner.Execute("wait 0.6");
        Assert.False(other.activeSelf);
        // Right after the click, no DataCarrier object may exist yet.
        Assert.False(GameObject.Find("DataCarrier") != null, "the menu is in loading mode");
        Assert.Equal("Old Harbours", CollectionsProvider.Instance.selectedCollection.Title);

        // The parlor counts as loaded once a Stereoscope object exists; FetchingManager belongs to
        // the menu and must be gone by then.
        Assert.True(Until(() => GameObject.Find("Stereoscope") != null, 6));
        Assert.Null(GameObject.Find("FetchingManager"));
        Assert.Equal("Old Harbours", CollectionsProvider.Instance.selectedCollection.Title);
        // Every card that has narration must have its clip loaded by launch.
        Assert.All(CollectionsProvider.Instance.selectedCollection.Cards.Where(c => c.Narration != null), c => Assert.NotNull(c.Narration.Clip));
    }

    [Fact]
    public void M7_Network()
    {
        Runner runner = Menu();
        Assert.True(Until(() => ShelfOf("Old Harbours") == "LoadingShelf", 3));
        var warning = GameObject.Find("NetworkMessage").GetComponent<TextMeshProUGUI>();
        Assert.False(warning.enabled);
        // Mobile data starts out disallowed.
        Assert.False(Fetcher.AllowDataNetwork);

        // Offline: the warning shows and the download stops until the network is back, then resumes on its own.
        runner.Execute("network none");
        runner.Execute("wait 1.1");
        Assert.Equal("MenuCanvas/NetworkMessage: Can't connect to the Internet.", Line(Show(runner), "MenuCanvas/NetworkMessage:"));
        Assert.Equal("PendingShelf", ShelfOf("Old Harbours"));
        // The file count is noted so that two more seconds offline can be shown to add no files.
        int cached = Directory.GetFiles(CacheFolder).Length;
        runner.Execute("wait 2");
        Assert.Equal(cached, Directory.GetFiles(CacheFolder).Length);
        Assert.False(Cached("lighthouse.png"));

        runner.Execute("network lan");
        runner.Execute("wait 1.1");
        Assert.False(warning.enabled);
        // Once the warning is off, show prints no line for the message at all.
        Assert.Equal("", Line(Show(runner), "MenuCanvas/NetworkMessage:"));
        Assert.True(Until(() => ShelfOf("Old Harbours") == "ReadyShelf", 4));
        Assert.All(HarbourFiles, f => Assert.True(Cached(f), f));

        // Mobile data counts only once the "don't use mobile data" box is unticked.
        runner.Execute("network mobile");
        runner.Execute("wait 1.1");
        Assert.True(warning.enabled);
        // The first click allows mobile data and the warning clears after a wait; the second click
        // forbids it, and the warning returns at once.
        runner.Execute("click MobileDataCheckbox");
        Assert.True(Fetcher.AllowDataNetwork);
        runner.Execute("wait 1.1");
        Assert.False(warning.enabled);
        runner.Execute("click MobileDataCheckbox");
        Assert.False(Fetcher.AllowDataNetwork);
        Assert.True(warning.enabled);
    }

    [Fact]
    public void M8_Cache()
    {
        Runner runner = Menu();
        Assert.True(Until(MenuReady, 3));
        // The expected label includes the rich-text bold tag and two spaces, matching the scene's
        // format.
        Assert.Equal("Cache size:  <b>0MB", Text("CacheSize"));
        // 3 << 20 is 3 × 1,048,576 bytes, which the label rounds to 3MB.
        File.WriteAllBytes(Path.Combine(CacheFolder, "big.bin"), new byte[3 << 20]);
        // Coarser frames let "wait 10" cover ten seconds in 40 frames, long enough for the size
        // label to refresh and for harbour.png to download.
        runner.FrameTime = 0.25f;
        runner.Execute("wait 10");
        Assert.Equal("Cache size:  <b>3MB", Text("CacheSize"));
        Assert.True(Cached("harbour.png"));

        runner.FrameTime = 0.05f;
        // The log position is marked so that only output after the click is searched for the
        // restart message.
        int from = Log.GetStringBuilder().Length;
        runner.Execute("click Clean cache");
        Assert.False(Cached("big.bin"));
        Assert.False(Cached("harbour.png"));
        Assert.Contains("Checking local pre-cache...", Log.ToString().Substring(from));

        // The menu loads again from the start: pre-cache, tutorials, the list and its books.
        Assert.True(Until(MenuReady, 3));
        Assert.True(Cached("10_en_tutorial.json"));
        // After the clean, exactly the two books are active again.
        Assert.Equal(2, Object.FindObjectsOfType<CardCollectionSKUInterface>().Count(b => b.gameObject.activeInHierarchy));
        Assert.True(Until(() => Cached("harbour.png"), 3));
    }

    [Fact]
    public void M9_Highlight()
    {
        Runner runner = Menu();
        Settle(runner, "ReadyShelf", "Old Harbours", "Mountain Railways");
        GameObject book = Book("Mountain Railways");
        // This is the baseline z. Looking at the book must move it 0.05 forward in local z, and
        // looking away must bring it back, checked to three decimals.
        float z = book.transform.localPosition.z;

        LookAt(book.GetComponentInChildren<Collider>().transform.position);
        runner.Execute("wait 0.3");
        Assert.Equal("Shelves/ReadyShelf/Title: Mountain Railways", Line(Show(runner), "Shelves/ReadyShelf/Title:"));
        Assert.Equal(z + 0.05f, book.transform.localPosition.z, 3);

        // A point a metre above the camera hits no book, so the title falls back to the shelf's
        // own text.
        LookAt(SceneKit.Camera.transform.position + Vector3.up);
        runner.Execute("wait 0.3");
        Assert.Equal("Shelves/ReadyShelf/Title: Ready to view", Line(Show(runner), "Shelves/ReadyShelf/Title:"));
        Assert.Equal(z, book.transform.localPosition.z, 3);

        // A book that left the loading shelf while sliding in is highlighted by the ready shelf alone.
        LookAt(Book("Old Harbours").GetComponentInChildren<Collider>().transform.position);
        runner.Execute("wait 0.3");
        string shown = Show(runner);
        Assert.Equal("Shelves/ReadyShelf/Title: Old Harbours", Line(shown, "Shelves/ReadyShelf/Title:"));
        Assert.Equal("Shelves/LoadingShelf/Title: Downloading", Line(shown, "Shelves/LoadingShelf/Title:"));
    }

    /// <summary>Turns the head and the hand pointer to a point, as the user looking at it.</summary>
    static void LookAt(Vector3 point)
    {
        // The camera always turns. The pointer turns only when GvrPointerInputModule has one.
        SceneKit.Camera.transform.LookAt(point);
        GvrBasePointer pointer = GvrPointerInputModule.Pointer;
        if (pointer != null) pointer.PointerTransform.LookAt(point);
    }

    [Fact]
    public void M10_SkipTutorial()
    {
        Runner runner = Menu();
        // After 0.2 s the checkmark must be off, so skipping starts unset in a fresh run.
        runner.Execute("wait 0.2");
        Assert.False(GameObject.Find("SkipTutorialCheckbox/Checkmark").GetComponent<UnityEngine.UI.Image>().enabled);
        runner.Execute("click SkipTutorialCheckbox");
        // Each toggle writes the preference at once, and the PlayerPrefs file in RunFolder must
        // then contain the key.
        Assert.Equal("kSkipTutorial = 1", Line(Show(runner), "kSkipTutorial ="));
        Assert.Contains("kSkipTutorial", File.ReadAllText(Path.Combine(RunFolder, "PlayerPrefs.json")));
        runner.Execute("click SkipTutorialCheckbox");
        Assert.Equal("kSkipTutorial = 0", Line(Show(runner), "kSkipTutorial ="));
        // IntroSequencer.skipTutorial follows the toggle: off after the second click, on again
        // after the third.
        Assert.False(IntroSequencer.skipTutorial);
        runner.Execute("click SkipTutorialCheckbox");
        Assert.True(IntroSequencer.skipTutorial);

        // Skipped, the parlor shows the selected collection at once instead of the tutorial.
        Settle(runner, "ReadyShelf", "Old Harbours");
        runner.Execute("click Old Harbours");
        Assert.True(Until(() => GameObject.Find("Stereoscope") != null, 6));
        runner.Execute("wait 0.5");
        string shown = Show(runner);
        // With the tutorial skipped, the stereoscope's first card comes from the collection and
        // not from a tutorial.
        Assert.Equal("Stereoscope/LeftDisplay: Old Harbour", Line(shown, "Stereoscope/LeftDisplay:"));
        Assert.Equal("DeskBook/Title: Old Harbours", Line(shown, "DeskBook/Title:"));
        Assert.Equal("kSkipTutorial = 1", Line(shown, "kSkipTutorial ="));
    }
}
