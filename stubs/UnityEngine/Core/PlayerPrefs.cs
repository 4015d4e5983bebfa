// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept as JSON in <persistentDataPath>/PlayerPrefs.json (read at first use, written by Save).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public sealed partial class PlayerPrefs
	{
		internal const string FileName = "PlayerPrefs.json";

		// key -> int, float or string
		static Dictionary<string, object> s_Values;

		internal static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

		static Dictionary<string, object> Values {
			get {
				if (s_Values == null)
					s_Values = Read();
				return s_Values;
			}
		}

		// file: {"key": {"int": 1}, "key2": {"float": 0.5}, "key3": {"string": "s"}}
		static Dictionary<string, object> Read()
		{
			Dictionary<string, object> res = new Dictionary<string, object>();
			string path = FilePath;
			if (!File.Exists(path))
				return res;
			try {
				JObject root = JObject.Parse(File.ReadAllText(path));
				foreach (KeyValuePair<string, JToken> kv in root) {
					JObject v = kv.Value as JObject;
					if (v == null)
						continue;
					if (v["int"] != null)
						res[kv.Key] = (int)v["int"];
					else if (v["float"] != null)
						res[kv.Key] = (float)v["float"];
					else if (v["string"] != null)
						res[kv.Key] = (string)v["string"];
				}
			} catch (Exception e) {
				Debug.LogWarning("PlayerPrefs: can't read " + path + ": " + e.Message);
			}
			return res;
		}

		public static void Save()
		{
			if (s_Values == null)
				return;
			JObject root = new JObject();
			foreach (KeyValuePair<string, object> kv in s_Values) {
				JObject v = new JObject();
				if (kv.Value is int)
					v["int"] = (int)kv.Value;
				else if (kv.Value is float)
					v["float"] = (float)kv.Value;
				else
					v["string"] = (string)kv.Value;
				root[kv.Key] = v;
			}
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Prefs are written as a JSON file under persistentDataPath in this stub, unlike
			// Unity, which keeps them in a platform store such as the Windows registry.
			File.WriteAllText(path, root.ToString());
		}

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, ""); }

		// forgets the values read (the next use reads the file again)
		internal static void ResetCache() { s_Values = null; }
	}
}
