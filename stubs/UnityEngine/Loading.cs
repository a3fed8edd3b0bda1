// Stand-in for the Unity engine: Resources, WWW downloads and asset bundles.
//
// Asset bundle format of this stand-in: a JSON object from asset name to an object with "type":
//   - a ScriptableObject class name (AreaData, LevelData, ZoneData, ...): its public fields are
//     filled from the other properties by name;
//   - "GameObject": a prefab of that name, outside the scene until instantiated; "children" names
//     child objects, each with a blank "width" x "height" pixel sprite (default 100) on a SpriteRenderer;
//   - "Sprite": one blank sprite of "width" x "height" pixels; with "sprites": [names] a sheet whose
//     sprites LoadAssetWithSubAssets returns;
//   - "AssetBundleManifest": "bundles": {name: {"hash": hex, "dependencies": [names]}};
//   - "TextAsset" ("text") and "AudioClip" ("length" in seconds).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? string.Empty)) { }

        internal TextAsset(byte[] data) { this.data = data; }

        public string text { get { return Encoding.UTF8.GetString(data); } }

        public byte[] bytes { get { return data; } }
    }

    public static class Resources
    {
        private static readonly string[] TextKinds = { ".txt", ".json", ".csv", ".xml", ".bytes", ".html", ".yaml" };
        private static readonly string[] AudioKinds = { ".wav", ".mp3", ".ogg", ".aif" };
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, null); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            string file = FindFile(path);
            return file == null ? null : FromFile(file, type);
        }

        /// <summary>Every asset of the type in the folder at path, or the one asset at path.</summary>
        public static Object[] LoadAll(string path, Type type)
        {
            foreach (string root in EngineHost.ResourcesFolders)
            {
                string dir = Path.Combine(root, path);
                // When a type is given, every file directly in the folder becomes an asset of that
                // type, because FromFile makes a placeholder of the asked type whatever the file
                // holds; Unity returns only the assets that really are of that type.
                if (Directory.Exists(dir))
                    return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => FromFile(f, type)).Where(o => o != null).ToArray();
            }
            Object one = Load(path, type);
            return one == null ? new Object[0] : new[] { one };
        }

        internal static void Clear() { loaded.Clear(); }

        private static string FindFile(string path)
        {
            foreach (string root in EngineHost.ResourcesFolders)
            {
                string full = Path.Combine(root, path);
                string dir = Path.GetDirectoryName(full);
                if (!Directory.Exists(dir)) continue;
                string match = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                    .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full));
                if (match != null) return match;
            }
            return null;
        }

        /// <summary>Text files give a TextAsset; other files a blank placeholder of the asked type named after the file.</summary>
        private static Object FromFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (type == null || type == typeof(Object))
                type = TextKinds.Contains(ext) ? typeof(TextAsset) : AudioKinds.Contains(ext) ? typeof(AudioClip) : typeof(Texture2D);
            string key = file + "|" + type.FullName;
            if (loaded.TryGetValue(key, out Object cached) && cached) return cached;

            string name = Path.GetFileNameWithoutExtension(file);
            Object made;
            // Only text files are read for their content. A GameObject or AudioClip is made empty,
            // and a Sprite is made blank at the image's size, where Unity would load the prefab,
            // the sound or the imported sprite. A Sprite also comes from an image that Unity would
            // have imported only as a texture, a case in which Unity's Load gives null.
            if (type == typeof(TextAsset)) made = new TextAsset(File.ReadAllBytes(file));
            else if (type == typeof(Texture2D) || type == typeof(Texture)) made = Texture2D.FromImageBytes(File.ReadAllBytes(file), name);
            else if (type == typeof(Sprite))
            {
                Texture2D t = Texture2D.FromImageBytes(File.ReadAllBytes(file), name);
                made = Sprite.Blank(name, t.width, t.height);
            }
            else if (type == typeof(AudioClip)) made = new AudioClip();
            else if (type == typeof(GameObject)) made = new GameObject(name, false);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) made = ScriptableObject.CreateInstance(type);
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract) made = (Object)Activator.CreateInstance(type, true);
            else return null;
            made.name = name;
            loaded[key] = made;
            return made;
        }
    }

    /// <summary>Loads from this stand-in's bundles complete at once.</summary>
    public class AssetBundleRequest : YieldInstruction
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleManifest : Object
    {
        internal Dictionary<string, JsonElement> bundles = new Dictionary<string, JsonElement>();

        public string[] GetAllAssetBundles() { return bundles.Keys.ToArray(); }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            return bundles.TryGetValue(assetBundleName, out JsonElement b) && b.TryGetProperty("hash", out JsonElement h) ? Hash128.Parse(h.GetString()) : default(Hash128);
        }

        public string[] GetDirectDependencies(string assetBundleName)
        {
            if (!bundles.TryGetValue(assetBundleName, out JsonElement b) || !b.TryGetProperty("dependencies", out JsonElement d)) return new string[0];
            return d.EnumerateArray().Select(e => e.GetString()).ToArray();
        }

        /// <summary>Direct dependencies and theirs, each once.</summary>
        public string[] GetAllDependencies(string assetBundleName)
        {
            List<string> all = new List<string>();
            Queue<string> todo = new Queue<string>(GetDirectDependencies(assetBundleName));
            while (todo.Count > 0)
            {
                string next = todo.Dequeue();
                if (all.Contains(next) || next == assetBundleName) continue;
                all.Add(next);
                foreach (string d in GetDirectDependencies(next)) todo.Enqueue(d);
            }
            return all.ToArray();
        }
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, JsonElement> specs = new Dictionary<string, JsonElement>();
        private readonly Dictionary<string, Object[]> built = new Dictionary<string, Object[]>();
        private bool unloaded;

        /// <summary>Null when the data is not a bundle of this stand-in's format.</summary>
        internal static AssetBundle FromBytes(byte[] data, string name)
        {
            try
            {
                JsonElement root = JsonDocument.Parse(data).RootElement;
                if (root.ValueKind != JsonValueKind.Object) return null;
                AssetBundle bundle = new AssetBundle { name = name };
                foreach (JsonProperty p in root.EnumerateObject()) bundle.specs[p.Name] = p.Value.Clone();
                return bundle;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public string[] GetAllAssetNames() { return specs.Keys.ToArray(); }

        public bool Contains(string name) { return specs.ContainsKey(name); }

        public T LoadAsset<T>(string name) where T : Object { return LoadAssetWithSubAssets<T>(name).FirstOrDefault(); }

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return Build(name).OfType<T>().ToArray(); }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest { asset = LoadAsset<T>(name) };
        }

        public T[] LoadAllAssets<T>() where T : Object { return specs.Keys.SelectMany(n => Build(n).OfType<T>()).ToArray(); }

        /// <summary>With true, the objects already loaded from the bundle are destroyed as well.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            unloaded = true;
            if (unloadAllLoadedObjects)
                foreach (Object o in built.Values.SelectMany(v => v)) Destroy(o);
        }

        private Object[] Build(string name)
        {
            if (unloaded || !specs.TryGetValue(name, out JsonElement spec)) return new Object[0];
            if (built.TryGetValue(name, out Object[] done)) return done;
            string type = spec.TryGetProperty("type", out JsonElement t) ? t.GetString() : "TextAsset";
            int w = Int(spec, "width", 100), h = Int(spec, "height", 100);
            Object[] made;
            switch (type)
            {
                case "Sprite":
                    made = spec.TryGetProperty("sprites", out JsonElement list)
                        ? list.EnumerateArray().Select(e => (Object)Sprite.Blank(e.GetString(), w, h)).ToArray()
                        : new Object[] { Sprite.Blank(name, w, h) };
                    break;
                case "GameObject":
                    GameObject prefab = new GameObject(name, false);
                    if (spec.TryGetProperty("children", out JsonElement children))
                        foreach (JsonElement c in children.EnumerateArray())
                        {
                            GameObject child = new GameObject(c.GetString(), false);
                            child.AddComponent<SpriteRenderer>().sprite = Sprite.Blank(c.GetString(), w, h);
                            child.transform.SetParent(prefab.transform);
                        }
                    made = new Object[] { prefab };
                    break;
                case "AssetBundleManifest":
                    AssetBundleManifest manifest = new AssetBundleManifest { name = name };
                    foreach (JsonProperty b in spec.GetProperty("bundles").EnumerateObject()) manifest.bundles[b.Name] = b.Value;
                    made = new Object[] { manifest };
                    break;
                case "TextAsset":
                    made = new Object[] { new TextAsset(spec.TryGetProperty("text", out JsonElement text) ? text.GetString() : string.Empty) { name = name } };
                    break;
                case "AudioClip":
                    made = new Object[] { new AudioClip { name = name, length = spec.TryGetProperty("length", out JsonElement len) ? len.GetSingle() : 1f } };
                    break;
                default:
                    made = new Object[] { MakeScriptable(type, name, spec) };
                    break;
            }
            built[name] = made;
            return made;
        }

        private static int Int(JsonElement spec, string key, int fallback)
        {
            return spec.TryGetProperty(key, out JsonElement v) ? v.GetInt32() : fallback;
        }

        private static ScriptableObject MakeScriptable(string typeName, string name, JsonElement spec)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .First(t => t.Name == typeName && typeof(ScriptableObject).IsAssignableFrom(t));
            ScriptableObject so = ScriptableObject.CreateInstance(type);
            so.name = name;
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
            foreach (JsonProperty p in spec.EnumerateObject())
            {
                FieldInfo f = type.GetField(p.Name, BindingFlags.Public | BindingFlags.Instance);
                if (f != null) f.SetValue(so, JsonSerializer.Deserialize(p.Value.GetRawText(), f.FieldType, options));
            }
            return so;
        }
    }

    /// <summary>
    /// Downloads after the host's redirects: file: URLs and plain paths are read from disk, http(s)
    /// goes through HttpClient (GET, or POST with body and headers).
    /// </summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient http = new HttpClient();
        internal static readonly Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();

        private readonly Task<byte[]> download;
        private string failure;
        private string cacheKey;
        private AssetBundle bundle;
        private bool bundleRead;

        public string url { get; private set; }

        public WWW(string url) : this(url, (byte[])null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            download = Fetch(Resolve(url), postData, headers);
        }

        private WWW(string url, string cacheKey, byte[] cached)
        {
            this.url = url;
            this.cacheKey = cacheKey;
            download = cached != null ? Task.FromResult(cached) : Fetch(Resolve(url), null, null);
        }

        /// <summary>Kept in memory by URL and version; a cached copy is not downloaded again.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0) { return Cached(url, url + "#v" + version); }

        /// <summary>
        /// The crc argument is ignored in this stub, while Unity checks a nonzero CRC against the
        /// downloaded bundle and refuses to load it on a mismatch.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc = 0) { return Cached(url, url + "#h" + hash); }

        private static WWW Cached(string url, string key)
        {
            return new WWW(url, key, cache.TryGetValue(key, out byte[] data) ? data : null);
        }

        private static string Resolve(string url)
        {
            foreach (KeyValuePair<string, string> r in EngineHost.redirects)
                if (url.StartsWith(r.Key, StringComparison.Ordinal)) return r.Value + url.Substring(r.Key.Length);
            return url;
        }

        private async Task<byte[]> Fetch(string target, byte[] postData, Dictionary<string, string> headers)
        {
            if (!target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                string path = target.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(target).LocalPath : target.Split('?')[0];
                if (File.Exists(path)) return File.ReadAllBytes(path);
                failure = "Couldn't open file " + path;
                return new byte[0];
            }
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false);
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                return body;
            }
            catch (Exception e)
            {
                failure = e.Message;
                return new byte[0];
            }
        }

        public bool isDone { get { return download.IsCompleted; } }

        /// <summary>
        /// Only 0 or 1 in this stub, where Unity's progress rises through fractions while the
        /// download runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }

        /// <summary>Null while downloading and after a good download.</summary>
        public string error { get { return isDone ? failure : null; } }

        public byte[] bytes
        {
            get
            {
                if (!isDone) return new byte[0];
                if (cacheKey != null && failure == null) cache[cacheKey] = download.Result;
                return download.Result;
            }
        }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        /// <summary>Null, with an error in the log, when the data is no bundle.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!bundleRead && isDone)
                {
                    bundleRead = true;
                    bundle = failure == null ? AssetBundle.FromBytes(bytes, url.Split('?')[0].Split('/').Last()) : null;
                    if (bundle == null) Debug.LogError("The AssetBundle '" + url + "' can't be loaded because it is not a valid AssetBundle.");
                }
                return bundle;
            }
        }

        public Texture2D texture { get { return Texture2D.FromImageBytes(bytes, url.Split('?')[0].Split('/').Last()); } }

        /// <summary>
        /// A blank clip named after the URL's last path part; the downloaded data is not decoded,
        /// whereas Unity builds the clip from it.
        /// </summary>
        public AudioClip audioClip { get { return new AudioClip { name = url.Split('?')[0].Split('/').Last() }; } }

        /// <summary>
        /// Does nothing in this stub, where Unity's Dispose stops a running download and frees its
        /// data.
        /// </summary>
        public void Dispose() { }

        /// <summary>Form encoding: spaces become '+', other reserved characters %XX.</summary>
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}
