using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// A content folder in the engine stand-in's bundle format (JSON files), standing in for BAM's content server:
/// BAM's address for the build's timestamp is redirected to it. JSON is written with ' for ".
/// </summary>
public sealed class BamContent
{
    public const string Timestamp = "20240101";
    public readonly string Root = EngineHost.NewTempFolder("content");

    public BamContent() { Serve(); }

    /// <summary>Redirects BAM's content address to the folder (again after EngineHost.Reset).</summary>
    public void Serve()
    {
        EngineHost.Redirect("https://cdn.studio-cdn.example/br-remastered/android/" + Timestamp, Root);
    }

    public BamContent File(string name, string text)
    {
        System.IO.File.WriteAllText(Path.Combine(Root, name), text.Replace('\'', '"'));
        return this;
    }

    /// <summary>The manifest bundle "Android" listing the bundles in the given order.</summary>
    public BamContent Manifest(params string[] bundles)
    {
        return File("Android", "{'assetbundlemanifest': {'type': 'AssetBundleManifest', 'bundles': {"
            + string.Join(", ", bundles.Select(b => "'" + b + "': {}")) + "}}}");
    }

    /// <summary>
    /// Area n's bundle "n000-n909": "area_n" (zones n0..n9), the map prefab "worldmap_background_n" with children
    /// "_a" and "_d" (500 x 1000 pixels), and further assets ("'name': {...}" entries).
    /// </summary>
    public BamContent Area(int n, params string[] assets)
    {
        string zones = string.Join(", ", Enumerable.Range(n * 10, 10));
        string map = "worldmap_background_" + n;
        return File(n + "000-" + n + "909", "{'area_" + n + "': {'type': 'AreaData', 'areaId': " + n + ", 'zones': [" + zones + "]}, '"
            + map + "': {'type': 'GameObject', 'width': 500, 'height': 1000, 'children': ['" + map + "_a', '" + map + "_d']}"
            + string.Concat(assets.Select(a => ", " + a)) + "}");
    }

    /// <summary>A sheet asset entry: "name" holding sprites name_0 .. name_(count-1).</summary>
    public static string Sheet(string name, int count)
    {
        return "'" + name + "': {'type': 'Sprite', 'sprites': [" + string.Join(", ", Enumerable.Range(0, count).Select(i => "'" + name + "_" + i + "'")) + "]}";
    }
}
