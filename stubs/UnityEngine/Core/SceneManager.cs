// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager and Scene; the host registers a builder per scene index.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal int m_Index;
		internal bool m_Valid;
		internal string m_Name;

		public string name {
			get {
				if (m_Name != null)
					return m_Name;
				Runtime.SceneEntry e;
				return Runtime.s_Scenes.TryGetValue(m_Index, out e) ? (e.name ?? "") : "";
			}
		}

		/// <summary>As Unity names it: "Assets/<name>.unity" (empty for no scene).</summary>
		public string path { get { return m_Valid && m_Name == null && name.Length > 0 ? "Assets/" + name + ".unity" : ""; } }

		public bool IsValid() { return m_Valid; }

		public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Valid == rhs.m_Valid && lhs.m_Index == rhs.m_Index && lhs.m_Name == rhs.m_Name; }
		public static bool operator !=(Scene lhs, Scene rhs) { return !(lhs == rhs); }
		public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
		public override int GetHashCode() { return m_Index; }

		internal static Scene Active() { return new Scene { m_Index = Runtime.s_LoadedLevel, m_Valid = true }; }
		internal static Scene DontDestroyOnLoad() { return new Scene { m_Index = -1, m_Valid = true, m_Name = "DontDestroyOnLoad" }; }
	}

	public static partial class SceneManager
	{
		/// <summary>At the end of the current frame (at once outside a frame): destroys every object not kept
		/// by DontDestroyOnLoad, runs the builder the host registered for the index, sends OnLevelWasLoaded.</summary>
		public static void LoadScene(int sceneBuildIndex)
		{
			Runtime.RequestLoad(sceneBuildIndex);
		}

		public static Scene GetActiveScene() { return Scene.Active(); }
	}
}
