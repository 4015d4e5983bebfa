// Stand-in for the Unity engine (UnityEngine): how the engine finds and calls script messages by name (private and inherited ones too).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		static bool IsEngineBase(Type t)
		{
			return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object)
				|| t == typeof(ScriptableObject) || t == typeof(object);
		}

		// the methods with the name (0 or 1 parameter) of the most derived class that declares one
		static MethodInfo[] Find(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!s_Cache.TryGetValue(type, out byName))
				s_Cache[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found))
				return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType) {
				List<MethodInfo> list = new List<MethodInfo>();
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
						list.Add(m);
				if (list.Count > 0) {
					found = list.ToArray();
					break;
				}
			}
			byName[name] = found;
			return found;
		}

		internal static bool Has(object target, string name)
		{
			return Find(target.GetType(), name).Length > 0;
		}

		/// <summary>Calls an engine message (Awake, Update, OnLevelWasLoaded(int) ...); exceptions are logged as Unity does.</summary>
		internal static object Call(object target, string name, object arg)
		{
			MethodInfo[] ms = Find(target.GetType(), name);
			if (ms.Length == 0)
				return null;
			MethodInfo m = Pick(ms, arg);
			// a message without an argument is only called on a method without parameters
			if (arg == null && m.GetParameters().Length != 0)
				return null;
			return Invoke(target, m, arg);
		}

		/// <summary>SendMessage / Invoke / StartCoroutine(string): the method by name, with the value if it takes one.</summary>
		internal static object CallByName(object target, string name, object value, bool coroutine)
		{
			MethodInfo[] ms = Find(target.GetType(), name);
			if (ms.Length == 0)
				return null;
			MethodInfo m = Pick(ms, value);
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 1 && value != null && !ps[0].ParameterType.IsInstanceOfType(value)) {
				Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name
					+ "\nCalling function " + name + " with a " + value.GetType().Name + " but the function requires a " + ps[0].ParameterType.Name + ".");
				return null;
			}
			return Invoke(target, m, value);
		}

		static MethodInfo Pick(MethodInfo[] ms, object arg)
		{
			MethodInfo zero = null, one = null;
			foreach (MethodInfo m in ms) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) {
					if (zero == null)
						zero = m;
				} else if (one == null || (arg != null && ps[0].ParameterType.IsInstanceOfType(arg))) {
					one = m;
				}
			}
			if (arg != null && one != null && one.GetParameters()[0].ParameterType.IsInstanceOfType(arg))
				return one;
			return zero ?? one;
		}

		static object Invoke(object target, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args;
			if (ps.Length == 0) {
				args = null;
			} else {
				Type pt = ps[0].ParameterType;
				if (arg == null && pt.IsValueType)
					arg = Activator.CreateInstance(pt);
				args = new object[] { arg };
			}
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			} catch (Exception e) {
				Debug.LogException(e);
			}
			return null;
		}
	}
}
