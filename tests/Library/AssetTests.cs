/*
 * Exercises AssetLoader and the Assets singleton against files in the test resources folder. It
 * covers manifest-driven bundle loads with dependencies, URL loads by request type, retries of
 * failed loads, JSON, CSV and sprite-sheet lookups with and without caching, and the default
 * sprite. Loaders are driven by hand: Run calls Update each step until Working turns false. Load
 * order and retries are read from the engine log through LogIndex.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using library.io;
using library.sys;
using UnityEngine;
using Xunit;

public class AssetTests : EngineTest
{
    /// <summary>
    /// An empty behaviour that only hosts the loader, whose constructor takes a MonoBehaviour.
    /// </summary>
    private class Surrogate : MonoBehaviour { }

    private static string TextBundle(string json)
    {
        // Inner quotes are escaped so the JSON survives as the text value of a 'cfg' TextAsset in
        // the outer bundle JSON.
        return "{\"cfg\":{\"type\":\"TextAsset\",\"text\":\"" + json.Replace("\"", "\\\"") + "\"}}";
    }

    private AssetLoader NewLoader()
    {
        AssetLoader loader = new AssetLoader(new GameObject("loader").AddComponent<Surrogate>());
        // Bundles are looked up by name under the resources folder.
        loader.BundleContentPath = ResourcesFolder;
        return loader;
    }

    private static bool Run(AssetLoader loader, float dt = 1f / 60f)
    {
        // Returns RunUntil's result, so false means the loader was still working when the wait
        // ended.
        return EngineHost.RunUntil(() => { loader.Update(); return !loader.Working; }, dt);
    }

    private int LogIndex(string text)
    {
        // Gives -1 when no log line contains the text, which the retry test uses as "not yet".
        return EngineHost.Log.FindIndex(l => l.Contains(text));
    }

    [Fact]
    public void ManifestBundlesDependenciesFirstAndUrlLoads()
    {
        // The manifest lists bundlegame as depending on bundlebase, each with its own hash.
        WriteResource("Android", "{\"assetbundlemanifest\":{\"type\":\"AssetBundleManifest\",\"bundles\":{"
            + "\"bundlegame\":{\"hash\":\"0a\",\"dependencies\":[\"bundlebase\"]},\"bundlebase\":{\"hash\":\"0b\"}}}}");
        WriteResource("bundlebase", TextBundle("{\"v\":1}"));
        WriteResource("bundlegame", TextBundle("{\"v\":2}"));
        string picture = WriteResource("pic.png", "not a png");
        AssetLoader loader = NewLoader();

        loader.queueManifest();
        loader.queueUrl(picture, "bundlepic", AssetLoader.RequestType.TEXTURE);
        loader.queueUrl(picture, "bundlesnd", AssetLoader.RequestType.AUDIO);
        loader.queueUrl("file://" + picture, "bundleraw", AssetLoader.RequestType.BYTES);
        Assert.True(loader.Working);
        Assert.True(Run(loader));

        Assert.False(loader.hasError);
        Assert.Equal(100f, loader.PercentComplete);
        Assert.Equal(2L, Assets.getInstance().getJson("cfg", "bundlegame", false)["v"]);
        Assert.Equal(1L, Assets.getInstance().getJson("cfg", "bundlebase", false)["v"]);
        // bundlebase's load line must come before bundlegame's, so the dependency is loaded first.
        Assert.InRange(LogIndex("Load Bundle: " + ResourcesFolder + "/bundlebase"), 0, LogIndex("Load Bundle: " + ResourcesFolder + "/bundlegame"));
    }

    [Fact]
    public void FailedLoadsRetryThenGiveUp()
    {
        AssetLoader late = NewLoader();
        late.queueBundle("bundlelate");
        // The bundle file does not exist yet, so the loader logs a delayed retry while still
        // Working at 0%. Writing the file afterwards lets the retry succeed.
        Assert.True(EngineHost.RunUntil(() => { late.Update(); return LogIndex("Delaying retry") >= 0; }));
        Assert.True(late.Working);
        Assert.Equal(0f, late.PercentComplete);
        WriteResource("bundlelate", TextBundle("{\"v\":3}"));
        Assert.True(Run(late, 0.1f));
        Assert.Equal(3L, Assets.getInstance().getJson("cfg", "bundlelate", false)["v"]);

        AssetLoader gone = NewLoader();
        gone.queueUrl(Path.Combine(ResourcesFolder, "none.png"), "bundlenone", AssetLoader.RequestType.TEXTURE);
        // A file that never appears, with one-second steps, ends in hasError after eight open
        // attempts counted from the log.
        Assert.True(Run(gone, 1f));
        Assert.True(gone.hasError);
        Assert.Equal(8, EngineHost.Log.Count(l => l.Contains("Couldn't open file")));
    }

    [Fact]
    public void JsonCsvSheetsAndDefaultSprite()
    {
        WriteResource("store/cfg.json", "{\"lives\":3}");
        WriteResource("store/table.csv", "id,name\n1,a\n");
        string file = WriteResource("storeb", "{\"storesheet\":{\"type\":\"Sprite\",\"sprites\":[\"s1\",\"s2\"]},\"cfg\":{\"type\":\"TextAsset\",\"text\":\"{\\\"k\\\":1}\"}}");
        Assets assets = Assets.getInstance();
        assets.registerBundle(new WWW(file).assetBundle, "storeb");

        Assert.Equal(3L, assets.getJson("store/cfg", null, false)["lives"]);
        Assert.Equal("a", assets.getCSVVector("storetable", "store/table.csv", false)[0]["name"]);
        Assert.Equal(1L, assets.getJson("cfg", "storeb", false)["k"]);
        Assert.Equal(new[] { "s1", "s2" }, assets.getSpriteSheet("storeb", "storesheet").Select(s => s.name));

        Sprite sprite = assets.getDefaultSprite();
        Assert.Equal("default", sprite.name);
        Assert.Equal(new Rect(0, 0, 32, 32), sprite.rect);
        // Each call builds a new 32 by 32 sprite instead of returning a shared instance.
        Assert.NotSame(sprite, assets.getDefaultSprite());
    }

    [Fact]
    public void CachesMissingAssetsAndKeptSheets()
    {
        WriteResource("storec/cfg.json", "{\"a\":1}");
        WriteResource("storec/one.csv", "id\n1\n");
        WriteResource("storec/two.csv", "id\n2\n");
        string file = WriteResource("storekept", "{\"storeksheet\":{\"type\":\"Sprite\",\"sprites\":[\"k1\"]}}");
        Assets assets = Assets.getInstance();

        // A lookup with the last argument true is kept, so a later lookup of the same name returns
        // the same object.
        Assert.Same(assets.getJson("storec/cfg", null, true), assets.getJson("storec/cfg", null, false));
        Assert.Null(assets.getJson("storec/none", null, true));
        Assert.Contains("Warning: Missing json: storec/none", EngineHost.Log);
        // A bundle name that was never registered gives null even though a loose file of that name
        // exists.
        Assert.Null(assets.getJson("storec/cfg", "storeunregistered", false));

        Assert.Equal("1", assets.getCSVVector("storerows", "storec/one.csv", true)[0]["id"]);
        // The key 'storerows' was kept with one.csv's rows, so asking again under it with two.csv
        // still gives one.csv's rows; a new key reads two.csv.
        Assert.Equal("1", assets.getCSVVector("storerows", "storec/two.csv", true)[0]["id"]);
        Assert.Equal("2", assets.getCSVVector("storeother", "storec/two.csv", false)[0]["id"]);
        Assert.Null(assets.getCSVVector("storenone", "storec/none.csv", false));

        assets.loadBundleSpriteSheet(new WWW(file).assetBundle);
        // A sheet added by loadBundleSpriteSheet is found by sheet name whatever bundle name is
        // passed.
        Assert.Equal("k1", assets.getSpriteSheet("storeunregistered", "storeksheet").Single().name);
        Assert.Null(assets.getSpriteSheet(null, "storenosheet"));
    }
}
