// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager and Scene; the host registers a builder per scene index.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal int m_Index;

		public int buildIndex { get { return m_Index; } }

		public string name {
			get {
				Runtime.SceneEntry e;
				return Runtime.s_Scenes.TryGetValue(m_Index, out e) ? (e.name ?? "") : "";
			}
		}

		public bool isLoaded { get { return m_Index >= 0 && m_Index == Runtime.s_LoadedLevel; } }

		public bool IsValid() { return m_Index >= 0; }

		public GameObject[] GetRootGameObjects() { return Runtime.SceneRoots().ToArray(); }
	}

	public static partial class SceneManager
	{
		/// <summary>At the end of the current frame (at once outside a frame): destroys every object not kept
		/// by DontDestroyOnLoad, runs the builder the host registered for the index, sends OnLevelWasLoaded.</summary>
		public static void LoadScene(int sceneBuildIndex)
		{
			Runtime.RequestLoad(sceneBuildIndex);
		}

		public static void LoadScene(string sceneName)
		{
			int index = Runtime.SceneIndex(sceneName);
			if (index < 0) {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Runtime.RequestLoad(index);
		}

		public static Scene GetActiveScene() { return new Scene { m_Index = Runtime.s_LoadedLevel }; }

		public static int sceneCountInBuildSettings { get { return Runtime.s_Scenes.Count; } }
	}
}
