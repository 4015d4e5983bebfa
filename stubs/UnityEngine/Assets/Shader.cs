// Stand-in for the Unity engine (UnityEngine): Shader (names, declared properties, global state; no GPU)
using System.Collections.Generic;

namespace UnityEngine
{
	/// A shader is its name. Find never answers null: every name is a shader (one instance per name).
	/// The properties it declares follow its name: Unity's Unlit/Texture and Unlit/Transparent have _MainTex,
	/// Unlit/Color has _Color, BelderoUber/<RGBA|RGB+A>/<T|TC|TV|TVC>/... have _MainTex, _MainTex_Alpha with
	/// RGB+A, _Color with TC/TVC; any other shader has _MainTex and _Color.
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
		static readonly List<string> s_PropertyNames = new List<string>();

		internal readonly List<string> m_Properties = new List<string>();
		int m_RenderQueue;

		public int maximumLOD = -1;

		Shader(string shaderName)
		{
			name = shaderName;
			m_RenderQueue = shaderName.Contains("Transparent") || shaderName.StartsWith("Sprites/") ? 3000 : 2000;
			if (shaderName == "Unlit/Texture" || shaderName == "Unlit/Transparent") {
				m_Properties.Add("_MainTex");
			}
			else if (shaderName == "Unlit/Transparent Cutout") {
				m_Properties.Add("_MainTex");
				m_Properties.Add("_Cutoff");
			}
			else if (shaderName == "Unlit/Color") {
				m_Properties.Add("_Color");
			}
			else if (shaderName.StartsWith("BelderoUber/")) {
				string[] parts = shaderName.Split('/');
				m_Properties.Add("_MainTex");
				if (parts.Length > 1 && parts[1] == "RGB+A") m_Properties.Add("_MainTex_Alpha");
				if (parts.Length > 2 && (parts[2] == "TC" || parts[2] == "TVC")) m_Properties.Add("_Color");
			}
			else {
				m_Properties.Add("_MainTex");
				m_Properties.Add("_Color");
			}
		}

		public static Shader Find(string name)
		{
			if (name == null) name = "";
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || shader == null) {
				shader = new Shader(name);
				s_Shaders[name] = shader;
			}
			return shader;
		}

		public bool isSupported { get { return true; } }

		/// The queue of the shader's tags: 3000 for transparent shaders, else 2000 (Geometry).
		public int renderQueue { get { return m_RenderQueue; } }

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_PropertyIds.TryGetValue(name, out id)) {
				id = s_PropertyNames.Count;
				s_PropertyIds[name] = id;
				s_PropertyNames.Add(name);
			}
			return id;
		}

		internal static string IDToProperty(int id)
		{
			return id >= 0 && id < s_PropertyNames.Count ? s_PropertyNames[id] : "";
		}

		// -- global state --

		static readonly Dictionary<string, Color> s_GlobalColors = new Dictionary<string, Color>();
		static readonly Dictionary<string, float> s_GlobalFloats = new Dictionary<string, float>();
		static readonly Dictionary<string, Texture> s_GlobalTextures = new Dictionary<string, Texture>();
		static readonly Dictionary<string, Matrix4x4> s_GlobalMatrices = new Dictionary<string, Matrix4x4>();
		static readonly List<string> s_GlobalKeywords = new List<string>();

		public static void SetGlobalColor(string name, Color value) { s_GlobalColors[name] = value; }
		public static void SetGlobalColor(int nameID, Color value) { SetGlobalColor(IDToProperty(nameID), value); }
		public static Color GetGlobalColor(string name) { Color c; return s_GlobalColors.TryGetValue(name, out c) ? c : default(Color); }
		public static Color GetGlobalColor(int nameID) { return GetGlobalColor(IDToProperty(nameID)); }

		public static void SetGlobalVector(string name, Vector4 value) { s_GlobalColors[name] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { SetGlobalVector(IDToProperty(nameID), value); }
		public static Vector4 GetGlobalVector(string name) { return GetGlobalColor(name); }
		public static Vector4 GetGlobalVector(int nameID) { return GetGlobalVector(IDToProperty(nameID)); }

		public static void SetGlobalFloat(string name, float value) { s_GlobalFloats[name] = value; }
		public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(IDToProperty(nameID), value); }
		public static float GetGlobalFloat(string name) { float f; return s_GlobalFloats.TryGetValue(name, out f) ? f : 0f; }
		public static float GetGlobalFloat(int nameID) { return GetGlobalFloat(IDToProperty(nameID)); }

		public static void SetGlobalInt(string name, int value) { SetGlobalFloat(name, value); }
		public static void SetGlobalInt(int nameID, int value) { SetGlobalFloat(nameID, value); }
		public static int GetGlobalInt(string name) { return (int)GetGlobalFloat(name); }
		public static int GetGlobalInt(int nameID) { return (int)GetGlobalFloat(nameID); }

		public static void SetGlobalTexture(string name, Texture value) { s_GlobalTextures[name] = value; }
		public static void SetGlobalTexture(int nameID, Texture value) { SetGlobalTexture(IDToProperty(nameID), value); }
		public static Texture GetGlobalTexture(string name) { Texture t; return s_GlobalTextures.TryGetValue(name, out t) ? t : null; }
		public static Texture GetGlobalTexture(int nameID) { return GetGlobalTexture(IDToProperty(nameID)); }

		public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_GlobalMatrices[name] = value; }
		public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { SetGlobalMatrix(IDToProperty(nameID), value); }
		public static Matrix4x4 GetGlobalMatrix(string name) { Matrix4x4 m; return s_GlobalMatrices.TryGetValue(name, out m) ? m : Matrix4x4.identity; }
		public static Matrix4x4 GetGlobalMatrix(int nameID) { return GetGlobalMatrix(IDToProperty(nameID)); }

		public static void EnableKeyword(string keyword) { if (!s_GlobalKeywords.Contains(keyword)) s_GlobalKeywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_GlobalKeywords.Remove(keyword); }
		public static bool IsKeywordEnabled(string keyword) { return s_GlobalKeywords.Contains(keyword); }

		public static int globalMaximumLOD = int.MaxValue;
	}
}
