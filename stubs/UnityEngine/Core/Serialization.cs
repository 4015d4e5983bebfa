// Stand-in for the Unity engine (UnityEngine): Unity's serialisation rules (which fields are serialised, defaults, deep copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// Copying and default-filling stop at 7 nested levels in this stub. Unity's serialiser
		/// allows 10 levels before it warns about the serialization depth limit.
		/// </summary>
		internal const int MaxDepth = 7;

		/// <summary>A type of this engine stand-in (Camera, MeshRenderer ...), as opposed to a script.</summary>
		internal static bool IsEngineType(Type t)
		{
			return t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
		}

		internal static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
		}

		static bool HasAttributeNamed(MemberInfo m, string name)
		{
			foreach (object a in m.GetCustomAttributes(true))
				if (a.GetType().Name == name)
					return true;
			return false;
		}

		/// <summary>Unity's rule: public or [SerializeField], not static, const, readonly, [NonSerialized] (nor FullInspector's [NotSerialized]).</summary>
		internal static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized)
				return false;
			if (HasAttributeNamed(f, "NotSerializedAttribute"))
				return false;
			if (f.IsPublic)
				return !f.IsDefined(typeof(CompilerGeneratedAttribute), false);
			return f.IsDefined(typeof(SerializeField), true);
		}

		static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

		/// <summary>The serialised fields of a script or [Serializable] class, base classes included (the derived one wins a name).</summary>
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> res;
			if (s_Fields.TryGetValue(type, out res))
				return res;
			res = new List<FieldInfo>();
			HashSet<string> names = new HashSet<string>();
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType) {
				if (IsEngineType(t))
					break;
				foreach (FieldInfo f in t.GetFields(Declared))
					if (IsSerializedField(f) && names.Add(f.Name))
						res.Add(f);
			}
			s_Fields[type] = res;
			return res;
		}

		internal static bool IsFullInspector(Type t)
		{
			for (; t != null; t = t.BaseType)
				if (t.Namespace == "FullInspector")
					return true;
			return false;
		}

		static bool IsSystemType(Type t)
		{
			string ns = t.Namespace ?? "";
			return ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Microsoft.");
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static bool IsDictionary(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>); }

		/// <summary>A class whose instances Unity serialises inline: [Serializable], not abstract, not generic, not a UnityEngine.Object.</summary>
		internal static bool IsSerializableClass(Type t, bool fullInspector)
		{
			if (!t.IsClass || t.IsAbstract || t == typeof(string) || t.IsArray || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (IsSystemType(t))
				return false;
			if (fullInspector)
				return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
			return !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object NewInstance(Type t)
		{
			try {
				return Activator.CreateInstance(t, true);
			} catch (MissingMethodException) {
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}

		// --- defaults: serialised class fields are never null ---

		/// <summary>Fills the null serialised fields of a [Serializable] class type with new instances (and null lists/arrays with empty ones), as Unity does.</summary>
		internal static void FillNulls(object obj)
		{
			if (obj == null || IsEngineType(obj.GetType()))
				return;
			FillNulls(obj, IsFullInspector(obj.GetType()), 0);
		}

		static void FillNulls(object obj, bool fi, int depth)
		{
			if (depth >= MaxDepth)
				return;
			foreach (FieldInfo f in SerializedFields(obj.GetType())) {
				Type ft = f.FieldType;
				object v = f.GetValue(obj);
				if (v == null) {
					if (ft.IsArray && ft.GetArrayRank() == 1)
						f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
					else if (IsList(ft))
						f.SetValue(obj, Activator.CreateInstance(ft));
					else if (IsSerializableClass(ft, false)) {
						object inst = NewInstance(ft);
						f.SetValue(obj, inst);
						FillNulls(inst, fi, depth + 1);
					}
				} else if (!ft.IsValueType && IsSerializableClass(v.GetType(), false)) {
					FillNulls(v, fi, depth + 1);
				}
			}
		}

		// --- deep copies for Instantiate ---

		sealed class RefComparer : IEqualityComparer<object>
		{
			public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
			public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
		}

		internal static Dictionary<object, object> NewMap() { return new Dictionary<object, object>(new RefComparer()); }

		static readonly object Skip = new object();

		/// <summary>Copies the serialised state of src into dst (same type). References to objects in map point at their copies;
		/// other UnityEngine.Object references stay shared; [Serializable] values, arrays and lists are deep copies.</summary>
		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			Type type = src.GetType();
			if (IsEngineType(type)) {
				CopyEngineFields(src, dst, map);
				return;
			}
			bool fi = IsFullInspector(type);
			foreach (FieldInfo f in SerializedFields(type)) {
				object v = CopyValue(f.GetValue(src), f.FieldType, map, fi, 0);
				if (v != Skip)
					f.SetValue(dst, v);
			}
		}

		static object Remap(object v, Dictionary<object, object> map)
		{
			object m;
			return v != null && map.TryGetValue(v, out m) ? m : v;
		}

		static object CopyValue(object v, Type declared, Dictionary<object, object> map, bool fi, int depth)
		{
			if (depth > MaxDepth)
				return Skip;
			if (typeof(Object).IsAssignableFrom(declared) || v is Object)
				return Remap(v, map);
			if (declared == typeof(string))
				return v ?? "";
			if (declared.IsPrimitive || declared.IsEnum || declared == typeof(decimal))
				return v;
			if (declared.IsValueType) {
				if (v == null || IsEngineType(declared) || IsSystemType(declared) || !declared.IsDefined(typeof(SerializableAttribute), false))
					return v;
				object copy = RuntimeHelpers.GetObjectValue(v); // a boxed copy
				CopyInto(v, copy, map, fi, depth + 1);
				return copy;
			}
			// Here an array or list whose element type is itself an array or list is copied
			// element by element. Unity's serialiser does not handle nested collections such as
			// T[][] or List<List<T>>, so in Unity such a field is not carried over by Instantiate.
			if (declared.IsArray) {
				if (declared.GetArrayRank() != 1)
					return Skip;
				Type et = declared.GetElementType();
				Array src = v as Array;
				Array dst = Array.CreateInstance(et, src == null ? 0 : src.Length);
				for (int i = 0; src != null && i < src.Length; i++) {
					object e = CopyValue(src.GetValue(i), et, map, fi, depth + 1);
					if (e != Skip)
						dst.SetValue(e, i);
				}
				return dst;
			}
			if (IsList(declared)) {
				Type et = declared.GetGenericArguments()[0];
				IList dst = (IList)Activator.CreateInstance(declared);
				IList src = v as IList;
				if (src != null)
					foreach (object o in src) {
						object e = CopyValue(o, et, map, fi, depth + 1);
						dst.Add(e == Skip ? null : e);
					}
				return dst;
			}
			if (fi && v != null && IsDictionary(v.GetType())) {
				Type[] args = v.GetType().GetGenericArguments();
				IDictionary dst = (IDictionary)Activator.CreateInstance(v.GetType());
				foreach (DictionaryEntry e in (IDictionary)v) {
					object k = CopyValue(e.Key, args[0], map, fi, depth + 1);
					object val = CopyValue(e.Value, args[1], map, fi, depth + 1);
					if (k != Skip && k != null)
						dst[k] = val == Skip ? null : val;
				}
				return dst;
			}
			// The copy keeps the value's runtime type, so a derived instance in a base-typed field
			// is cloned with its extra fields. Unity's serialiser (for fields without
			// SerializeReference) writes the declared type, so in Unity such a value comes back as
			// the base type.
			Type rt = v != null ? v.GetType() : declared;
			if (IsSerializableClass(rt, fi) && (v != null || IsSerializableClass(declared, false))) {
				object copy = NewInstance(rt);
				if (v != null)
					CopyInto(v, copy, map, fi, depth + 1);
				else
					FillNulls(copy, fi, depth + 1);
				return copy;
			}
			return Skip;
		}

		static void CopyInto(object src, object dst, Dictionary<object, object> map, bool fi, int depth)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType())) {
				object v = CopyValue(f.GetValue(src), f.FieldType, map, fi, depth);
				if (v != Skip)
					f.SetValue(dst, v);
			}
		}

		// an engine component: all its own fields, references remapped, arrays/lists/dictionaries copied
		static void CopyEngineFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Declared)) {
					if (f.IsStatic || f.IsLiteral)
						continue;
					f.SetValue(dst, CopyEngineValue(f.GetValue(src), map));
				}
			}
		}

		static object CopyEngineValue(object v, Dictionary<object, object> map)
		{
			if (v == null)
				return null;
			if (v is Object)
				return Remap(v, map);
			Type t = v.GetType();
			if (t.IsArray && t.GetArrayRank() == 1) {
				Array src = (Array)v;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++)
					dst.SetValue(Remap(src.GetValue(i), map), i);
				return dst;
			}
			if (IsList(t)) {
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v)
					dst.Add(Remap(o, map));
				return dst;
			}
			if (IsDictionary(t)) {
				IDictionary dst = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in (IDictionary)v)
					dst[e.Key] = Remap(e.Value, map);
				return dst;
			}
			return v;
		}

		// --- types by name ---

		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		/// <summary>A loaded type with the (full or short) name that derives from baseType.</summary>
		internal static Type FindType(string name, Type baseType)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			string key = name + "|" + baseType.FullName;
			Type found;
			if (s_Types.TryGetValue(key, out found))
				return found;
			found = null;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try {
					types = asm.GetTypes();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types;
				}
				foreach (Type t in types) {
					if (t == null || !baseType.IsAssignableFrom(t))
						continue;
					if (t.FullName == name) {
						found = t;
						break;
					}
					if (found == null && t.Name == name)
						found = t;
				}
				if (found != null && found.FullName == name)
					break;
			}
			if (found != null)
				s_Types[key] = found;
			return found;
		}
	}
}
