using System.Collections.Generic;
using System.IO;
using System.Linq;
using library.io;
using library.sys;
using UnityEngine;
using Xunit;

public class AssetTests : EngineTest
{
    private class Surrogate : MonoBehaviour { }

    private static string TextBundle(string json)
    {
        return "{\"cfg\":{\"type\":\"TextAsset\",\"text\":\"" + json.Replace("\"", "\\\"") + "\"}}";
    }

    private AssetLoader NewLoader()
    {
        AssetLoader loader = new AssetLoader(new GameObject("loader").AddComponent<Surrogate>());
        loader.BundleContentPath = ResourcesFolder;
        return loader;
    }

    private static bool Run(AssetLoader loader, float dt = 1f / 60f)
    {
        return EngineHost.RunUntil(() => { loader.Update(); return !loader.Working; }, dt);
    }

    private int LogIndex(string text)
    {
        return EngineHost.Log.FindIndex(l => l.Contains(text));
    }

    [Fact]
    public void ManifestBundlesDependenciesFirstAndUrlLoads()
    {
        WriteResource("Android", "{\"assetbundlemanifest\":{\"type\":\"AssetBundleManifest\",\"bundles\":{"
            + "\"l9game\":{\"hash\":\"0a\",\"dependencies\":[\"l9base\"]},\"l9base\":{\"hash\":\"0b\"}}}}");
        WriteResource("l9base", TextBundle("{\"v\":1}"));
        WriteResource("l9game", TextBundle("{\"v\":2}"));
        string picture = WriteResource("pic.png", "not a png");
        AssetLoader loader = NewLoader();

        loader.queueManifest();
        loader.queueUrl(picture, "l9pic", AssetLoader.RequestType.TEXTURE);
        loader.queueUrl(picture, "l9snd", AssetLoader.RequestType.AUDIO);
        loader.queueUrl("file://" + picture, "l9raw", AssetLoader.RequestType.BYTES);
        Assert.True(loader.Working);
        Assert.True(Run(loader));

        Assert.False(loader.hasError);
        Assert.Equal(100f, loader.PercentComplete);
        Assert.Equal(2L, Assets.getInstance().getJson("cfg", "l9game", false)["v"]);
        Assert.Equal(1L, Assets.getInstance().getJson("cfg", "l9base", false)["v"]);
        Assert.InRange(LogIndex("Load Bundle: " + ResourcesFolder + "/l9base"), 0, LogIndex("Load Bundle: " + ResourcesFolder + "/l9game"));
    }

    [Fact]
    public void FailedLoadsRetryThenGiveUp()
    {
        AssetLoader late = NewLoader();
        late.queueBundle("l9late");
        Assert.True(EngineHost.RunUntil(() => { late.Update(); return LogIndex("Delaying retry") >= 0; }));
        Assert.True(late.Working);
        Assert.Equal(0f, late.PercentComplete);
        WriteResource("l9late", TextBundle("{\"v\":3}"));
        Assert.True(Run(late, 0.1f));
        Assert.Equal(3L, Assets.getInstance().getJson("cfg", "l9late", false)["v"]);

        AssetLoader gone = NewLoader();
        gone.queueUrl(Path.Combine(ResourcesFolder, "none.png"), "l9none", AssetLoader.RequestType.TEXTURE);
        Assert.True(Run(gone, 1f));
        Assert.True(gone.hasError);
        Assert.Equal(8, EngineHost.Log.Count(l => l.Contains("Couldn't open file")));
    }

    [Fact]
    public void JsonCsvSheetsAndDefaultSprite()
    {
        WriteResource("l10/cfg.json", "{\"lives\":3}");
        WriteResource("l10/table.csv", "id,name\n1,a\n");
        string file = WriteResource("l10b", "{\"l10sheet\":{\"type\":\"Sprite\",\"sprites\":[\"s1\",\"s2\"]},\"cfg\":{\"type\":\"TextAsset\",\"text\":\"{\\\"k\\\":1}\"}}");
        Assets assets = Assets.getInstance();
        assets.registerBundle(new WWW(file).assetBundle, "l10b");

        Assert.Equal(3L, assets.getJson("l10/cfg", null, false)["lives"]);
        Assert.Equal("a", assets.getCSVVector("l10table", "l10/table.csv", false)[0]["name"]);
        Assert.Equal(1L, assets.getJson("cfg", "l10b", false)["k"]);
        Assert.Equal(new[] { "s1", "s2" }, assets.getSpriteSheet("l10b", "l10sheet").Select(s => s.name));

        Sprite sprite = assets.getDefaultSprite();
        Assert.Equal("default", sprite.name);
        Assert.Equal(new Rect(0, 0, 32, 32), sprite.rect);
        Assert.NotSame(sprite, assets.getDefaultSprite());
    }

    [Fact]
    public void CachesMissingAssetsAndKeptSheets()
    {
        WriteResource("l10c/cfg.json", "{\"a\":1}");
        WriteResource("l10c/one.csv", "id\n1\n");
        WriteResource("l10c/two.csv", "id\n2\n");
        string file = WriteResource("l10kept", "{\"l10ksheet\":{\"type\":\"Sprite\",\"sprites\":[\"k1\"]}}");
        Assets assets = Assets.getInstance();

        Assert.Same(assets.getJson("l10c/cfg", null, true), assets.getJson("l10c/cfg", null, false));
        Assert.Null(assets.getJson("l10c/none", null, true));
        Assert.Contains("Warning: Missing json: l10c/none", EngineHost.Log);
        Assert.Null(assets.getJson("l10c/cfg", "l10unregistered", false));

        Assert.Equal("1", assets.getCSVVector("l10rows", "l10c/one.csv", true)[0]["id"]);
        Assert.Equal("1", assets.getCSVVector("l10rows", "l10c/two.csv", true)[0]["id"]);
        Assert.Equal("2", assets.getCSVVector("l10other", "l10c/two.csv", false)[0]["id"]);
        Assert.Null(assets.getCSVVector("l10none", "l10c/none.csv", false));

        assets.loadBundleSpriteSheet(new WWW(file).assetBundle);
        Assert.Equal("k1", assets.getSpriteSheet("l10unregistered", "l10ksheet").Single().name);
        Assert.Null(assets.getSpriteSheet(null, "l10nosheet"));
    }
}
