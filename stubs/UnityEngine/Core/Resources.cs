// Stand-in for the Unity engine (UnityEngine): Resources, reading <Resources.Root>/<path>.json (settings assets, prefabs), <path>.png (textures), text files (TextAsset).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public sealed partial class Resources
	{
		/// <summary>The Resources folder (default: Resources beside the program; the build copies src/Assets/Resources there).</summary>
		public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		// one asset per path, as in Unity (a second Load gives the same object)
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>The asset at the path (no extension) if it is of the type, else null.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
				return null;
			Type type = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim().Trim('/');
			// a text file read as TextAsset is another asset than what the same path gives otherwise
			string key = type == typeof(TextAsset) ? path + "|text" : path;
			Object asset;
			if (!s_Cache.TryGetValue(key, out asset) || asset == null) {
				asset = Read(path, type);
				if (asset != null)
					s_Cache[key] = asset;
			}
			return Pick(asset, type);
		}

		static Object Pick(Object asset, Type type)
		{
			if (asset == null)
				return null;
			if (type.IsInstanceOfType(asset))
				return asset;
			GameObject go = asset as GameObject;
			if ((object)go != null && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			return null;
		}

		static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		static Object Read(string path, Type type)
		{
			string file = Path.Combine(Root, path);
			string name = Path.GetFileName(path);
			if (File.Exists(file + ".png") && (type == typeof(Object) || type.IsAssignableFrom(typeof(Texture2D)))) {
				Texture2D tex = Texture2D.LoadPngFile(file + ".png");
				if (tex != null)
					tex.name = name;
				return tex;
			}
			if (type == typeof(TextAsset)) {
				foreach (string ext in s_TextExtensions)
					if (File.Exists(file + ext)) {
						TextAsset text = new TextAsset(File.ReadAllBytes(file + ext));
						text.name = name;
						return text;
					}
				return null;
			}
			if (!File.Exists(file + ".json"))
				return null;
			JObject j;
			try {
				j = JObject.Parse(File.ReadAllText(file + ".json"));
			} catch (Exception e) {
				Debug.LogError("Resources: can't read " + file + ".json: " + e.Message);
				return null;
			}
			Type soType = null;
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
				soType = type;
			if (j["$type"] != null) {
				Type t = Serialization.FindType((string)j["$type"], typeof(ScriptableObject));
				if (t != null && type.IsAssignableFrom(t))
					soType = t;
			}
			if (soType != null) {
				j.Remove("$type");
				return JsonAssets.LoadScriptable(j, soType, name);
			}
			if (JsonAssets.IsPrefab(j) && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
				return JsonAssets.LoadPrefab(j, name);
			// another asset type (a Material ...): a new one with the JSON's fields and settable properties
			if (type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				return JsonAssets.LoadAsset(j, type, name);
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		/// <summary>Forgets the asset: the next Load of its path reads it again.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, Object> kv in s_Cache)
				if (ReferenceEquals(kv.Value, assetToUnload))
					keys.Add(kv.Key);
			foreach (string k in keys)
				s_Cache.Remove(k);
		}

		/// <summary>Every loaded object of the type, inactive ones too.</summary>
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> res = new List<T>();
			foreach (Object o in FindObjectsOfTypeAll(typeof(T)))
				res.Add((T)o);
			return res.ToArray();
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> res = Runtime.FindObjects(type, true);
			foreach (Object o in s_Cache.Values) {
				if (o == null)
					continue;
				if (type.IsInstanceOfType(o) && !res.Contains(o))
					res.Add(o);
			}
			return res.ToArray();
		}

		internal static void ClearCache() { s_Cache.Clear(); }
	}

	/// <summary>An engine operation that runs in the background; here it is done at once.</summary>
	public class AsyncOperation : YieldInstruction
	{
	}
}
