/*
 * Tests library.render against the engine host. It covers SpriteCollection loaded from resource
 * images or from a bundle described in JSON, atlas packing in MergedSpriteCollection, digit layout
 * in SpriteFont, MeshUtils primitives and SpriteAnimator frame grouping. Helpers write minimal
 * image headers or bundle JSON into the resources folder before the code reads them. Near compares
 * vectors with Unity's approximate equality, so float layout values can be checked.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using library.render;
using library.sys;
using UnityEngine;
using Xunit;

public class RenderTests : EngineTest
{
    /// <summary>
    /// Writes a 24-byte header. Its only nonzero bytes are the three letters at offsets 1 to 3 and
    /// the width and height as 16-bit big-endian values at offsets 18 and 22, so a size above 65535
    /// is truncated.
    /// </summary>
    private void WritePng(string path, int width, int height)
    {
        byte[] header = new byte[24];
        header[1] = (byte)'P'; header[2] = (byte)'N'; header[3] = (byte)'G';
        header[18] = (byte)(width >> 8); header[19] = (byte)width;
        header[22] = (byte)(height >> 8); header[23] = (byte)height;
        Directory.CreateDirectory(Path.Combine(ResourcesFolder, Path.GetDirectoryName(path)));
        File.WriteAllBytes(Path.Combine(ResourcesFolder, path), header);
    }

    private void RegisterBundle(string name, string json)
    {
        // WriteResource returns a location that WWW can open; the bundle is registered under the
        // same name used to write it.
        Assets.getInstance().registerBundle(new WWW(WriteResource(name, json)).assetBundle, name);
    }

    private SpriteCollection ResourceSheet()
    {
        WritePng("render/sheet/tall.png", 16, 48);
        WritePng("render/sheet/wide.png", 64, 32);
        return new SpriteCollection("render/sheet");
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        // Unity's Vector3 == allows a small tolerance, so rounding in the layout maths does not
        // fail the test.
        Assert.True(expected == actual, expected + " != " + actual);
    }

    [Fact]
    public void SpriteCollectionFromResourcesAndBundleWithMeshes()
    {
        SpriteCollection sheet = ResourceSheet();
        Assert.Equal(new[] { "tall", "wide" }, sheet.getSpriteNames().OrderBy(n => n));
        Assert.Equal(new Rect(0, 0, 64, 32), sheet.getTextureBounds("wide"));
        Assert.Equal("default", sheet.GetSprite("none").name);

        Mesh mesh = sheet.getAsMesh("wide", Matrix4x4.TRS(new Vector3(10, 0, 0), Quaternion.identity, Vector3.one));
        // The 64x32 sprite is centred, spanning -32..32 by -16..16, and then moved 10 along x.
        // Vertex 0 is therefore at (-22,-16) and vertex 2 at (42,16).
        Near(new Vector3(-22, -16, 0), mesh.vertices[0]);
        Near(new Vector3(42, 16, 0), mesh.vertices[2]);
        Assert.Equal(new Vector2(1, 1), mesh.uv[2]);

        GameObject both = sheet.getUnifiedGameObject(new[] { "wide", "tall" }, new[] { Matrix4x4.identity, Matrix4x4.identity });
        Mesh unified = both.GetComponent<MeshFilter>().mesh;
        // The second quad's triangles are offset by its first vertex index, 4.
        Assert.Equal(new[] { 4, 5, 6, 4, 6, 7 }, unified.triangles.Skip(6));
        // The tall sprite's UV corner is 16/64 by 48/32, i.e. its size measured against a 64x32
        // texture.
        Assert.Equal(new Vector2(0.25f, 1.5f), unified.uv[6]);
        Assert.Same(sheet.getSourceTexture(), both.GetComponent<MeshRenderer>().material.mainTexture);

        // A bundle sheet lists only sprite names, with no width or height given.
        RegisterBundle("renderb", "{\"renderbsheet\":{\"type\":\"Sprite\",\"sprites\":[\"b1\",\"b2\"]}}");
        SpriteCollection bundled = new SpriteCollection("renderbsheet", "renderb");
        Assert.Equal(new[] { "b1", "b2" }, bundled.getSpriteNames());
        Assert.Equal(new Vector2(1, 1), bundled.getAsMesh("b1", Matrix4x4.identity).uv[2]);
        // Destroying a cached sprite makes the next request build it again, with the same name and
        // a 100x100 rect.
        UnityEngine.Object.Destroy(bundled.GetSprite("b1"));
        Sprite rebuilt = bundled.GetSprite("b1");
        Assert.True(rebuilt != null && rebuilt.name == "b1");
        Assert.Equal(new Rect(0, 0, 100, 100), rebuilt.rect);
        Assert.Empty(new SpriteCollection("rendernosheet", "renderb").getSpriteNames());
        // An unknown sheet name logs a warning and gives an empty name list.
        Assert.Contains("Warning: Missing : rendernosheet", EngineHost.Log);
    }

    [Fact]
    public void MergedCollectionPacksUsedSpritesIntoAtlas()
    {
        SpriteCollection sheet = ResourceSheet();
        // A red pixel at the right edge of wide shows where the sprite lands in the atlas.
        sheet.GetSprite("wide").texture.SetPixel(63, 0, Color.red);
        MergedSpriteCollection merged = new MergedSpriteCollection();
        Assert.True(merged.addCollection(sheet));
        // Adding by names that do not resolve to a collection reports false.
        Assert.False(merged.addCollection("wide", "other", null));
        Assert.Same(sheet.GetSprite("tall"), merged.GetSprite("tall"));
        merged.GetSprite("wide");

        // With a null list the sprites already in use are packed. Wide starts at 1, and tall
        // starts at 66 = 1 + 64 + 1, so one pixel of padding sits around each sprite.
        merged.rebuildSheet(128, 64, null);
        Sprite wide = merged.GetSprite("wide"), tall = merged.GetSprite("tall");
        Assert.Same(wide.texture, tall.texture);
        Assert.Equal(new Rect(1, 1, 64, 32), wide.rect);
        Assert.Equal(new Rect(66, 1, 16, 48), tall.rect);
        Assert.Equal(Color.red, wide.texture.GetPixel(64, 1));
        // The padding pixel at x 65 is filled with transparent magenta, while x 64 repeats the red
        // edge pixel.
        Assert.Equal(new Color(1, 0, 1, 0), wide.texture.GetPixel(65, 1));
        Assert.Equal(new[] { "wide", "tall" }, merged.getUsageList());
        Assert.Null(merged.GetSprite("none"));

        // At 40 pixels high the atlas cannot hold tall (48), so tall is served from the original
        // sheet while wide still moves into the 128-wide atlas.
        merged.rebuildSheet(128, 40, new List<string> { "tall", "wide" });
        Assert.Equal(128, merged.GetSprite("wide").texture.width);
        Assert.Same(sheet.GetSprite("tall"), merged.GetSprite("tall"));
    }

    [Fact]
    public void SpriteFontLaysOutDigitRows()
    {
        // Each digit has a score_ and a level_ sprite carrying the ::1 suffix; score_comma adds a
        // separator.
        string names = string.Join(",", Enumerable.Range(0, 10).SelectMany(i => new[] { "\"score_" + i + "::1\"", "\"level_" + i + "::1\"" }));
        RegisterBundle("renderfont", "{\"font\":{\"type\":\"Sprite\",\"width\":40,\"height\":50,\"sprites\":[" + names + ",\"score_comma::1\"]}}");
        SpriteFont font = new SpriteFont(new SpriteCollection("font", "renderfont"));
        Transform parent = new GameObject("score").transform;

        // 1234 is built as five objects with a thousands comma after the first digit.
        font.buildScoreText(parent, 1234);
        Assert.Equal(new[] { "value_1", "value_2", "value_,", "value_3", "value_4" }, font.spriteContainer.Select(g => g.name));
        Assert.Equal("score_3::1", font.spriteContainer[3].GetComponent<SpriteRenderer>().sprite.name);
        // The first and last digits lie 0.72 apart, i.e. four steps of 0.18. The comma at index 2
        // sits lower and at z 0, off the digits' spacing.
        Near(new Vector3(-0.54f, 0.2f, -0.1f), font.spriteContainer[0].transform.position);
        Near(new Vector3(0.18f, 0.2f, -0.1f), font.spriteContainer[4].transform.position);
        Near(new Vector3(-0.31f, -0.06f, 0f), font.spriteContainer[2].transform.position);

        // spriteContainer is appended to rather than cleared, so the level digit lands at index 5
        // and is placed at the given local offset.
        font.buildTextFromInt(7, parent, Vector3.one, SpriteFont.TextType.level, 1f, true);
        Assert.Equal("level_7::1", font.spriteContainer[5].GetComponent<SpriteRenderer>().sprite.name);
        Near(Vector3.one, font.spriteContainer[5].transform.localPosition);

        // Building the score again appends further objects. The new first digit, at index 6, takes
        // the same position as the old one at index 0.
        font.buildScoreText(parent, 1234);
        Near(new Vector3(-0.54f, 0.2f, -0.1f), font.spriteContainer[0].transform.position);
        Near(font.spriteContainer[0].transform.position, font.spriteContainer[6].transform.position);
    }

    [Fact]
    public void MeshUtilsQuadsAndDiscs()
    {
        Mesh quad = MeshUtils.createMesh(4, 2);
        // The 4x2 quad lies in the XZ plane, so its bounds have no height.
        Assert.Equal(new Vector3(4, 0, 2), quad.bounds.size);
        Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, quad.triangles);
        // UVs scale with the size, so the texture repeats across the quad, with a 0.01 offset
        // added.
        Assert.Equal(new Vector2(4 + 0.01f, 2 + 0.01f), quad.uv[0]);

        Material material = new Material(Shader.Find("Unlit"));
        GameObject flat = MeshUtils.createTexturedMeshObject(3, 3, material, false);
        // With false the UVs stay in the 0..1 range plus the 0.01 margin instead of scaling with
        // the size.
        Assert.Equal(new Vector2(1 + 0.01f, -0.01f), flat.GetComponent<MeshFilter>().mesh.uv[1]);
        Assert.Same(material, flat.GetComponent<MeshRenderer>().sharedMaterial);

        GameObject disc = MeshUtils.createTexturedCircularMeshObject(2f, material);
        Mesh circle = disc.GetComponent<MeshFilter>().mesh;
        // 41 vertices: the centre plus 40 rim points, 9 degrees apart.
        Assert.Equal(41, circle.vertices.Length);
        Near(Vector3.up * 2, circle.vertices[1]);
        // Ten steps of 9 degrees turn from the top (vertex 1) to the right (vertex 11), so the rim
        // runs clockwise at radius 2.
        Near(Vector3.right * 2, circle.vertices[11]);
        Assert.Equal(new Vector2(0.5f, 1f), circle.uv[1]);
        // The last fan triangle, at index 120, closes the ring back to vertex 1.
        Assert.Equal(new[] { 0, 40, 1 }, circle.triangles.Skip(120));
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.Off, disc.GetComponent<MeshRenderer>().shadowCastingMode);
    }

    [Fact]
    public void SpriteAnimatorBuildsAndPlaysAnimations()
    {
        // Frame files are grouped by the name before their trailing number, so death_slow forms a
        // group apart from death.
        WriteResource("renderanim.json", "{\"frames\":[{\"filename\":\"renderrun_left_1.png\"},{\"filename\":\"renderrun_left_2.png\"},"
            + "{\"filename\":\"renderdeath_4.png\"},{\"filename\":\"renderdeath_5.png\"},{\"filename\":\"renderdeath_slow_7.png\"}]}");
        SpriteAnimator animator = SpriteAnimator.Instance;
        animator.buildAnimsFromJson("renderanim");

        Assert.Equal(new[] { 1, 2 }, animator.Animations["renderrun_left"].animFrames);
        Assert.Equal(new[] { 4, 5 }, animator.Animations["renderdeath"].animFrames);
        Assert.Equal(new[] { 7 }, animator.Animations["renderdeath_slow"].animFrames);
        // Each unit id keeps its own playback state. With zero time, run_left cycles through 2, 1,
        // 2, while death holds frame 5.
        Assert.Equal(new[] { 2, 1, 2 }, new[] { 0, 1, 2 }.Select(i => animator.playAnim("renderu1", "renderrun_left", 0f)));
        Assert.Equal(new[] { 5, 5 }, new[] { 0, 1 }.Select(i => animator.playAnim("renderu2", "renderdeath", 0f)));
        // An unknown animation gives -1.
        Assert.Equal(-1, animator.playAnim("renderu3", "rendernone", 0f));
    }
}
