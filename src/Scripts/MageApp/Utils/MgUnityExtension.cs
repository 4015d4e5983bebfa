/*
 * String, GameObject and Dictionary extensions: log text stamped with the game time, a depth-first
 * child search, and dictionary reads that return a fallback instead of throwing.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MgUnityExtension {

	/// <summary>Message with the game time</summary>
	public static string AddTime(this string message)
	{
		// For example, at Time.time 12.5, "msg" becomes "[12.500] msg".
		return string.Format ("[{0:F3}] {1}", Time.time, message);
	}

	/// <summary>Child by name or path at any depth, inactive ones too</summary>
	public static GameObject FindChild(this GameObject go, string name)
	{
		// Transform.Find tries this level first and takes a path such as a/b relative to this
		// object. Only after that is each child's subtree searched, in child order.
		Transform t = go.transform.Find (name);
		if (t != null) {
			return t.gameObject;
		}
		for (int i = 0; i < go.transform.childCount; i++) {
			GameObject child = go.transform.GetChild (i).gameObject.FindChild (name);
			if (child != null) {
				return child;
			}
		}
		return null;
	}
}

public static class MgDictionaryExtension {

	public static TValue SafeGet<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defValue)
	{
		TValue value;
		return dict.TryGetValue (key, out value) ? value : defValue;
	}

	public static void SafeSet<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
	{
		// The indexer adds or replaces, so an existing key is overwritten.
		dict [key] = value;
	}

	/// <summary>Value of key, else of defKey, else default</summary>
	public static TValue SafeGetByDefKey<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TKey defKey)
	{
		TValue value;
		// The default key is tried only when the key itself is missing.
		if (dict.TryGetValue (key, out value) || dict.TryGetValue (defKey, out value)) {
			return value;
		}
		return default(TValue);
	}
}
