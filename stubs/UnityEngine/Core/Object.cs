// Stand-in for the Unity engine (UnityEngine): Object, the base of everything the engine owns, and HideFlags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public partial class Object
	{
		static int s_NextInstanceID = 1;

		int m_InstanceID;
		string m_Name = "";
		// true once the object is destroyed: from then on it compares equal to null ("fake null")
		internal bool m_Destroyed;

		public Object()
		{
			m_InstanceID = s_NextInstanceID++;
		}

		public string name {
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value; }

		public HideFlags hideFlags { get; set; }

		// a field by field copy with its own identity (for Instantiate of assets)
		internal Object CloneMemberwise()
		{
			Object o = (Object)MemberwiseClone();
			o.m_InstanceID = s_NextInstanceID++;
			o.m_Destroyed = false;
			return o;
		}

		public override int GetHashCode() { return m_InstanceID; }

		public override bool Equals(object other)
		{
			Object obj = other as Object;
			if (obj == null && other != null && !(other is Object))
				return false;
			return CompareBaseObjects(this, obj);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool IsAlive(Object o) { return !o.m_Destroyed; }

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null;
			bool rhsNull = (object)rhs == null;
			if (lhsNull && rhsNull) return true;
			if (rhsNull) return !IsAlive(lhs);
			if (lhsNull) return !IsAlive(rhs);
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }

		// --- destruction ---

		/// <summary>Destroys the object at the end of the current frame (after t seconds of game time if given).</summary>
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			if (IsPrefabAsset(obj)) {
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			Runtime.ScheduleDestroy(obj, t);
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			if (!allowDestroyingAssets && IsPrefabAsset(obj)) {
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			Runtime.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		// a prefab from Resources (or a part of one)
		static bool IsPrefabAsset(Object obj)
		{
			GameObject go = obj as GameObject;
			if ((object)go == null && obj is Component)
				go = ((Component)obj).gameObject;
			return (object)go != null && go.m_IsAsset;
		}

		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

		/// <summary>Keeps the object (a root GameObject, or the GameObject of a component) over scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			if ((object)target == null)
				return;
			GameObject go = target as GameObject;
			Component c = target as Component;
			if ((object)c != null)
				go = c.gameObject;
			if ((object)go == null)
				return;
			if (go.transform.parent != null) {
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.m_DontDestroyOnLoad = true;
		}

		// --- finding ---

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		/// <summary>Every loaded object of the type: components and GameObjects of active objects, ScriptableObjects.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			return Runtime.FindObjects(type, false).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> list = Runtime.FindObjects(typeof(T), false);
			T[] res = new T[list.Count];
			for (int i = 0; i < res.Length; i++)
				res[i] = (T)list[i];
			return res;
		}

		// --- cloning ---

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, null, false, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}
	}
}
