// Stand-in for the Unity engine (UnityEngine): Material (shader name, properties and keywords kept; no GPU)
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// A material keeps its shader, its properties (colours and vectors, floats, textures with offset and
	/// scale, matrices), keywords and render queue. A property exists if the shader declares it or once it is set.
	public class Material : Object
	{
		Shader m_Shader;
		int m_CustomRenderQueue = -1;
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector4> m_TextureST = new Dictionary<string, Vector4>();
		readonly Dictionary<string, Matrix4x4> m_Matrices = new Dictionary<string, Matrix4x4>();
		readonly List<string> m_Keywords = new List<string>();

		/// The renderer that made this material as its own copy (Renderer.material).
		internal Renderer m_InstanceOwner;

		public Material(Shader shader)
		{
			name = "";
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			m_Shader = source.m_Shader;
			m_CustomRenderQueue = source.m_CustomRenderQueue;
			CopyPropertiesFromMaterial(source);
		}

		/// Setting the shader keeps the properties, adds the ones it declares and resets the render queue to the shader's.
		public Shader shader {
			get { return m_Shader; }
			set {
				m_Shader = value;
				m_CustomRenderQueue = -1;
				if (value == null) return;
				// Each declared property gets a value chosen by its name (textures null, _Cutoff
				// 0.5, every other one a white colour), where Unity takes each property's type and
				// default from the shader.
				foreach (string p in value.m_Properties) {
					if (m_Colors.ContainsKey(p) || m_Floats.ContainsKey(p) || m_Textures.ContainsKey(p) || m_Matrices.ContainsKey(p)) continue;
					if (p.EndsWith("Tex") || p.Contains("Tex_")) m_Textures[p] = null;
					else if (p == "_Cutoff") m_Floats[p] = 0.5f;
					else m_Colors[p] = Color.white;
				}
			}
		}

		public int renderQueue {
			get { return m_CustomRenderQueue >= 0 ? m_CustomRenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
			set { m_CustomRenderQueue = value; }
		}

		/// <summary>
		/// Activates nothing and answers true for every pass index, where Unity sets up that pass
		/// for drawing.
		/// </summary>
		public bool SetPass(int pass) { return true; }

		public bool HasProperty(string propertyName)
		{
			// A property set on the material but not declared by its shader counts here too,
			// whereas Unity's HasProperty asks the shader only.
			if (propertyName == null) return false;
			return m_Colors.ContainsKey(propertyName) || m_Floats.ContainsKey(propertyName) || m_Textures.ContainsKey(propertyName)
				|| m_Matrices.ContainsKey(propertyName)
				|| (m_Shader != null && m_Shader.m_Properties.Contains(propertyName));
		}

		// -- main properties --

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		// -- colours and vectors (one store, as Unity) --

		public void SetColor(string name, Color value) { m_Colors[name] = value; }
		public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : default(Color); }

		public void SetVector(string name, Vector4 value) { m_Colors[name] = value; }

		// -- floats and ints (ints are floats, as Unity) --

		public void SetFloat(string name, float value) { m_Floats[name] = value; }

		// -- textures --

		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
		public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }

		// -- keywords --

		public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }

		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }

		public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

		/// Copies the properties and keywords of mat (not the shader nor the queue).
		public void CopyPropertiesFromMaterial(Material mat)
		{
			if (ReferenceEquals(mat, this)) return;
			m_Colors.Clear(); m_Floats.Clear(); m_Textures.Clear(); m_TextureST.Clear(); m_Matrices.Clear(); m_Keywords.Clear();
			foreach (var kv in mat.m_Colors) m_Colors[kv.Key] = kv.Value;
			foreach (var kv in mat.m_Floats) m_Floats[kv.Key] = kv.Value;
			foreach (var kv in mat.m_Textures) m_Textures[kv.Key] = kv.Value;
			foreach (var kv in mat.m_TextureST) m_TextureST[kv.Key] = kv.Value;
			foreach (var kv in mat.m_Matrices) m_Matrices[kv.Key] = kv.Value;
			m_Keywords.AddRange(mat.m_Keywords);
		}

		/// <summary>
		/// Not a Unity API: builds a material from JSON, using Standard and defaultName when shader
		/// or name is absent; colours read from arrays or r/g/b/a objects keep alpha 1 when it is
		/// missing, and vectors keep w 0.
		/// </summary>
		internal static Material FromJson(JObject json, string defaultName)
		{
			var mat = new Material(Shader.Find((string)json["shader"] ?? "Standard"));
			mat.name = (string)json["name"] ?? defaultName;
			if (json["renderQueue"] != null) mat.renderQueue = (int)json["renderQueue"];
			if ((json["keywords"] ?? json["shaderKeywords"]) is JArray keys) {
				foreach (var k in keys) mat.EnableKeyword((string)k);
			}
			if (json["color"] != null) mat.color = ReadVector(json["color"], true);
			if (json["mainTexture"] != null) mat.mainTexture = LoadTexture(json["mainTexture"]);
			if (json["colors"] is JObject colors) {
				foreach (var kv in colors) mat.SetColor(kv.Key, ReadVector(kv.Value, true));
			}
			if (json["vectors"] is JObject vectors) {
				foreach (var kv in vectors) mat.SetVector(kv.Key, ReadVector(kv.Value, false));
			}
			if (json["floats"] is JObject floats) {
				foreach (var kv in floats) mat.SetFloat(kv.Key, (float)kv.Value);
			}
			if (json["textures"] is JObject textures) {
				foreach (var kv in textures) mat.SetTexture(kv.Key, LoadTexture(kv.Value));
			}
			return mat;
		}

		static Texture LoadTexture(JToken token)
		{
			string path = (string)token;
			return string.IsNullOrEmpty(path) ? null : Resources.Load<Texture>(path);
		}

		static Vector4 ReadVector(JToken token, bool isColor)
		{
			var v = new Vector4(0, 0, 0, isColor ? 1 : 0);
			if (token is JArray a) {
				for (int i = 0; i < a.Count && i < 4; i++) v[i] = (float)a[i];
			}
			else if (token is JObject o) {
				string[] keys = isColor ? new[] { "r", "g", "b", "a" } : new[] { "x", "y", "z", "w" };
				for (int i = 0; i < 4; i++) {
					if (o[keys[i]] != null) v[i] = (float)o[keys[i]];
				}
			}
			return v;
		}
	}
}
