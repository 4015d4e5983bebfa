// Stand-in for the Unity engine (UnityEngine): the player loop inside the engine (objects, life-cycle messages, frames, destroys, scene loads).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Runtime
	{
		// scene GameObjects in creation order (not prefab assets, not destroyed ones)
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();

		class PendingDestroy { public Object obj; public double time; }
		static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();

		internal class SceneEntry { public string name; public Action build; }
		internal static readonly Dictionary<int, SceneEntry> s_Scenes = new Dictionary<int, SceneEntry>();
		static int s_PendingScene = -1;
		internal static int s_LoadedLevel = -1;
		internal static string s_LoadedLevelName = "";

		internal static bool InFrame;
		internal static readonly List<Exception> Exceptions = new List<Exception>();

		// --- registry ---

		internal static void Register(GameObject go) { s_Objects.Add(go); }

		internal static void RegisterScriptable(ScriptableObject so) { s_Scriptables.Add(so); }

		internal static void RegisterBehaviour(MonoBehaviour b) { s_Behaviours.Add(b); }

		internal static List<GameObject> SceneObjects()
		{
			List<GameObject> res = new List<GameObject>(s_Objects.Count);
			foreach (GameObject go in s_Objects)
				if (!go.m_Destroyed)
					res.Add(go);
			return res;
		}

		internal static List<GameObject> SceneRoots()
		{
			List<GameObject> res = new List<GameObject>();
			foreach (GameObject go in s_Objects)
				if (!go.m_Destroyed && go.transform.parent == null)
					res.Add(go);
			return res;
		}

		/// <summary>Live objects of the type: GameObjects and components of (active, unless includeInactive) scene objects, ScriptableObjects.</summary>
		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			List<Object> res = new List<Object>();
			if (type == typeof(GameObject) || type.IsAssignableFrom(typeof(GameObject))) {
				foreach (GameObject go in s_Objects)
					if (!go.m_Destroyed && (includeInactive || go.activeInHierarchy))
						res.Add(go);
			}
			if (type == typeof(Object) || typeof(Component).IsAssignableFrom(type) || type.IsInterface) {
				foreach (GameObject go in s_Objects) {
					if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
						continue;
					foreach (Component c in go.m_Components)
						if (!c.m_Destroyed && type.IsInstanceOfType(c))
							res.Add(c);
				}
			}
			if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsInterface) {
				foreach (ScriptableObject so in s_Scriptables)
					if (!so.m_Destroyed && type.IsInstanceOfType(so))
						res.Add(so);
			}
			return res;
		}

		// --- components and life cycle ---

		internal static Component AddComponent(GameObject go, Type type, bool messages)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type)) {
				Debug.LogError("AddComponent asking for invalid type");
				return null;
			}
			if ((object)go == null || go.m_Destroyed)
				return null;
			if (type == typeof(Transform))
				return go.transform;
			if (type.IsAbstract || type.ContainsGenericParameters) {
				Debug.LogError("Cannot add component of type '" + type.Name + "' because it is abstract.");
				return null;
			}
			if (type.IsDefined(typeof(DisallowMultipleComponent), true)) {
				foreach (Component other in go.m_Components)
					if (!other.m_Destroyed && other.GetType() == type) {
						Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
						return null;
					}
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (Type rt in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
					if (rt != null && !rt.IsAbstract && go.GetComponent(rt) == null)
						AddComponent(go, rt, messages);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			Serialization.FillNulls(c);
			go.m_Components.Add(c);
			if (go.m_IsAsset)
				return c;
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
				s_Behaviours.Add(mb);
			if (messages && go.m_ActiveCached)
				Wake(c);
			return c;
		}

		// Awake (once) then OnEnable, on an active object
		static void Wake(Component c)
		{
			if (c.m_Destroyed)
				return;
			if (!c.m_Awoken) {
				c.m_Awoken = true;
				if (c is MonoBehaviour)
					Messages.Call(c, "Awake", null);
			}
			Behaviour b = c as Behaviour;
			if ((object)b != null && b.enabled && !b.m_EnableSent && !c.m_Destroyed && c.gameObject.m_ActiveCached) {
				b.m_EnableSent = true;
				Messages.Call(c, "OnEnable", null);
			}
		}

		static void Sleep(Component c)
		{
			Behaviour b = c as Behaviour;
			if ((object)b != null && b.m_EnableSent) {
				b.m_EnableSent = false;
				Messages.Call(c, "OnDisable", null);
			}
		}

		/// <summary>Brings the messages of go's subtree in line with activeInHierarchy (Awake/OnEnable or OnDisable).</summary>
		internal static void RefreshActive(GameObject go)
		{
			if ((object)go == null || go.m_IsAsset || go.m_Destroyed)
				return;
			bool now = go.activeInHierarchy;
			if (now != go.m_ActiveCached) {
				go.m_ActiveCached = now;
				foreach (Component c in go.m_Components.ToArray()) {
					if (go.m_ActiveCached != now)
						break;
					if (now)
						Wake(c);
					else
						Sleep(c);
				}
				if (!now)
					foreach (Component c in go.m_Components.ToArray())
						if (c is MonoBehaviour)
							Coroutines.StopAll((MonoBehaviour)c);
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
				RefreshActive(child.gameObject);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			GameObject go = b.gameObject;
			if ((object)go == null || go.m_IsAsset || go.m_Destroyed || b.m_Destroyed)
				return;
			if (b.enabled) {
				if (go.m_ActiveCached)
					Wake(b);
			} else {
				Sleep(b);
			}
		}

		// --- messages to everything ---

		/// <summary>Calls the method on every MonoBehaviour of an active go (enabled or not); true if one had it.</summary>
		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			bool received = false;
			// messages are not sent to inactive objects
			if (go.m_Destroyed || !go.activeInHierarchy)
				return false;
			foreach (Component c in go.m_Components.ToArray()) {
				if (c.m_Destroyed || !(c is MonoBehaviour))
					continue;
				if (Messages.Has(c, methodName)) {
					received = true;
					Messages.CallByName(c, methodName, value, false);
				}
			}
			return received;
		}

		/// <summary>Sends the message to every script of every active scene object (and to ScriptableObjects if asked).</summary>
		internal static void Broadcast(string methodName, object arg)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (!b.m_Destroyed && b.gameObject.activeInHierarchy)
					Messages.Call(b, methodName, arg);
		}

		static void RunStarts()
		{
			// objects made by Start get theirs in the same pass
			for (int pass = 0; pass < 10; pass++) {
				bool any = false;
				foreach (MonoBehaviour b in s_Behaviours.ToArray()) {
					if (b.m_Started || b.m_Destroyed || !b.m_EnableSent)
						continue;
					b.m_Started = true;
					any = true;
					object res = Messages.Call(b, "Start", null);
					System.Collections.IEnumerator routine = res as System.Collections.IEnumerator;
					if (routine != null && !b.m_Destroyed)
						Coroutines.Start(b, routine, null);
				}
				if (!any)
					break;
			}
		}

		static void RunMessage(string name)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_Started && b.m_EnableSent && !b.m_Destroyed)
					Messages.Call(b, name, null);
		}

		// --- the frame ---

		/// <summary>One frame: input, Start, fixed steps, invokes, Update, coroutines, LateUpdate, camera render messages,
		/// OnGUI, end-of-frame coroutines, pending destroys, then a scene load asked for during the frame.</summary>
		internal static void Frame()
		{
			if (InFrame)
				throw new InvalidOperationException("Host.Frame called from inside a frame");
			InFrame = true;
			try {
				Time.BeginFrame();
				Input.BeginFrame();
				RunStarts();
				while (Time.NextFixedStep()) {
					RunMessage("FixedUpdate");
					Coroutines.RunFixed();
				}
				Time.EndFixedSteps();
				RunStarts();
				Invokes.Run();
				RunMessage("Update");
				Coroutines.RunNormal();
				RunMessage("LateUpdate");
				RenderCameras();
				// OnGUI is sent once per frame here, with no event behind it. Unity calls OnGUI at
				// least twice a frame (a Layout and a Repaint event) and again for each input
				// event.
				RunMessage("OnGUI");
				Coroutines.RunEndOfFrame();
				RunPendingDestroys();
				s_Behaviours.RemoveAll(b => b.m_Destroyed);
			} finally {
				InFrame = false;
			}
			// Unity loads a scene asked for during a frame at the end of that frame
			if (s_PendingScene >= 0) {
				int n = s_PendingScene;
				s_PendingScene = -1;
				LoadNow(n);
			}
		}

		static void RenderCameras()
		{
			List<Camera> cams = new List<Camera>(Camera.allCameras);
			// stable sort by depth
			List<KeyValuePair<int, Camera>> order = new List<KeyValuePair<int, Camera>>();
			for (int i = 0; i < cams.Count; i++)
				order.Add(new KeyValuePair<int, Camera>(i, cams[i]));
			order.Sort((a, b) => a.Value.depth != b.Value.depth ? a.Value.depth.CompareTo(b.Value.depth) : a.Key.CompareTo(b.Key));
			foreach (KeyValuePair<int, Camera> kv in order) {
				Camera cam = kv.Value;
				if (cam.m_Destroyed || !cam.isActiveAndEnabled)
					continue;
				Camera.current = cam;
				try {
					// Only OnPreRender and OnPostRender reach the camera's enabled scripts here,
					// one right after the other, and nothing is drawn. Unity also sends OnPreCull
					// before them and OnRenderImage after the image is rendered.
					SendToEnabled(cam.gameObject, "OnPreRender");
					SendToEnabled(cam.gameObject, "OnPostRender");
				} finally {
					Camera.current = null;
				}
			}
		}

		static void SendToEnabled(GameObject go, string name)
		{
			if (go.m_Destroyed)
				return;
			foreach (Component c in go.m_Components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if ((object)b != null && !b.m_Destroyed && b.m_EnableSent)
					Messages.Call(b, name, null);
			}
		}

		// --- destroying ---

		internal static void ScheduleDestroy(Object obj, float t)
		{
			double when = Time.s_Time + Math.Max(0f, t);
			foreach (PendingDestroy p in s_PendingDestroys)
				if (ReferenceEquals(p.obj, obj)) {
					p.time = Math.Min(p.time, when);
					return;
				}
			s_PendingDestroys.Add(new PendingDestroy { obj = obj, time = when });
		}

		static void RunPendingDestroys()
		{
			for (int guard = 0; guard < 100; guard++) {
				List<PendingDestroy> due = s_PendingDestroys.FindAll(p => p.time <= Time.s_Time + 1e-9);
				if (due.Count == 0)
					break;
				s_PendingDestroys.RemoveAll(p => due.Contains(p));
				foreach (PendingDestroy p in due)
					DestroyNow(p.obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			GameObject go = obj as GameObject;
			if ((object)go != null) {
				DestroyGameObject(go);
				return;
			}
			Transform tfm = obj as Transform;
			if ((object)tfm != null) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Component c = obj as Component;
			if ((object)c != null) {
				if (!c.gameObject.m_IsAsset) {
					Sleep(c);
					if (c.m_Awoken && c is MonoBehaviour)
						Messages.Call(c, "OnDestroy", null);
				}
				ForgetComponent(c);
				c.gameObject.m_Components.Remove(c);
				c.m_Destroyed = true;
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if ((object)so != null) {
				Messages.Call(so, "OnDisable", null);
				Messages.Call(so, "OnDestroy", null);
				s_Scriptables.Remove(so);
			}
			obj.m_Destroyed = true;
		}

		static void ForgetComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null) {
				Coroutines.StopAll(mb);
				Invokes.Cancel(mb, null);
			}
		}

		static void Collect(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.m_Children)
				Collect(child.gameObject, list);
		}

		// OnDisable for the whole tree, then OnDestroy, then the objects are gone
		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(root, all);
			if (!root.m_IsAsset) {
				foreach (GameObject go in all) {
					if (!go.m_ActiveCached)
						continue;
					go.m_ActiveCached = false;
					foreach (Component c in go.m_Components.ToArray())
						Sleep(c);
				}
				foreach (GameObject go in all)
					foreach (Component c in go.m_Components.ToArray())
						if (c.m_Awoken && !c.m_Destroyed && c is MonoBehaviour)
							Messages.Call(c, "OnDestroy", null);
			}
			if (!root.m_Destroyed)
				root.transform.AttachSilently(null);
			foreach (GameObject go in all) {
				foreach (Component c in go.m_Components) {
					ForgetComponent(c);
					c.m_Destroyed = true;
				}
				go.m_Destroyed = true;
			}
			s_Objects.RemoveAll(g => g.m_Destroyed);
		}

		// --- scenes ---

		internal static void RequestLoad(int index)
		{
			if (!s_Scenes.ContainsKey(index)) {
				Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (InFrame)
				s_PendingScene = index;
			else
				LoadNow(index);
		}

		/// <summary>Destroys every object not kept (DontDestroyOnLoad, or hideFlags DontSave), builds scene n, sends OnLevelWasLoaded(n).</summary>
		static void LoadNow(int index)
		{
			SceneEntry scene;
			if (!s_Scenes.TryGetValue(index, out scene))
				return;
			foreach (GameObject go in SceneRoots())
				if (!go.m_DontDestroyOnLoad && (go.hideFlags & HideFlags.DontSave) == 0)
					DestroyNow(go);
			s_PendingDestroys.RemoveAll(p => p.obj.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_LoadedLevel = index;
			s_LoadedLevelName = scene.name ?? "";
			Time.LevelLoaded();
			if (scene.build != null) {
				try {
					scene.build();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			Broadcast("OnLevelWasLoaded", index);
		}

		// --- the host's calls ---

		/// <summary>Every object goes at once (with OnDisable/OnDestroy), kept ones too.</summary>
		internal static void DestroyAll()
		{
			foreach (GameObject go in SceneRoots())
				DestroyNow(go);
			foreach (ScriptableObject so in s_Scriptables.ToArray())
				DestroyNow(so);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_PendingDestroys.Clear();
		}

		internal static void Reset()
		{
			DestroyAll();
			s_Scriptables.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			s_Scenes.Clear();
			s_PendingScene = -1;
			s_LoadedLevel = -1;
			s_LoadedLevelName = "";
			Exceptions.Clear();
			InFrame = false;
			Camera.current = null;
		}
	}
}
