// Stand-in for the Unity engine (UnityEngine): Host, the calls with which a program plays the part of the Unity player
// (scenes, frames, input, pause and quit). Dump is in its own part (Assets).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Host
	{
		/// <summary>Registers the code that builds scene index (what a Unity scene file would hold).</summary>
		public static void RegisterScene(int index, Action build)
		{
			RegisterScene(index, null, build);
		}

		/// <summary>As RegisterScene(index, build), with a name for Scene.name.</summary>
		public static void RegisterScene(int index, string name, Action build)
		{
			Runtime.s_Scenes[index] = new Runtime.SceneEntry { name = name ?? ("Scene" + index), build = build };
		}

		/// <summary>One frame: fixed steps, Update, coroutines, LateUpdate, camera render messages, OnGUI, end-of-frame
		/// coroutines, pending destroys (then a scene load asked for in the frame). Time.deltaTime is 1/60 * timeScale.</summary>
		public static void Frame()
		{
			Runtime.Frame();
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				Runtime.Frame();
		}

		/// <summary>The finger (touch 0 and mouse button 0) goes down at screen pixels x, y (origin bottom left); seen by the next frame.</summary>
		public static void PointerDown(float x, float y) { Input.QueuePointer(0, x, y); }

		public static void PointerMove(float x, float y) { Input.QueuePointer(1, x, y); }

		public static void PointerUp() { Input.QueuePointer(2, 0f, 0f); }

		/// <summary>The key is pressed during the next frame (GetKeyDown/GetKey) and released in the one after (GetKeyUp).</summary>
		public static void Key(KeyCode k) { Input.QueueKey(k); }

		/// <summary>Sends OnApplicationPause(paused) to the scripts of active objects.</summary>
		public static void Pause(bool paused)
		{
			Runtime.Broadcast("OnApplicationPause", paused);
		}

		/// <summary>OnApplicationQuit to the scripts of active objects, then every object is destroyed and PlayerPrefs saved.</summary>
		public static void Quit()
		{
			Runtime.Broadcast("OnApplicationQuit", null);
			Runtime.DestroyAll();
			PlayerPrefs.Save();
			QuitRequested = true;
		}

		/// <summary>Set by Application.Quit (and Quit): the program should stop.</summary>
		public static bool QuitRequested { get; set; }

		/// <summary>Exceptions thrown by scripts' messages and coroutines (Unity logs them and goes on).</summary>
		public static IList<Exception> Exceptions { get { return Runtime.Exceptions; } }

		/// <summary>For tests: every object goes at once (kept ones too, with OnDisable/OnDestroy), registered scenes,
		/// Time, Input, Screen, Application settings, PlayerPrefs cache and loaded Resources are forgotten.</summary>
		public static void Reset()
		{
			Runtime.Reset();
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Application.Reset();
			PlayerPrefs.ResetCache();
			Resources.ClearCache();
			QuitRequested = false;
		}
	}
}
