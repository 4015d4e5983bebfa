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

		internal readonly List<string> m_Properties = new List<string>();
		int m_RenderQueue;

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

		/// The queue of the shader's tags: 3000 for transparent shaders, else 2000 (Geometry).
		public int renderQueue { get { return m_RenderQueue; } }

		// -- global state --

		static readonly Dictionary<string, Color> s_GlobalColors = new Dictionary<string, Color>();

		public static Color GetGlobalColor(string name) { Color c; return s_GlobalColors.TryGetValue(name, out c) ? c : default(Color); }

		public static void SetGlobalVector(string name, Vector4 value) { s_GlobalColors[name] = value; }
		public static Vector4 GetGlobalVector(string name) { return GetGlobalColor(name); }
	}
}
