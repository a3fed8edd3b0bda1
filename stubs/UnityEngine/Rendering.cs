// Stand-in for the Unity engine: textures, sprites, meshes, renderers and materials. Nothing is
// drawn; sizes, pixels, bounds and settings are kept and computed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Bilinear = 1, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        private bool Inside(int x, int y) { return x >= 0 && y >= 0 && x < width && y < height; }

        public void SetPixel(int x, int y, Color c) { if (Inside(x, y)) pixels[y * width + x] = c; }

        /// <summary>
        /// Outside the texture this reads clear, where Unity clamps or repeats the coordinates
        /// according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return Inside(x, y) ? pixels[y * width + x] : Color.clear; }

        /// <summary>Row by row from the bottom; pixels outside the texture read as clear.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public void Apply() { }

        /// <summary>Reads the picture's size from a PNG header; other data gives an 8 x 8 texture.</summary>
        internal static Texture2D FromImageBytes(byte[] data, string name)
        {
            int w = 8, h = 8;
            if (data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return new Texture2D(w, h) { name = name };
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        private Vector2 normalizedPivot;

        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get { return new Vector2(normalizedPivot.x * rect.width, normalizedPivot.y * rect.height); } }

        /// <summary>In world units around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 centre = (rect.size / 2f - pivot) / pixelsPerUnit;
                return new Bounds(centre, new Vector3(size.x, size.y, 0.2f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, normalizedPivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : string.Empty };
        }

        /// <summary>A blank sprite of that many pixels, pivot in the centre, 100 pixels a unit.</summary>
        internal static Sprite Blank(string name, int width, int height)
        {
            Sprite s = Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100f);
            s.name = name;
            return s;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// A new shader is made for any name, where Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            name = source.name;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }

        public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out Texture t) ? t : null; }
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Bounds bounds;

        /// <summary>Setting the vertices recomputes the bounds, as the engine does.</summary>
        public Vector3[] vertices { get { return _vertices; } set { _vertices = value; RecalculateBounds(); } }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 lo = _vertices[0], hi = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>Each vertex gets the normalised sum of the normals of the triangles it is in.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[_vertices.Length];
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    namespace Rendering
    {
        public enum ShadowCastingMode { Off, On }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        private Material shared = new Material(Shader.Find("Sprites/Default"));
        private Material own;

        public Material sharedMaterial { get { return shared; } set { shared = value; own = null; } }

        /// <summary>
        /// Only one material is kept. Setting an array keeps its first entry, and reading gives an
        /// array of one, unlike Unity, which keeps every entry.
        /// </summary>
        public Material[] sharedMaterials { get { return new[] { shared }; } set { sharedMaterial = value.FirstOrDefault(); } }

        /// <summary>The first read makes this renderer's own copy of the shared material.</summary>
        public Material material
        {
            // The copy keeps the shared material's name, where Unity adds " (Instance)" to it.
            get { if (own == null) { own = shared == null ? null : new Material(shared); shared = own; } return own; }
            set { shared = own = value; }
        }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                if (f == null || f.mesh == null) return base.bounds;
                Bounds b = f.mesh.bounds;
                // Rotation is ignored here, so a turned mesh gets unturned bounds, where Unity's
                // bounds enclose the rotated shape along the world axes.
                return new Bounds(transform.position + Vector3.Scale(b.center, transform.lossyScale), Abs(Vector3.Scale(b.size, transform.lossyScale)));
            }
        }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>The sprite's bounds placed and scaled by the transform; empty without a sprite.</summary>
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds b = sprite.bounds;
                // As with the mesh bounds, the transform's rotation is ignored here, unlike Unity.
                return new Bounds(transform.position + Vector3.Scale(b.center, transform.lossyScale), MeshRenderer.Abs(Vector3.Scale(b.size, transform.lossyScale)));
            }
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) { bools[name] = value; }

        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
    }
}
