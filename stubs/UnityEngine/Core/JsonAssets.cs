// Stand-in for the Unity engine (UnityEngine): reading Resources JSON assets (settings ScriptableObjects and prefabs) with Unity's field rules.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Unity has no counterpart to this reader: there a .json file under Resources loads only as a
	/// TextAsset, and prefabs and ScriptableObjects come from Unity's own serialized asset files,
	/// so the JSON layouts read below belong to this stub alone.
	/// </summary>
	internal static class JsonAssets
	{
		/// <summary>Fields as Unity serialises them (public or [SerializeField], private ones of base classes too, not [NonSerialized] /
		/// [NotSerialized]); for engine types also their public settable properties (sharedMaterial, size ...).</summary>
		sealed class UnityContractResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				string ns = objectType.Namespace ?? "";
				if (ns == "System" || ns.StartsWith("System."))
					return base.GetSerializableMembers(objectType);
				List<MemberInfo> res = new List<MemberInfo>();
				// Unlike Unity's script serialization, which never stores C# properties, engine
				// types here also take their public settable properties. The walk goes from the
				// type itself towards its bases until Serialization.IsEngineBase stops it, and it
				// keeps only the first member seen for each name.
				if (Serialization.IsEngineType(objectType)) {
					HashSet<string> names = new HashSet<string>();
					for (Type t = objectType; t != null && !Serialization.IsEngineBase(t); t = t.BaseType) {
						foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
							if (names.Add(f.Name))
								res.Add(f);
						foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
							if (p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && names.Add(p.Name))
								res.Add(p);
					}
					return res;
				}
				foreach (FieldInfo f in Serialization.SerializedFields(objectType))
					res.Add(f);
				return res;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Ignored = false;
				p.Readable = true;
				p.Writable = !(member is PropertyInfo) || ((PropertyInfo)member).GetSetMethod() != null;
				return p;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract c = base.CreateObjectContract(objectType);
				if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface && !objectType.IsValueType) {
					c.DefaultCreator = () => {
						try {
							return Activator.CreateInstance(objectType, true);
						} catch (MissingMethodException) {
							return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
						}
					};
				}
				return c;
			}
		}

		/// <summary>A UnityEngine.Object field: "#path" is an object of the prefab being read ("#" its root), another string a Resources path.</summary>
		sealed class ObjectRefConverter : JsonConverter
		{
			readonly GameObject m_Root;

			public ObjectRefConverter(GameObject root) { m_Root = root; }

			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

			public override bool CanWrite { get { return false; } }

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				JToken tok = JToken.Load(reader);
				if (tok.Type != JTokenType.String)
					return null;
				string s = (string)tok;
				if (s.StartsWith("#"))
					return ResolveInPrefab(m_Root, s.Substring(1), objectType);
				return Resources.Load(s, objectType);
			}
		}

		internal static Object ResolveInPrefab(GameObject root, string path, Type type)
		{
			if ((object)root == null)
				return null;
			Transform t = path.Trim('/').Length == 0 ? root.transform : root.transform.Find(path);
			if (t == null) {
				Debug.LogWarning("Prefab " + root.name + ": no object at #" + path);
				return null;
			}
			if (type == typeof(GameObject) || type == typeof(Object))
				return t.gameObject;
			if (typeof(Component).IsAssignableFrom(type))
				return t.gameObject.GetComponent(type);
			return null;
		}

		/// <summary>Vectors, quaternions, colours and rects as arrays [x,y,z(,w)] or objects {"x":..}.</summary>
		sealed class MathConverter : JsonConverter
		{
			static readonly Type[] s_Types = { typeof(Vector2), typeof(Vector3), typeof(Vector4), typeof(Quaternion), typeof(Color), typeof(Color32), typeof(Rect) };

			public override bool CanConvert(Type objectType) { return Array.IndexOf(s_Types, objectType) >= 0; }

			public override bool CanWrite { get { return false; } }

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

			static float[] Numbers(JToken tok, string[] keys, float[] defaults)
			{
				float[] res = (float[])defaults.Clone();
				if (tok is JArray) {
					JArray a = (JArray)tok;
					for (int i = 0; i < a.Count && i < res.Length; i++)
						res[i] = (float)a[i];
				} else if (tok is JObject) {
					JObject o = (JObject)tok;
					for (int i = 0; i < keys.Length; i++)
						if (o[keys[i]] != null)
							res[i] = (float)o[keys[i]];
				}
				return res;
			}

			public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
			{
				JToken tok = JToken.Load(reader);
				if (tok.Type == JTokenType.Null)
					return existingValue;
				if (t == typeof(Vector2)) {
					float[] n = Numbers(tok, new[] { "x", "y" }, new float[2]);
					return new Vector2(n[0], n[1]);
				}
				if (t == typeof(Vector3)) {
					float[] n = Numbers(tok, new[] { "x", "y", "z" }, new float[3]);
					return new Vector3(n[0], n[1], n[2]);
				}
				if (t == typeof(Vector4)) {
					float[] n = Numbers(tok, new[] { "x", "y", "z", "w" }, new float[4]);
					return new Vector4(n[0], n[1], n[2], n[3]);
				}
				if (t == typeof(Quaternion)) {
					float[] n = Numbers(tok, new[] { "x", "y", "z", "w" }, new float[] { 0f, 0f, 0f, 1f });
					return new Quaternion(n[0], n[1], n[2], n[3]);
				}
				if (t == typeof(Color)) {
					float[] n = Numbers(tok, new[] { "r", "g", "b", "a" }, new float[] { 0f, 0f, 0f, 1f });
					return new Color(n[0], n[1], n[2], n[3]);
				}
				if (t == typeof(Color32)) {
					float[] n = Numbers(tok, new[] { "r", "g", "b", "a" }, new float[] { 0f, 0f, 0f, 255f });
					return new Color32((byte)n[0], (byte)n[1], (byte)n[2], (byte)n[3]);
				}
				float[] r = Numbers(tok, new[] { "x", "y", "width", "height" }, new float[4]);
				return new Rect(r[0], r[1], r[2], r[3]);
			}
		}

		static readonly UnityContractResolver s_Resolver = new UnityContractResolver();

		static JsonSerializer Serializer(GameObject prefabRoot)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings {
				ContractResolver = s_Resolver,
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
				MissingMemberHandling = MissingMemberHandling.Ignore,
				Error = (sender, args) => {
					Debug.LogWarning("JSON asset: " + args.ErrorContext.Error.Message);
					args.ErrorContext.Handled = true;
				}
			};
			settings.Converters.Add(new ObjectRefConverter(prefabRoot));
			settings.Converters.Add(new MathConverter());
			return JsonSerializer.Create(settings);
		}

		/// <summary>Sets the fields of target from a JSON object (fields by name, Unity rules).</summary>
		internal static void Populate(object target, JToken fields, GameObject prefabRoot)
		{
			if (fields == null || fields.Type != JTokenType.Object)
				return;
			using (JsonReader reader = fields.CreateReader())
				Serializer(prefabRoot).Populate(reader, target);
		}

		internal static bool IsPrefab(JObject j)
		{
			return j["components"] != null || j["children"] != null || (j["name"] != null && (j["active"] != null || j["position"] != null));
		}

		/// <summary>A settings asset: a ScriptableObject of the type with the JSON's fields; gets Awake and OnEnable after reading.</summary>
		internal static ScriptableObject LoadScriptable(JObject j, Type type, string name)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serialization.FillNulls(so);
			Populate(so, j, null);
			Serialization.FillNulls(so);
			so.name = name;
			Runtime.RegisterScriptable(so);
			Messages.Call(so, "Awake", null);
			Messages.Call(so, "OnEnable", null);
			return so;
		}

		/// <summary>Another asset (a Material {"shader": name, "mainTexture": path, "color": [..]} ...): a new one with the JSON's fields and settable properties.</summary>
		internal static Object LoadAsset(JObject j, Type type, string name)
		{
			if (type == typeof(Material))
				return Material.FromJson(j, name);
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				return null;
			Object asset = (Object)Activator.CreateInstance(type, true);
			Populate(asset, j, null);
			asset.name = name;
			return asset;
		}

		class PendingFields { public Component component; public JToken fields; }

		/// <summary>A prefab asset: {"name","active","tag","layer","position","rotation" (euler),"scale","components":[{"type","fields","enabled"}],"children":[...]}.
		/// It is not in the scene and gets no messages; Instantiate puts a copy in the scene.</summary>
		internal static GameObject LoadPrefab(JObject j, string name)
		{
			List<PendingFields> pending = new List<PendingFields>();
			GameObject root = Build(j, null, name, pending);
			foreach (PendingFields p in pending)
				Populate(p.component, p.fields, root);
			foreach (PendingFields p in pending)
				Serialization.FillNulls(p.component);
			return root;
		}

		static Vector3 Vec(JToken tok, Vector3 dflt)
		{
			if (tok == null || tok.Type == JTokenType.Null)
				return dflt;
			return (Vector3)tok.ToObject(typeof(Vector3), Serializer(null));
		}

		static GameObject Build(JObject j, Transform parent, string dfltName, List<PendingFields> pending)
		{
			string name = j["name"] != null ? (string)j["name"] : dfltName;
			GameObject go = new GameObject(name ?? "GameObject", true);
			if (j["active"] != null)
				go.m_ActiveSelf = (bool)j["active"];
			if (j["tag"] != null)
				go.tag = (string)j["tag"];
			if (j["layer"] != null)
				go.layer = (int)j["layer"];
			Transform t = go.transform;
			if (parent != null)
				t.AttachSilently(parent);
			t.localPosition = Vec(j["position"], Vector3.zero);
			t.localRotation = Quaternion.Euler(Vec(j["rotation"], Vector3.zero));
			t.localScale = Vec(j["scale"], Vector3.one);
			JArray comps = j["components"] as JArray;
			if (comps != null) {
				HashSet<Component> claimed = new HashSet<Component>();
				foreach (JToken ct in comps) {
					string typeName = ct.Type == JTokenType.String ? (string)ct : (string)ct["type"];
					Type type = Serialization.FindType(typeName, typeof(Component));
					if (type == null) {
						Debug.LogWarning("Prefab " + name + ": no component type " + typeName);
						continue;
					}
					// a component that [RequireComponent] added already is the one the entry describes
					Component c = null;
					if (type == typeof(Transform))
						c = t;
					else
						foreach (Component e in go.m_Components)
							if (e.GetType() == type && !claimed.Contains(e)) {
								c = e;
								break;
							}
					if (c == null)
						c = Runtime.AddComponent(go, type, false);
					if (c == null)
						continue;
					claimed.Add(c);
					if (ct.Type == JTokenType.Object) {
						if (ct["enabled"] != null && c is Behaviour)
							((Behaviour)c).SetEnabledSilently((bool)ct["enabled"]);
						if (ct["fields"] != null)
							pending.Add(new PendingFields { component = c, fields = ct["fields"] });
					}
				}
			}
			JArray children = j["children"] as JArray;
			if (children != null)
				foreach (JToken ch in children)
					if (ch is JObject)
						Build((JObject)ch, t, "GameObject", pending);
			return go;
		}
	}
}
