// Stand-in for the Unity engine (UnityEngine): Object.Instantiate, a deep copy of a GameObject tree with its components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
		{
			if ((object)original == null || original.m_Destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if ((object)comp != null)
				go = comp.gameObject;
			if ((object)go != null)
				return CloneGameObject(go, comp, parent, worldStays, setPose, pos, rot);
			return CloneAsset(original);
		}

		static Object CloneGameObject(GameObject src, Component srcComp, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
		{
			Dictionary<object, object> map = Serialization.NewMap();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(src, null, map, pairs);
			root.name = src.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> kv in pairs) {
				Serialization.CopyFields(kv.Key, kv.Value, map);
				Behaviour sb = kv.Key as Behaviour;
				if ((object)sb != null)
					((Behaviour)kv.Value).SetEnabledSilently(sb.enabled);
			}

			Transform st = src.transform, rt = root.transform;
			if (parent != null) {
				rt.AttachSilently(parent);
				if (setPose) {
					rt.position = pos;
					rt.rotation = rot;
				} else if (worldStays) {
					rt.position = st.position;
					rt.rotation = st.rotation;
					Vector3 ls = st.lossyScale, ps = parent.lossyScale;
					rt.localScale = new Vector3(Div(ls.x, ps.x), Div(ls.y, ps.y), Div(ls.z, ps.z));
				}
			} else if (setPose) {
				rt.localPosition = pos;
				rt.localRotation = rot;
			} else if (st.parent != null) {
				// a clone of a child object goes to the root where the original is in the world
				rt.localPosition = st.position;
				rt.localRotation = st.rotation;
				rt.localScale = st.lossyScale;
			}
			Runtime.RefreshActive(root);
			return (object)srcComp == null ? (Object)root : (Object)map[srcComp];
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		// the objects and (empty) components of the tree, in the scene, without messages yet
		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name, false);
			dst.m_ActiveSelf = src.activeSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.hideFlags = src.hideFlags;
			dst.isStatic = src.isStatic;
			map[src] = dst;
			Transform st = src.transform, dt = dst.transform;
			map[st] = dt;
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			if (parent != null)
				dt.AttachSilently(parent);
			foreach (Component sc in src.m_Components) {
				if (sc is Transform || sc.m_Destroyed)
					continue;
				Component dc = (Component)Activator.CreateInstance(sc.GetType(), true);
				dc.m_GameObject = dst;
				dc.hideFlags = sc.hideFlags;
				dst.m_Components.Add(dc);
				MonoBehaviour mb = dc as MonoBehaviour;
				if ((object)mb != null)
					Runtime.RegisterBehaviour(mb);
				map[sc] = dc;
				pairs.Add(new KeyValuePair<Component, Component>(sc, dc));
			}
			foreach (Transform child in st.m_Children)
				CloneTree(child.gameObject, dt, map, pairs);
			return dst;
		}

		// a ScriptableObject or another asset: a new object of the type with the serialised state (or all fields) copied
		static Object CloneAsset(Object src)
		{
			Type type = src.GetType();
			Object dst = AssetCopy.Clone(src);
			if ((object)dst != null) {
				dst.name = src.name + "(Clone)";
				return dst;
			}
			try {
				dst = (Object)Activator.CreateInstance(type, true);
			} catch (MissingMethodException) {
				dst = src.CloneMemberwise();
			}
			Dictionary<object, object> map = Serialization.NewMap();
			map[src] = dst;
			Serialization.CopyFields(src, dst, map);
			dst.name = src.name + "(Clone)";
			dst.hideFlags = src.hideFlags;
			ScriptableObject so = dst as ScriptableObject;
			if ((object)so != null) {
				Runtime.RegisterScriptable(so);
				Messages.Call(so, "Awake", null);
				Messages.Call(so, "OnEnable", null);
			}
			return dst;
		}
	}
}
