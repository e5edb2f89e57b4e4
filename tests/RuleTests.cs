using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALNELIA.Rope;
using RalsaVik.CustomReticle;
using RalsaVik.DataRetrieving;
using RalsaVik.ObjectsDisplay;
using RalsaVik.UISystem;
using RalsaVik.Viewer;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths the jobs rest on, each group through src/'s own classes.</summary>
public class RuleTests : TestKit
{
    const string CardPng = "assets.example/cards/harbour.png";

    static Card.jsonConfig Config(string image, string audio = null, double lat = 0, double lon = 0, int zoom = 0)
    {
        return new Card.jsonConfig
        {
            title = Path.GetFileNameWithoutExtension(image), imgLink = "http://assets.example/cards/" + image,
            audioLink = audio == null ? null : "http://assets.example/audio/" + audio, mapLat = lat, mapLong = lon, mapZoom = zoom,
        };
    }

    /// <summary>A collection of bare cards (image only) named x.png; those in <paramref name="cached"/> are on disk.</summary>
    static CardsCollection Collection(string title, string names, string cached)
    {
        var collection = new CardsCollection(title);
        collection.LoadCardsData(names.Select(n => Config(n + ".png")).ToArray());
        foreach (char n in cached) Cache(n + ".png", CardPng);
        foreach (Card c in collection.Cards) c.UpdateAvailability();
        return collection;
    }

    static string[] Titles(CardsCollection c) { return c.Cards.Select(card => card.title).ToArray(); }

    static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual); }

    // ---- viewer

    static StereoDisplay Stereoscope()
    {
        StereoDisplay display = null;
        Scene(() =>
        {
            new GameObject("Room").tag = "ExcludedFromPreview";
            var eye = new GameObject("Eye");
            eye.tag = "MainCamera";
            eye.AddComponent<Camera>();
            var fade = new GameObject("Fade");
            fade.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Oculus/Fade"));
            var chair = new GameObject("Chair");
            chair.SetActive(false);
            var scope = new GameObject("Stereoscope");
            scope.AddComponent<BoxCollider>();
            scope.AddComponent<ReticleIcon>();
            display = scope.AddComponent<StereoDisplay>();
            SceneKit.Set(display, "chair", chair.AddComponent<Chair>());
            display.presenters = new StereoImagePresenter[0];
            display.fader = fade.AddComponent<ScreenFade>();
            display.farAnchor = new GameObject("Far").transform;
            display.nearAnchor = new GameObject("Near").transform;
            display.verticalPositionWrapper = new GameObject("Wrapper").transform;
            display.standingCameraAnchor = new GameObject("Standing").transform;
            display.seatedCameraAnchor = new GameObject("Seated").transform;
            display.leftDisplay = new GameObject("Left");
            display.rightDisplay = new GameObject("Right");
            display.centreDisplay = new GameObject("Centre");
            display.tapMessage = new GameObject("Tap");
        });
        ScriptableObject.CreateInstance<SmoothTextureProvider>();
        Frames(0.1f);
        return display;
    }

    [Fact]
    public void StereoDisplay_AdjustTexture_WrapsSkipsAndFinishes()
    {
        StereoDisplay display = Stereoscope();
        CardsCollection tour = Collection("Old Tour", "abcd", cached: "acd");
        var shown = new List<string>();
        int finished = 0;
        display.OnCardPresented += c => shown.Add(c == null ? null : c.title);
        display.OnCollectionFinished += (d, c) => finished++;
        System.Action<int> step = offset => { display.AdjustTexture(offset); Assert.True(Until(() => display.canAdvance)); };

        display.SetCollection(tour, 0);
        Assert.True(Until(() => display.canAdvance));
        display.AdjustTexture(1);            // b is not cached: c
        display.AdjustTexture(1);            // dropped while c loads
        Assert.True(Until(() => display.canAdvance));
        step(1);                             // d
        step(1);                             // wraps to a
        step(-1);                            // wraps back to d
        Assert.Equal(new[] { "a", "c", "d", "a", "d" }, shown);
        // The index saved is the one of the card shown last (d's); resuming starts there.
        Assert.Equal(3, PlayerPrefs.GetInt("lastIndexoldtour"));
        display.SetCollection(tour);
        Assert.Equal("d", display.ActiveCard.title);

        // A collection that does not cycle stops at both ends; only running past the last card finishes it.
        Assert.True(Until(() => display.canAdvance));
        tour.CanCycle = false;
        step(1);
        Assert.Equal(1, finished);
        Assert.Equal("d", display.ActiveCard.title);
        display.SetCollection(tour, 0);
        Assert.True(Until(() => display.canAdvance));
        step(-1);
        Assert.Equal(1, finished);

        // With no card available a reload at index 0 goes round once and stays on the last card.
        display.SetCollection(Collection("Lost", "xy", cached: ""), 0);
        Assert.Equal("y", shown.Last());

        display.SetCollection(new CardsCollection("Empty"), 0);
        Assert.Null(shown.Last());
    }

    [Fact]
    public void CardsCollection_LoadImageRange_LoadsTheWindowAndUnloadsTheRest()
    {
        ScriptableObject.CreateInstance<SmoothTextureProvider>();
        CardsCollection row = Collection("Row", "01234", cached: "01234");
        Card narrated = row.Cards[3];
        row.Cards[3] = new Card(Config("3.png", "harbour.ogg"));
        Cache("harbour.ogg", "assets.example/audio/harbour.ogg");
        row.Cards[3].UpdateAvailability();
        System.Func<string> loaded = () => string.Concat(row.Cards.Select(c => c.StereoImage.RawTex != null ? "L" : "-"));
        int done = 0;

        row.LoadImageRange(0, 1, () => done++);       // wraps: 4, 0, 1
        Assert.True(Until(() => done == 1));
        Assert.Equal("LL--L", loaded());
        row.LoadImageRange(2, 1, () => done++);
        Assert.True(Until(() => done == 2));
        Assert.Equal("-LLL-", loaded());
        Assert.Equal(ContentAvailability.Cached, row.Cards[0].StereoImage.Availability);
        Assert.NotNull(row.Cards[3].Narration.Clip);

        // Leaving the window keeps a loaded narration; only UnloadAll lets it go.
        row.LoadImageRange(0, 1, () => done++);
        Assert.True(Until(() => done == 3));
        Assert.Equal("LL--L", loaded());
        Assert.NotNull(row.Cards[3].Narration.Clip);
        row.UnloadAll();
        Assert.Equal("-----", loaded());
        Assert.Null(row.Cards[3].Narration.Clip);
        Assert.Equal(ContentAvailability.Cached, row.Cards[3].Narration.Availability);
    }

    [Fact]
    public void CardsCollection_PreLoadAll_ReachesTheEndPastCardsWithoutNarration()
    {
        var album = new CardsCollection("Album");
        album.LoadCardsData(new[] { Config("a.png", "harbour.ogg"), Config("b.png"), Config("c.png", "viaduct.ogg") });
        foreach (string f in new[] { "a.png", "b.png", "c.png" }) Cache(f, CardPng);
        Cache("harbour.ogg", "assets.example/audio/harbour.ogg");
        Cache("viaduct.ogg", "assets.example/audio/viaduct.ogg");
        foreach (Card c in album.Cards) c.UpdateAvailability();
        bool done = false;

        album.PreLoadAll(() => done = true);

        Assert.True(Until(() => done, 2f), "PreLoadAll never completed");
        Assert.NotNull(album.Cards[2].Narration.Clip);
    }

    // ---- card media

    [Fact]
    public void Card_AvailabilityAndProgress_CountEachMedia()
    {
        var card = new Card(Config("harbour.png", "harbour.ogg", 50.37139, -4.15009, 15));
        Assert.NotNull(card.Narration);
        Assert.NotNull(card.Map);
        // A coordinate of 0 on either axis means no map; a card without media counts them as complete.
        Assert.Null(new Card(Config("x.png", lat: 0, lon: 10, zoom: 2)).Map);
        Assert.Null(new Card(Config("x.png", lat: 10, lon: 0, zoom: 2)).Map);
        Assert.Equal(2 / 3f, new Card(Config("x.png")).Progress(), 5);
        Assert.Equal(0f, card.Progress());

        Cache("harbour.png", CardPng);
        Cache("harbour.ogg", "assets.example/audio/harbour.ogg");
        Cache("harbour_map0.png", "assets.vrviewer.example/maps/harbour_map0.png");
        Cache("harbour_map1.png", "assets.vrviewer.example/maps/harbour_map1.png");
        card.UpdateAvailability();
        // The map is as far as its least slice: two of four cached is half done but still missing.
        Assert.Equal(0.5f, card.Map.Progress());
        Assert.Equal(ContentAvailability.Missing, card.Map.Availability);
        Assert.False(card.IsAvailable());
        Assert.Equal(2.5f / 3, card.Progress(), 5);

        Cache("harbour_map2.png", "assets.vrviewer.example/maps/harbour_map2.png");
        Cache("harbour_map3.png", "assets.vrviewer.example/maps/harbour_map3.png");
        card.UpdateAvailability();
        Assert.True(card.IsAvailable());
        Assert.Equal(1f, card.Progress());

        // Caching what is already on disk reports at once, without a request.
        int reported = 0;
        card.Load(false, c => reported++);
        Assert.Equal(1, reported);
        Assert.DoesNotContain("looking for", Log.ToString());
    }

    [Fact]
    public void CardMedia_Load_CachesFromTheServerOrFails()
    {
        // Loaded into memory from the server, media stay Assigned; a load asked for meanwhile is called back with
        // the running one; a tile fetched only to the cache is Cached.
        ScriptableObject.CreateInstance<SmoothTextureProvider>();
        var light = new CardImage(Config("lighthouse.png"));
        var voice = new CardAudio(Config("r.png", "railway.ogg"));
        CardMapSlice tile = new Card(Config("harbour.png", lat: 50.37139, lon: -4.15009, zoom: 15)).Map.MapSlices[1];
        int done = 0;
        light.Load(true, i => done++);
        light.Load(true, i => done++);
        voice.Load(true, a => done++);
        voice.Load(true, a => done++);
        tile.Load(false, s => done++);
        tile.Load(true, s => done++);
        Assert.True(Until(() => done == 6));
        Assert.Equal(ContentAvailability.Assigned, light.Availability);
        Assert.Equal(ContentAvailability.Assigned, voice.Availability);
        Assert.Equal(ContentAvailability.Cached, tile.Availability);

        var harbour = new Card(Config("harbour.png", "harbour.ogg", 50.37139, -4.15009, 15));
        var railway = new Card(Config("railway.png", lat: 46.55508, lon: 7.98157, zoom: 14));
        int reported = 0;
        harbour.Load(false, c => reported++);
        Assert.Equal(ContentAvailability.Downloading, harbour.StereoImage.Availability);
        railway.Load(false, c => reported++);
        Assert.True(Until(() => reported == 2));
        // The harbour's slices come from the assets server; the railway's are not there, so Mapbox tiles stand in.
        string[] files = { "harbour.png", "harbour.ogg", "harbour_map0.png", "harbour_map3.png", "railway.png", "railway_map0.png", "railway_map3.png" };
        Assert.All(files, f => Assert.True(Cached(f), f));
        Assert.True(harbour.IsAvailable() && railway.IsAvailable());
        Assert.Null(harbour.StereoImage.RawTex);
        Assert.Equal(File.ReadAllBytes(Path.Combine(WebRoot, "api.mapbox.example/styles/example-user/MAPBOX_STYLE_ID/14/8554/5791.png")),
            File.ReadAllBytes(Path.Combine(CacheFolder, "railway_map0.png")));

        // Missing on the server: Failed, and the callback still comes.
        var lost = new CardImage(Config("nowhere.png"));
        lost.Load(false, i => reported++);
        Assert.True(Until(() => reported == 3));
        Assert.Equal(ContentAvailability.Failed, lost.Availability);
        Assert.False(Cached("nowhere.png"));

        // Offline with nothing cached: Failed at once, no request.
        EngineHost.Reachability = NetworkReachability.NotReachable;
        var narration = new CardAudio(Config("v.png", "viaduct.ogg"));
        narration.Load(true, a => reported++);
        Assert.Equal(4, reported);
        Assert.Equal(ContentAvailability.Failed, narration.Availability);

        // Loading into memory from the cache assigns the decoded clip.
        Cache("viaduct.ogg", "assets.example/audio/viaduct.ogg");
        narration = new CardAudio(Config("v.png", "viaduct.ogg"));
        narration.Load(true, a => reported++);
        Assert.True(Until(() => reported == 5));
        Assert.Equal(ContentAvailability.Assigned, narration.Availability);
        Assert.True(narration.Clip.length > 0);
    }

    [Fact]
    public void Card_Load_EndsOnAFailedMediaAndALaterLoadTriesItAgain()
    {
        // Offline, the image fails at once: the load ends there and reports the card once, not available.
        EngineHost.Reachability = NetworkReachability.NotReachable;
        var card = new Card(Config("harbour.png", "harbour.ogg"));
        var reports = new List<bool>();
        card.Load(false, c => reports.Add(c.IsAvailable()));
        Frames(0.5f);
        Assert.Equal(new[] { false }, reports);
        Assert.Equal(ContentAvailability.Failed, card.StereoImage.Availability);

        EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        card.Load(false, c => reports.Add(c.IsAvailable()));
        Assert.True(Until(() => reports.Count == 2));
        Assert.True(reports[1] && Cached("harbour.png") && Cached("harbour.ogg"));
    }

    [Fact]
    public void CardMap_Envelope_TakesTheBlockAroundTheNearestCorner()
    {
        // Zoom 2 tile 2/2/1 spans longitudes 0..90 and latitudes 66.51..0; one point near each corner.
        var cases = new (double lat, double lon, string tiles)[]
        {
            (60, 10, "2/1/0 2/2/0 2/1/1 2/2/1"),   // north-west
            (5, 10, "2/1/1 2/2/1 2/1/2 2/2/2"),    // south-west
            (5, 80, "2/2/1 2/3/1 2/2/2 2/3/2"),    // south-east
            (60, 80, "2/2/0 2/3/0 2/2/1 2/3/1"),   // north-east
        };
        foreach (var (lat, lon, tiles) in cases)
        {
            CardMap map = new Card(Config("spot.jpg", lat: lat, lon: lon, zoom: 2)).Map;
            Assert.Equal(tiles, string.Join(" ", map.MapSlices.Select(s => s.MapTile.ToString())));
        }
        // The point's place in the tile, shifted by half a tile: 10/90 -> 0.611, (60-66.51)/-66.51 -> 0.598.
        Vector2 nw = new Card(Config("spot.jpg", lat: 60, lon: 10, zoom: 2)).Map.Displacement;
        Assert.Equal(0.6111f, nw.x, 3);
        Assert.Equal(0.5979f, nw.y, 3);
        Vector2 se = new Card(Config("spot.jpg", lat: 5, lon: 80, zoom: 2)).Map.Displacement;
        Assert.Equal(0.3889f, se.x, 3);
        Assert.Equal(0.4248f, se.y, 3);
        // Slices are named after the card image.
        CardMapSlice last = new Card(Config("spot.jpg", lat: 5, lon: 80, zoom: 2)).Map.MapSlices[3];
        Assert.Equal("spot_map3.png", last.CachedFile);
        Assert.Equal("https://assets.vrviewer.example/maps/spot_map3.png", last.CachedURL);
    }

    // ---- fetching

    [Fact]
    public void Fetcher_CanConnect_FollowsReachabilityAndTheDataSetting()
    {
        var reach = new[] { NetworkReachability.NotReachable, NetworkReachability.ReachableViaCarrierDataNetwork, NetworkReachability.ReachableViaLocalAreaNetwork };
        foreach (var (allow, expected) in new[] { (false, "--+"), (true, "-++") })
        {
            Fetcher.AllowDataNetwork = allow;
            Assert.Equal(expected, string.Concat(reach.Select(r => { EngineHost.Reachability = r; return Fetcher.CanConnect ? "+" : "-"; })));
        }

        // The setting raises the combined value, and only when that value changes: on Wi-Fi the setting raises nothing.
        var events = new List<bool>();
        Fetcher.OnCanConnectChanged += events.Add;
        EngineHost.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Fetcher.AllowDataNetwork = false;
        Fetcher.AllowDataNetwork = false;
        Fetcher.AllowDataNetwork = true;
        EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Fetcher.AllowDataNetwork = false;
        Assert.Equal(new[] { false, true }, events);

        // One routine however often it is started, and each change reported once, the setting's own included:
        // a download the setting stopped resumes when it allows mobile data again. Stopped, the routine is quiet.
        var harbours = new SKUDownloader("harbours", new CardsCollection("Old Harbours"), null);
        events.Clear();
        Fetcher.StartConnectionRoutine();
        Fetcher.StartConnectionRoutine();
        EngineHost.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Fetcher.AllowDataNetwork = true;
        Assert.True(Until(() => harbours.Collection.Cards.Count == 2));
        harbours.Download(true);
        Fetcher.AllowDataNetwork = false;
        Frames(1.5f, 0.1f);
        Fetcher.AllowDataNetwork = true;
        Assert.True(Until(() => harbours.IsReady()));
        EngineHost.Reachability = NetworkReachability.NotReachable;
        Frames(1.2f, 0.2f);
        Fetcher.StopConnectionRoutine();
        EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Frames(1.2f, 0.2f);
        Assert.Equal(new[] { false, true, false }, events);
    }

    [Fact]
    public void JSONFetcher_UrlsAndCacheNames_FollowVersionAndLanguage()
    {
        string got = null;
        int failed = 0;
        new JSONFetcher("SKUlist.json").DownloadJSON(t => got = t, () => failed++);
        Assert.True(Until(() => got != null));
        Assert.Contains("looking for http://assets.example/api/10/en/SKUlist.json", Log.ToString());
        Assert.Contains("\"HARB-01\"", got);

        var harbours = new JSONFetcher("harbours");
        harbours.TrySaveInCache("[\"Häfen & Quays\"]");
        Assert.True(Cached("10_en_harbours.json"));
        harbours.RetrieveJSONFromCache(t => got = t, () => failed++);
        Assert.True(Until(() => got == "[\"Häfen & Quays\"]"));

        // A version bump asks the new API path and no longer finds the old cached copy.
        JSONFetcher.JSON_VERSION = "11";
        harbours.DownloadJSON(t => got = t, () => failed++);
        harbours.RetrieveJSONFromCache(t => got = t, () => failed++);
        Assert.True(Until(() => failed == 2));
        Assert.Contains("looking for http://assets.example/api/11/en/harbours.json", Log.ToString());

        // Offline the download fails at once.
        EngineHost.Reachability = NetworkReachability.NotReachable;
        harbours.DownloadJSON(t => got = t, () => failed++);
        Assert.Equal(3, failed);
    }

    [Fact]
    public void CollectionFetcher_FetchCollectionData_ServerThenCacheAndOfflineWaits()
    {
        int ok = 0, failed = 0;
        var online = new CollectionFetcher("harbours", new CardsCollection("Old Harbours"));
        online.FetchCollectionData(() => ok++, () => failed++);
        Assert.True(Until(() => ok == 1));
        Assert.Equal(new[] { "Old Harbour", "Lighthouse Point" }, Titles(online.Collection));
        Assert.Equal(0, online.CachedCount);
        // What is cached is the wrapped form.
        string cached = File.ReadAllText(Path.Combine(CacheFolder, "10_en_harbours.json"));
        Assert.StartsWith("{ \"Items\" : [", cached);

        // No list on the server: the cached one serves.
        File.WriteAllText(Path.Combine(CacheFolder, "10_en_lights.json"), "{ \"Items\" : [{\"title\":\"Lighthouse Point\",\"imgLink\":\"http://assets.example/cards/lighthouse.png\"}] }");
        var fallback = new CollectionFetcher("lights", new CardsCollection("Lights"));
        fallback.FetchCollectionData(() => ok++, () => failed++);
        Assert.True(Until(() => ok == 2));
        Assert.Equal(new[] { "Lighthouse Point" }, Titles(fallback.Collection));

        // A list from the server that does not parse counts as none: the cached one serves.
        string api = Path.Combine(RunFolder, "web", "assets.example", "api", "10", "en");
        Directory.CreateDirectory(api);
        File.WriteAllText(Path.Combine(api, "harbours.json"), "<html>Busy</html>");
        EngineHost.WebRoot = Path.Combine(RunFolder, "web");
        int again = 0;
        online.FetchCollectionData(() => again++, () => failed++);
        Assert.True(Until(() => again == 1));
        Assert.Equal(new[] { "Old Harbour", "Lighthouse Point" }, Titles(online.Collection));
        EngineHost.WebRoot = WebRoot;

        // Offline: the cache only; nothing cached is a failure.
        EngineHost.Reachability = NetworkReachability.NotReachable;
        var offline = new CollectionFetcher("harbours", new CardsCollection("Old Harbours"));
        offline.FetchCollectionData(() => ok++, () => failed++);
        new CollectionFetcher("railways", new CardsCollection("Mountain Railways")).FetchCollectionData(() => ok++, () => failed++);
        Assert.True(Until(() => ok == 3 && failed == 1));
        Assert.Equal(2, offline.Collection.Cards.Count);

        // Downloading offline reports the cached count, then waits for permission.
        var counts = new List<int>();
        string error = null;
        offline.DownloadCards(counts.Add, () => ok++, e => error = e);
        Assert.Equal(new[] { 0 }, counts);
        Assert.Equal("waitingForPermission", error);

        // Everything cached completes at once, network or not.
        Cache("lighthouse.png", "assets.example/cards/lighthouse.png");
        var complete = new CollectionFetcher("lights", new CardsCollection("Lights"));
        complete.FetchCollectionData(() => ok++, () => failed++);
        Assert.True(Until(() => ok == 4));
        complete.DownloadCards(counts.Add, () => ok++, e => error = e);
        Assert.Equal(5, ok);
        Assert.Equal(new[] { 0, 1 }, counts);
        // Fetched again, the cards are counted afresh.
        complete.FetchCollectionData(() => ok++, () => failed++);
        Assert.True(Until(() => ok == 6));
        Assert.Equal(1, complete.CachedCount);
    }

    [Fact]
    public void CardsCollection_DownloadMissingCardContent_OneByOneUntilAborted()
    {
        var album = new CardsCollection("Album");
        album.LoadCardsData(new[] { Config("harbour.png"), Config("lighthouse.png"), Config("viaduct.png") });
        var progress = new List<string>();
        int complete = 0;

        Assert.True(album.DownloadMissingCardContent(c => progress.Add(c.title), () => complete++));
        Assert.False(album.DownloadMissingCardContent(null, null));
        Assert.True(Until(() => progress.Count == 1));
        Assert.Equal(new[] { "harbour" }, progress);
        Assert.False(Cached("lighthouse.png"));
        // The card already on its way still lands; the next one is not started.
        album.AbortDownload();
        Assert.True(Until(() => complete == 1));
        Assert.False(album.Downloading);
        Assert.Equal(new[] { "harbour", "lighthouse" }, progress);
        Assert.False(Cached("viaduct.png"));

        album.EliminateMissingImages();
        Assert.Equal(new[] { "harbour", "lighthouse" }, Titles(album));
        Assert.Equal(3, album.MaxCardCount);
    }

    [Fact]
    public void SKUList_GetList_NotifiesEachCallerOnceAndDownloadsOneByOne()
    {
        var first = new List<List<SKUDownloader>>();
        var second = new List<List<SKUDownloader>>();
        // Offline with nothing cached there is no list; the caller waits for a later call to load it.
        EngineHost.Reachability = NetworkReachability.NotReachable;
        SKUList.GetList(first.Add);
        Frames(0.2f);
        EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        SKUList.GetList(second.Add);
        Assert.Empty(first);
        Assert.True(Until(() => first.Count == 1));
        Assert.Single(second);
        List<SKUDownloader> list = first[0];
        Assert.Equal(new[] { "Old Harbours", "Mountain Railways" }, list.Select(s => s.Collection.Title));

        // The first collection downloads; the second starts when the first is ready.
        Assert.True(list[0].IsDownloading());
        Assert.False(list[1].IsDownloading());
        Assert.True(Until(() => list[0].IsReady()));
        Assert.True(list[1].IsDownloading());
        Assert.True(Until(() => list[1].IsReady() && !list[1].IsDownloading()));
        Assert.All(new[] { "lighthouse.png", "railway_map2.png", "viaduct.ogg" }, f => Assert.True(Cached(f), f));

        // A loaded list is handed out at once; after a cache clean it loads again, and earlier listeners stay quiet.
        var third = new List<List<SKUDownloader>>();
        SKUList.GetList(third.Add);
        Assert.Single(third);
        Cacher.CleanCache();
        SKUList.GetList(third.Add);
        Assert.True(Until(() => third.Count == 2));
        Assert.Single(first);
        Assert.Single(second);

        // A cache clean also drops the callers still waiting: the menu it restarts asks again.
        EngineHost.Reachability = NetworkReachability.NotReachable;
        Cacher.CleanCache();
        var waiting = new List<List<SKUDownloader>>();
        SKUList.GetList(waiting.Add);
        Frames(0.2f);
        Cacher.CleanCache();
        EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        SKUList.GetList(third.Add);
        Assert.True(Until(() => third.Count == 3));
        Assert.Empty(waiting);
    }

    [Fact]
    public void Cacher_CacheSizeAndClean_CountAndDeleteTheFiles()
    {
        Assert.Equal(0, Cacher.CacheSize());
        Cacher.WriteInCache("a.bin", new byte[10]);
        Cacher.WriteInCache("b.bin", new byte[5]);
        Assert.Equal(15, Cacher.CacheSize());
        Cacher.WriteInCache("a.bin", new byte[3], false);
        Assert.Equal(15, Cacher.CacheSize());
        Cacher.WriteInCache("a.bin", new byte[3]);
        Assert.Equal(8, Cacher.CacheSize());
        Directory.CreateDirectory(Path.Combine(CacheFolder, "sub"));
        File.WriteAllBytes(Path.Combine(CacheFolder, "sub", "c.bin"), new byte[7]);
        Assert.Equal(15, Cacher.CacheSize());

        // Cleaning deletes the top-level files only, then tells the listeners.
        int cleaned = 0;
        Cacher.OnCacheCleaned += () => cleaned++;
        Cacher.CleanCache();
        Assert.Equal(1, cleaned);
        Assert.False(Cacher.IsCached("a.bin"));
        Assert.Equal(7, Cacher.CacheSize());
    }

    // ---- pointers and objects

    [Fact]
    public void ReticleIcon_ToggleIcon_CyclesOnOffAndAlt()
    {
        Texture on = new Texture2D(1, 1), off = new Texture2D(1, 1), alt = new Texture2D(1, 1);
        ReticleIcon icon = null, offFirst = null;
        Scene(() =>
        {
            var fields = new (string, object)[] { ("onIcon", on), ("offIcon", off), ("altIcon", alt) };
            icon = SceneKit.Add<ReticleIcon>(new GameObject("Book"), fields);
            offFirst = SceneKit.Add<ReticleIcon>(new GameObject("Card"), fields.Append(("useOnIcon", (object)false)).ToArray());
        });
        Assert.Same(on, icon.Icon);
        Assert.Same(off, offFirst.Icon);
        var seen = new List<Texture>();
        icon.OnIconChanged += (p, t) => seen.Add(t);

        icon.ToggleIcon();
        icon.ToggleIcon();
        icon.ToggleIcon(ReticleIcon.ReticleMode.Loading);
        icon.ToggleIcon();           // from alt to on
        icon.ToggleIcon(-1);         // any other index is alt
        icon.ToggleIcon();
        icon.ToggleIcon(false);
        Assert.Equal(new[] { off, on, alt, on, alt, on, off }, seen);
    }

    [Fact]
    public void TractorSelector_Hold_TurnsAClickIntoADragWithAController()
    {
        TractorSelector selector = null;
        Scene(() => selector = SceneKit.Add<TractorSelector>(new GameObject("Telephone")));
        var events = new List<string>();
        selector.OnClick.AddListener(() => events.Add("click"));
        selector.OnDragStarted.AddListener(() => events.Add("drag"));
        selector.OnDragEnded.AddListener(() => events.Add("end"));
        System.Action<float> hold = seconds => { selector.OnPointerDown(null); Frames(seconds, 0.1f); selector.OnPointerUp(null); };

        hold(1f);                    // head gaze: never a drag
        selector.OnPointerClick(null);
        EngineHost.SetControllerState(GvrConnectionState.Connected);
        hold(0.5f);
        selector.OnPointerClick(null);
        Assert.Equal(new[] { "click", "click" }, events);

        events.Clear();
        selector.OnPointerDown(null);
        Frames(0.8f, 0.1f);
        Assert.Equal(new[] { "drag" }, events);
        selector.OnPointerUp(null);
        selector.OnPointerClick(null);       // the release's click ends the drag, it is no click
        Assert.Equal(new[] { "drag", "end" }, events);

        // Leaving during a hold cancels it.
        events.Clear();
        selector.OnPointerDown(null);
        Frames(0.3f, 0.1f);
        selector.OnPointerExit(null);
        Frames(0.7f, 0.1f);
        selector.OnPointerUp(null);
        Assert.Empty(events);
    }

    /// <summary>A cord from a wall socket at the origin to a handset 2 m along x, drawn with 3 points per segment.</summary>
    static InteractiveRope Cord(out Transform socket, out Transform handset)
    {
        InteractiveRope rope = null;
        Transform a = null, b = null;
        Scene(() =>
        {
            a = new GameObject("Socket").transform;
            b = new GameObject("Handset").transform;
            b.position = new Vector3(2, 0, 0);
            var cord = new GameObject("Cord");
            SceneKit.Add<RopeDrawer>(cord, ("divisionsPerSegment", 3), ("facesPerDivision", 3));
            rope = SceneKit.Add<InteractiveRope>(cord, ("fixedLockers", new List<Transform> { a, b }));
        });
        Frames(0.05f);
        socket = a;
        handset = b;
        return rope;
    }

    /// <summary>The centres of the drawn rings (each ring's vertices average to its point).</summary>
    static Vector3[] RopePoints(InteractiveRope rope)
    {
        Vector3[] v = rope.GetComponent<MeshFilter>().sharedMesh.vertices;
        return Enumerable.Range(0, (v.Length - 1) / 4).Select(i => (v[i * 4] + v[i * 4 + 1] + v[i * 4 + 2]) / 3).ToArray();
    }

    [Fact]
    public void RopeDrawer_UpdateRopeVisual_HangsAsACatenary()
    {
        InteractiveRope rope = Cord(out _, out _);
        Vector3[] points = RopePoints(rope);
        Assert.Equal(3, points.Length);
        // Length 2 x hanging factor 1.02 over a 2 m span: sinh(b)/b = 1.02 gives b = 0.3454, a = 1/b = 2.8954,
        // so the middle hangs a - L coth(b) / 2 = -0.1744 below the ends.
        Assert.Equal(1f, points[1].x, 3);
        Assert.Equal(-0.1744f, points[1].y, 2);
        Assert.Equal(0f, points[0].y, 3);
        Assert.Equal(0f, points[2].y, 3);
        Assert.Equal(2f, points[2].x, 3);
    }

    [Fact]
    public void InteractiveRope_Lockers_AddRemoveAndReplace()
    {
        InteractiveRope rope = Cord(out Transform socket, out Transform handset);
        Assert.True(rope.IsFree);
        Assert.False(rope.AddLocker(handset));

        // A hand at the end takes the end over (false, but the rope is held); letting go puts the handset there.
        var hand = new GameObject("Hand").transform;
        hand.position = new Vector3(2, 0.02f, 0);
        Assert.False(rope.AddLocker(hand));
        Assert.False(rope.IsFree);
        Assert.Equal(1, rope.SegmentIndexForLocker(hand));
        Assert.False(rope.RemoveLocker(hand));
        Assert.True(rope.IsFree);
        Assert.Equal(hand.position, handset.position);
        Frames(0.05f);

        // A hand on the rope between the drawn points adds a segment there.
        Vector3[] p = RopePoints(rope);
        var grip = new GameObject("Grip").transform;
        grip.position = (p[0] + p[1]) / 2 + new Vector3(0, 0.01f, 0);
        Assert.True(rope.AddLocker(grip));
        Assert.False(rope.IsFree);
        Assert.Equal(1, rope.SegmentIndexForLocker(grip));
        Assert.Equal(Vector3.Distance(grip.position, socket.position), rope.SegmentForLocker(socket).lenght, 4);

        var other = new GameObject("Other").transform;
        other.position = grip.position;
        Assert.True(rope.ReplaceLocker(grip, other));
        Assert.Equal(-1, rope.SegmentIndexForLocker(grip));
        Assert.False(rope.ReplaceLocker(grip, other));
        Assert.False(rope.ReplaceLocker(null, other));

        // Removing it gives its length back to the segment before.
        float expected = Vector3.Distance(grip.position, socket.position) + Vector3.Distance(handset.position, grip.position);
        Assert.True(rope.RemoveLocker(other));
        Assert.True(rope.IsFree);
        Assert.Equal(expected, rope.SegmentForLocker(socket).lenght, 4);

        // A hand on the second segment's piece goes after the first hand (the rope is drawn again when its end moves).
        Assert.True(rope.AddLocker(grip));
        handset.position += new Vector3(0, 0.001f, 0);
        Frames(0.05f);
        p = RopePoints(rope);
        var next = new GameObject("Next").transform;
        next.position = (p[2] + p[3]) / 2 + new Vector3(0, 0.01f, 0);
        Assert.True(rope.AddLocker(next));
        Assert.Equal(2, rope.SegmentIndexForLocker(next));
    }

    [Fact]
    public void Calibrater_Clicks_WalkThroughTheStages()
    {
        const string distance = "VIEWING DISTANCE:\n1. Click once to begin.\n2. Turn head to set distance.\n3. Click again to accept.";
        const string offset = "IMAGE OFFSET:\n1. Click once to begin.\n2. Turn head to set offset.\n3. Click again to accept.";
        Material regular = new Material(Shader.Find("Skybox/Parlor")), config = new Material(Shader.Find("Skybox/Grid"));
        Calibrater sign = null;
        GameObject scope = null, simple = null;
        Scene(() =>
        {
            new GameObject("AppManager").AddComponent<AppManager>();
            scope = new GameObject("Stereoscope");
            simple = new GameObject("SimpleSwitch");
            var board = new GameObject("Sign");
            board.AddComponent<TextMeshPro>();
            sign = SceneKit.Add<Calibrater>(board, ("simpleSwitch", simple), ("regularMat", regular), ("configMat", config));
        });
        Frames(0.5f, 0.25f);
        TextMeshPro text = sign.GetComponent<TextMeshPro>();
        System.Action<Calibrater.modes, Material, bool, bool> expect = (mode, sky, scopeShown, switchShown) =>
        {
            Assert.Equal(mode, Calibrater.currentMode);
            Assert.Same(sky, RenderSettings.skybox);
            Assert.Equal(scopeShown, scope.activeSelf);
            Assert.Equal(switchShown, simple.activeSelf);
        };
        expect(Calibrater.modes.Normal, regular, true, true);
        Assert.False(Calibrater.TrapClickCheck());

        sign.OnClick();
        expect(Calibrater.modes.preConfigDistance, config, false, false);
        // Typed out after 0.5 s over 2 s: half of it 1.5 s after the click.
        Frames(1.5f, 0.25f);
        Assert.Equal(distance.Substring(0, distance.Length / 2), text.text);
        Frames(1f, 0.25f);
        Assert.Equal(distance, text.text);

        sign.OnClick();
        expect(Calibrater.modes.ConfigDistance, regular, true, false);
        Assert.Equal("", text.text);
        sign.OnClick();
        expect(Calibrater.modes.preConfigOffset, config, false, false);
        Frames(2.5f, 0.25f);
        Assert.Equal(offset, text.text);
        sign.OnClick();
        expect(Calibrater.modes.ConfigOffset, regular, true, false);
        Assert.Equal("", text.text);
        sign.OnClick();
        expect(Calibrater.modes.Normal, regular, true, true);
    }

    [Fact]
    public void ShelvesGroup_Set_MovesBooksAndReusesFreedSlots()
    {
        Shelf pending = null, ready = null;
        TextMeshProUGUI pendingTitle = null, readyTitle = null;
        ShelvesGroup shelves = null;
        Scene(() =>
        {
            System.Func<string, Vector3, (Shelf, TextMeshProUGUI)> shelf = (name, at) =>
            {
                var title = new GameObject(name + "Title").AddComponent<TextMeshProUGUI>();
                title.text = name;
                return (SceneKit.Add<Shelf>(SceneKit.Obj(name, null, at), ("maxItemsPerRow", 2), ("itemSize", new Vector2(1, 0.5f)),
                    ("title", title), ("defaultTitle", name)), title);
            };
            (pending, pendingTitle) = shelf("Pending", new Vector3(0, 1, 0));
            (ready, readyTitle) = shelf("Ready", new Vector3(0, 2, 0));
            shelves = SceneKit.Add<ShelvesGroup>(new GameObject("Shelves"), ("pendingshelf", pending), ("readyShelf", ready),
                ("loadingShelf", shelf("Loading", new Vector3(0, 3, 0)).Item1));
        });
        System.Func<string, CardCollectionSKUInterface> book = name =>
        {
            var go = new GameObject(name);
            new GameObject("Body").transform.SetParent(go.transform);
            return go.AddComponent<CardCollectionSKUInterface>();
        };
        CardCollectionSKUInterface a = book("A"), b = book("B"), c = book("C"), d = book("D");

        // Two per row, 1 wide and 0.5 high, rows centred on x.
        foreach (var x in new[] { a, b, c }) shelves.Set(x, ShelvesGroup.ShelfQueue.Pending);
        Frames(3.5f, 0.25f);
        Near(new Vector3(-0.5f, 0, 0), a.transform.localPosition);
        Near(new Vector3(0.5f, 0, 0), b.transform.localPosition);
        Near(new Vector3(-0.5f, -0.5f, 0), c.transform.localPosition);
        Assert.All(new[] { a, b, c }, x => Assert.Same(pending.transform, x.transform.parent));

        shelves.Set(b, ShelvesGroup.ShelfQueue.Ready);
        shelves.Set(d, ShelvesGroup.ShelfQueue.Pending);
        Frames(3.5f, 0.25f);
        Assert.Same(ready.transform, b.transform.parent);
        Near(new Vector3(-0.5f, 0, 0), b.transform.localPosition);
        Assert.Same(pending.transform, d.transform.parent);
        Near(new Vector3(0.5f, 0, 0), d.transform.localPosition);

        // A highlighted book steps forward and names its collection on its own shelf only.
        var harbours = new CardsCollection("Old Harbours");
        b.OnHighlighted(b, harbours, true);
        Frames(0.25f, 0.25f);
        Assert.Equal("Old Harbours", readyTitle.text);
        Assert.Equal("Pending", pendingTitle.text);
        Assert.Equal(0.05f, b.transform.localPosition.z, 4);
        b.OnHighlighted(b, harbours, false);
        Assert.Equal("Ready", readyTitle.text);
    }
}
