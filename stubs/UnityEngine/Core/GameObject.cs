// Stand-in for the Unity engine (UnityEngine): GameObject and SendMessageOptions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each object keeps its components in a list headed by its Transform and registers with the
	/// runtime unless it is a prefab asset. Finds, component lookups and SendMessage walk that list
	/// and the transform hierarchy, skipping destroyed components.
	/// </summary>
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		Transform m_Transform;
		internal bool m_ActiveSelf = true;
		// the state that OnEnable/OnDisable were last sent for (scene objects only)
		internal bool m_ActiveCached;
		// a prefab loaded from Resources: not in the scene, receives no messages
		internal bool m_IsAsset;
		internal bool m_DontDestroyOnLoad;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false)
		{
			Runtime.RefreshActive(this);
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			Runtime.RefreshActive(this);
			if (components != null)
				foreach (Type t in components)
					AddComponent(t);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_IsAsset = asset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!asset)
				Runtime.Register(this);
		}

		public Transform transform { get { return m_Transform; } }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy {
			get {
				if (m_Destroyed)
					return false;
				Transform p = m_Transform.parent;
				return m_ActiveSelf && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		[Obsolete("use activeSelf / activeInHierarchy / SetActive")]
		public bool active {
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		/// <summary>Activates or deactivates the object: OnEnable/OnDisable (and a first Awake) go to the affected objects.</summary>
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			Runtime.RefreshActive(this);
		}

		public string tag {
			get { return m_Tag; }
			// Any string is accepted here, and null or empty becomes "Untagged"; Unity throws for
			// a tag that is not defined in its tag list.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		/// <summary>
		/// Only compares the strings; Unity reports an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string tag) { return m_Tag == tag; }

		/// <summary>
		/// Any int is stored; Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		/// <summary>The loaded scene (the DontDestroyOnLoad one for kept objects); not valid for a prefab asset.</summary>
		public UnityEngine.SceneManagement.Scene scene {
			get {
				if (m_IsAsset || m_Destroyed)
					return new UnityEngine.SceneManagement.Scene { m_Index = -1 };
				GameObject root = m_Transform.root.gameObject;
				return root.m_DontDestroyOnLoad ? UnityEngine.SceneManagement.Scene.DontDestroyOnLoad() : UnityEngine.SceneManagement.Scene.Active();
			}
		}

		// --- finding ---

		/// <summary>The first active object with the name (or hierarchy path "a/b", "/root/b").</summary>
		public static GameObject Find(string name)
		{
			if (name == null)
				return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Runtime.SceneObjects()) {
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
					continue;
				Transform t = go.transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0 && ok; i--) {
					t = t.parent;
					ok = t != null && t.name == parts[i];
				}
				if (ok && rooted && t.parent != null)
					ok = false;
				if (ok)
					return go;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Runtime.SceneObjects())
				if (go.activeInHierarchy && go.m_Tag == tag)
					return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> res = new List<GameObject>();
			foreach (GameObject go in Runtime.SceneObjects())
				if (go.activeInHierarchy && go.m_Tag == tag)
					res.Add(go);
			return res.ToArray();
		}

		// --- components ---

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>Adds the component ([RequireComponent] ones first); on an active object it gets Awake then OnEnable at once.</summary>
		public Component AddComponent(Type componentType)
		{
			return Runtime.AddComponent(this, componentType, true);
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		/// <summary>The component whose class (or a base class) has the given name.</summary>
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components) {
				if (c.m_Destroyed)
					continue;
				for (Type t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
					if (t.Name == type || t.FullName == type)
						return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> res = new List<T>();
			GetComponents<T>(res);
			return res.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T)
					results.Add((T)(object)c);
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> res = new List<Component>();
			CollectInChildren(type, includeInactive, res, true);
			return res.Count > 0 ? res[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> res = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, res, false);
			T[] arr = new T[res.Count];
			for (int i = 0; i < arr.Length; i++)
				arr[i] = (T)(object)res[i];
			return arr;
		}

		// depth first, this object first
		internal void CollectInChildren(Type type, bool includeInactive, List<Component> res, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_Components) {
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) {
					res.Add(c);
					if (firstOnly)
						return;
				}
			}
			foreach (Transform child in m_Transform.m_Children.ToArray()) {
				child.gameObject.CollectInChildren(type, includeInactive, res, firstOnly);
				if (firstOnly && res.Count > 0)
					return;
			}
		}

		public T GetComponentInParent<T>()
		{
			Component c = GetComponentInParent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy)
					continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		// --- messages ---

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		/// <summary>Calls the method on every MonoBehaviour of this object (private ones too).</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Runtime.SendMessageTo(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
