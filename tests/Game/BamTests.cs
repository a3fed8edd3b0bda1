using System;
using System.IO;
using System.Linq;
using bubbleraider;
using UnityEngine;
using Xunit;

/// <summary>BAM, the game's asset manager, reading a local content folder in place of its server.</summary>
public class BamTests : EngineTest
{
    private readonly BamContent content;

    public BamTests()
    {
        WriteResource("buildinfo.txt", BamContent.Timestamp + ", r1, path");
        content = new BamContent();
    }

    public override void Dispose()
    {
        Directory.Delete(content.Root, true);
        base.Dispose();
    }

    private static int Count(string start) { return EngineHost.Log.Count(l => l.StartsWith(start, StringComparison.Ordinal)); }

    /// <summary>BAM.Instance, run until the manifest has given the bundle list.</summary>
    private static BAM StartBam()
    {
        BAM bam = BAM.Instance;
        Assert.True(EngineHost.RunUntil(() => Count("Log: Manifest Contains") > 0));
        return bam;
    }

    [Fact]
    public void StartUpReadsVersionRelicsAndManifestOnlineAndTheStoredVersionOffline()
    {
        content.File("assetVersion.txt", "7\n")
            .File("relic_db_values.json", "{'relic_values': {'relic_exchange_life': 30, 'relic_exchange_banana': 50, 'relic_advert': 2, 'relic_zone': 9}, 'daily_bonus': {'day_1': 100}}")
            .Manifest("10000-10909", "3000-3909", "4000-4909");

        BAM bam = StartBam();
        Assert.Equal(7, PlayerPrefs.GetInt("assetVersion"));
        Assert.Equal(new[] { 30, 50, 2, 9 }, new[] { bam.RELIC_EXCHANGE_LIFE, bam.RELIC_EXCHANGE_BANANA, bam.RELIC_ADVERT, bam.RELIC_ZONE });
        Assert.Equal(100, Convert.ToInt32(bam.getDailyBonusData()["day_1"]));
        Assert.Equal(new[] { "Log: # : 3000-3909", "Log: # : 4000-4909", "Log: # : 10000-10909" }, EngineHost.Log.Where(l => l.StartsWith("Log: # : ")));

        // The next start of the player is offline: the stored version, not the server's new one; the manifest still loads.
        PlayerPrefs.Save();
        EngineHost.Reset();
        content.Serve();
        content.File("assetVersion.txt", "8");
        EngineHost.Reachable = false;
        bam = StartBam();
        Assert.Equal(7, bam.getLatestAssetVersion());
        Assert.Equal(3, Count("Log: # : "));
        bam.checkIfBundlesNeeded();
        Assert.Contains("Log: Not Online Cannot Download.", EngineHost.Log);

        // Online, the server answering both files with an error page: the stored version stays and the manifest loads.
        EngineHost.Reset();
        content.Serve();
        content.File("assetVersion.txt", "<html>Error</html>").File("relic_db_values.json", "<html>Error</html>");
        StartBam();
        Assert.Equal(7, PlayerPrefs.GetInt("assetVersion"));
    }

    [Fact]
    public void MissingTextFilesOnlyWarnAndAMissingManifestIsTriedFiveTimesWithGrowingDelays()
    {
        _ = BAM.Instance;
        Assert.True(EngineHost.RunUntil(() => Count("Log: Error loading asset!") > 0, 0.05f));
        Assert.Equal(2, Count("Warning: Couldn't open file"));   // assetVersion.txt and relic_db_values.json
        Assert.False(PlayerPrefs.HasKey("assetVersion"));
        Assert.Equal(5, Count("Log: Couldn't open file " + content.Root + "/Android"));

        // "Delaying retry for <seconds> seconds attempt : <n>": attempt n waits between 2^n / 8 and 2^n / 4 seconds.
        float[] delays = EngineHost.Log.Where(l => l.StartsWith("Log: Delaying retry for ")).Select(l => float.Parse(l.Split(' ')[4])).ToArray();
        Assert.Equal(4, delays.Length);
        for (int n = 1; n <= 4; n++)
            Assert.InRange(delays[n - 1], Math.Pow(2, n) / 8, Math.Pow(2, n) / 4);
        Assert.True(Time.time >= delays.Sum());

        EngineHost.RunFrames(200, 0.05f);
        Assert.Equal(5, Count("Log: Couldn't open file " + content.Root + "/Android"));

        // A manifest that is no bundle (an error page) is tried five times as well.
        EngineHost.Reset();
        content.Serve();
        content.File("Android", "<html>Error</html>");
        _ = BAM.Instance;
        Assert.True(EngineHost.RunUntil(() => Count("Log: Error loading asset!") > 0, 0.05f));
        Assert.Equal(5, Count("Error: Missing Data"));
    }

    [Fact]
    public void BundlesDownloadOnePerCallInOrderThenLoadFromTheirStoredVersions()
    {
        content.File("assetVersion.txt", "7").Manifest("5000-5909", "4000-4909", "3000-3909").Area(3).Area(4).Area(5);
        PlayerPrefs.SetInt("4000-4909", 7);
        BAM bam = StartBam();

        bam.checkIfBundlesNeeded();
        Assert.True(EngineHost.RunUntil(() => PlayerPrefs.HasKey("3000-3909")));
        EngineHost.RunFrames(10);
        Assert.False(PlayerPrefs.HasKey("5000-5909"));
        Assert.Equal(39, bam.MAX_ZONE);

        // 4000-4909 already has the server's version, so the next call moves past it.
        bam.checkIfBundlesNeeded();
        Assert.True(EngineHost.RunUntil(() => PlayerPrefs.HasKey("5000-5909")));
        Assert.Equal(new[] { 7, 7 }, new[] { PlayerPrefs.GetInt("3000-3909"), PlayerPrefs.GetInt("5000-5909") });
        Assert.Equal(59, bam.MAX_ZONE);

        // All three have a stored version: one of three counted in, (3 + 1 - 3) / 0.03 = 33 percent.
        // 3000-3909 loads from an older cached version and keeps that version, so it is fetched again later.
        PlayerPrefs.SetInt("3000-3909", 6);
        bam.loadDownloadedBundles();
        Assert.False(bam.AllDownloadedAssetsReady);
        Assert.Equal(33, bam.getLoadingScreenInfo());
        Assert.True(EngineHost.RunUntil(() => bam.AllDownloadedAssetsReady));
        Assert.Equal(0, bam.getLoadingScreenInfo());
        Assert.Equal(59, bam.MAX_ZONE);
        Assert.Equal(6, PlayerPrefs.GetInt("3000-3909"));
    }

    [Fact]
    public void LevelLoadsItsAssetsByZoneThenZoneBelowThenAreaAndTheSameLevelAgainIsImmediate()
    {
        content.File("assetVersion.txt", "7").Manifest("3000-3909").Area(3,
            "'level_3221': {'type': 'LevelData', 'levelId': 3221}", "'zone_32': {'type': 'ZoneData'}",
            BamContent.Sheet("container_3200", 2), BamContent.Sheet("container_3100", 1), BamContent.Sheet("container_3000", 1),
            "'background_3100': {'type': 'Sprite'}", "'background_3000': {'type': 'Sprite'}",
            BamContent.Sheet("sprites_bubbles_3000", 3));
        BAM bam = StartBam();

        bam.queueLevel(3221);
        Assert.False(bam.IsLevelDataLoaded);
        Assert.True(EngineHost.RunUntil(() => bam.IsLevelDataLoaded));
        Assert.Equal(3221, bam.getLevelData().levelId);
        Assert.Equal("zone_32", bam.getZoneData().name);
        Assert.Equal(new[] { "container_3200_0", "container_3200_1" }, bam.getLevelContainers().Select(s => s.name));
        Assert.Equal("background_3100", bam.getLevelBackground().name);
        Assert.Equal(new[] { "sprites_bubbles_3000_0", "sprites_bubbles_3000_1", "sprites_bubbles_3000_2" }, bam.getLevelBubbles().Select(s => s.name));

        bam.queueLevel(3221);
        Assert.True(bam.IsLevelDataLoaded);
        Assert.Equal(1, Count("Log: Queueing asset level"));
    }

    [Fact]
    public void ZoneIconsLoadAndAreSkippedForTheSameSheetOrABundleNotListed()
    {
        content.Manifest("3000-3909", "5000-5909").Area(3, BamContent.Sheet("zone_icon_30-39", 10)).File("5000-5909", "<html>Error</html>");
        BAM bam = StartBam();

        bam.queueZoneIcons(38);
        Assert.True(EngineHost.RunUntil(() => bam.getZoneIcons() != null));
        Assert.Equal(10, bam.getZoneIcons().Length);

        bam.queueZoneIcons(30);
        bam.queueZoneIcons(48);
        EngineHost.RunFrames(5);
        Assert.Equal(1, Count("Log: Bundle String: 3000-3909"));
        Assert.Contains("Log: Asset Bundle - Not Downloaded: 4000-4909", EngineHost.Log);
        Assert.Equal("zone_icon_30-39_0", bam.getZoneIcons()[0].name);

        // A zone bundle that is no bundle leaves the icons, and the next queued load still runs.
        bam.queueZoneIcons(58);
        bam.checkIfBundlesNeeded();
        Assert.True(EngineHost.RunUntil(() => PlayerPrefs.HasKey("3000-3909")));
        Assert.Equal("zone_icon_30-39_0", bam.getZoneIcons()[0].name);
    }

    /// <summary>An object with a 5 x 10 unit sprite, under parent at height y.</summary>
    private static GameObject Stock(string name, GameObject parent, float y)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(500, 1000), new Rect(0, 0, 500, 1000), new Vector2(0.5f, 0.5f), 100f);
        if (parent != null) go.transform.SetParent(parent.transform);
        go.transform.localPosition = new Vector3(0, y, 0);
        return go;
    }

    /// <summary>
    /// The world-map scene: a camera (orthographic size 5 on 1080 x 1920: 5.625 units wide), the MapHandle's
    /// objects and the WorldController beside it, run until the map is fitted; gives the backgrounds container.
    /// </summary>
    private static GameObject WorldMapScene(out MapHandle handle)
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        GameObject backgrounds = new GameObject("backgrounds");
        handle = new GameObject("WorldMap").AddComponent<MapHandle>();
        handle.firstStockArea = Stock("worldmap_background_1_a", backgrounds, -10);
        handle.lastStockArea = Stock("worldmap_background_2_d", backgrounds, 10);
        handle.backgroundContainers = backgrounds;
        handle.uiBackground = Stock("ui_background", null, 0);
        handle.gameObject.AddComponent<WorldController>();
        Assert.True(EngineHost.RunUntil(() => backgrounds.transform.localScale.x != 1));
        return backgrounds;
    }

    [Fact]
    public void WorldMapShowsTheStockAreasThenTheAreaDownloadedMeanwhileFittedToTheScreen()
    {
        content.File("assetVersion.txt", "7").Manifest("3000-3909").Area(3);
        BAM bam = StartBam();

        // First visit: nothing downloaded, so the stock "worldmap_background_2_d" (at 10 * 1.2375) is the top,
        // the upper limit a third of its scaled height (10 * 1.2375 / 3) above it. The visit downloads area 3.
        WorldMapScene(out MapHandle handle);
        Assert.Equal(12.375f + 4.125f, bam.UPPER_LIMIT, 4);
        Assert.True(EngineHost.RunUntil(() => PlayerPrefs.HasKey("3000-3909")));

        EngineHost.LoadScene();
        GameObject backgrounds = WorldMapScene(out handle);
        GameObject map = GameObject.Find("worldmap_background_3"), bar = GameObject.Find("end_scrollBar");
        Assert.Same(backgrounds.transform, map.transform.parent);
        Assert.Same(backgrounds.transform, bar.transform.parent);

        // Scale 5.625 / 5 * 1.1; the bar on the top edge of the area's top sprite "_d" (at 0, 10 * 1.2375 high);
        // the limits a third of that height beyond the first stock area (at -12.375) and the top sprite.
        Assert.Equal(1.2375f, backgrounds.transform.localScale.x, 4);
        Assert.Equal(5.625f / 5 + 0.02f, handle.uiBackground.transform.localScale.x, 4);
        Assert.Equal(6.1875f, bar.transform.position.y, 4);
        Assert.Equal(-16.5f, bam.LOWER_LIMIT, 4);
        Assert.Equal(4.125f, bam.UPPER_LIMIT, 4);

        EngineHost.ScreenWidth = 1440;
        EngineHost.RunFrames(1);
        Assert.Equal(7.5f / 5 * 1.1f, backgrounds.transform.localScale.x, 4);
    }
}
