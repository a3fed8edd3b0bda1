using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using library.data;

namespace library.sys {
	/// <summary>
	/// The game's asset store: JSON and CSV data from Resources or from a registered bundle, sprite
	/// sheets, and the assets that AssetLoader downloads, kept by name.
	/// </summary>
	public class Assets {
		protected static Assets instance;

		private Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
		private Dictionary<string, Dictionary<string, object>> jsonCache = new Dictionary<string, Dictionary<string, object>>();
		private Dictionary<string, List<Dictionary<string, object>>> csvCache = new Dictionary<string, List<Dictionary<string, object>>>();
		private Dictionary<string, Sprite[]> spriteSheets = new Dictionary<string, Sprite[]>();
		private Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();
		private Dictionary<string, GameObject> particles = new Dictionary<string, GameObject>();
		private Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		private Dictionary<string, ScriptableObject> spineAssets = new Dictionary<string, ScriptableObject>();
		private Dictionary<string, object> externals = new Dictionary<string, object>();

		public static Assets getInstance() {
			if (instance == null) {
				instance = new Assets();
			}
			return instance;
		}

		protected Assets() {
		}

		/// <summary>
		/// The text asset from Resources when bundle is null, else from the bundle registered under
		/// that name; null when there is none.
		/// </summary>
		private TextAsset getText(string name, string bundle) {
			if (bundle == null) {
				return Resources.Load<TextAsset>(name);
			}
			if (bundles.ContainsKey(bundle)) {
				return bundles[bundle].LoadAsset<TextAsset>(name);
			}
			return null;
		}

		/// <summary>
		/// The map parsed from the named JSON text, or null. With cache set the map is kept and
		/// given again on the next call.
		/// </summary>
		public Dictionary<string, object> getJson(string name, string bundle, bool cache) {
			string key = bundle + "/" + name;
			if (jsonCache.ContainsKey(key)) {
				return jsonCache[key];
			}

			TextAsset text = getText(name, bundle);
			if (text == null) {
				Debug.LogWarning("Missing json: " + name);
				return null;
			}

			Dictionary<string, object> result = new JsonSerialiser().deserialise(text.text);
			if (cache && result != null) {
				jsonCache[key] = result;
			}
			return result;
		}

		/// <summary>
		/// The rows of the CSV text file in Resources, keyed by the header; null when there is none.
		/// With cache set the rows are kept under name.
		/// </summary>
		public List<Dictionary<string, object>> getCSVVector(string name, string file, bool cache) {
			if (csvCache.ContainsKey(name)) {
				return csvCache[name];
			}

			TextAsset text = getText(Path.ChangeExtension(file, null), null);
			if (text == null) {
				return null;
			}

			List<Dictionary<string, object>> rows = new CSVParser().parseNew(text.bytes);
			if (cache) {
				csvCache[name] = rows;
			}
			return rows;
		}

		/// <summary>
		/// Every object of the type at the Resources path: the assets in that folder, or the one asset.
		/// </summary>
		public object[] loadObjects(string sheet, string bundle, Type type) {
			return Resources.LoadAll(sheet, type);
		}

		/// <summary>
		/// The sprites of the sheet in the bundle registered under that name, else from the sheets
		/// kept by loadBundleSpriteSheet; null when neither has it.
		/// </summary>
		public Sprite[] getSpriteSheet(string bundle, string sheet) {
			if (bundle != null && bundles.ContainsKey(bundle)) {
				Sprite[] sprites = bundles[bundle].LoadAssetWithSubAssets<Sprite>(sheet);
				if (sprites.Length > 0) {
					return sprites;
				}
			}
			if (sheet != null && spriteSheets.ContainsKey(sheet)) {
				return spriteSheets[sheet];
			}
			return null;
		}

		/// <summary>
		/// A new blank sprite each call, so callers may rename it.
		/// </summary>
		public Sprite getDefaultSprite() {
			Texture2D texture = new Texture2D(32, 32);
			Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100);
			sprite.name = "default";
			return sprite;
		}

		/// <summary>
		/// Keeps each of the bundle's assets of that kind under its name.
		/// </summary>
		private static void keep<T>(AssetBundle bundle, Dictionary<string, T> store) where T : UnityEngine.Object {
			foreach (T asset in bundle.LoadAllAssets<T>()) {
				store[asset.name] = asset;
			}
		}

		public void loadBundleAudioClip(AssetBundle bundle) {
			keep(bundle, audioClips);
		}

		public void loadBundleParticles(AssetBundle bundle) {
			keep(bundle, particles);
		}

		public void loadBundleSpriteSheet(AssetBundle bundle) {
			foreach (string name in bundle.GetAllAssetNames()) {
				Sprite[] sprites = bundle.LoadAssetWithSubAssets<Sprite>(name);
				if (sprites.Length > 0) {
					spriteSheets[name] = sprites;
				}
			}
		}

		public void loadBundlePrefabs(AssetBundle bundle) {
			keep(bundle, prefabs);
		}

		public void loadBundleSpineAssets(AssetBundle bundle) {
			keep(bundle, spineAssets);
		}

		public void registerBundle(AssetBundle bundle, string name) {
			bundles[name] = bundle;
		}

		public void registerExternal(string name, Texture2D texture) {
			externals[name] = texture;
		}

		public void registerExternal(string name, AudioClip clip) {
			externals[name] = clip;
		}

		public void registerExternal(string name, byte[] bytes) {
			externals[name] = bytes;
		}
	}
}
