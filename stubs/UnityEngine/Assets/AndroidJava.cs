// Stand-in for the Unity engine (UnityEngine): AndroidJavaObject, AndroidJavaClass (no device: calls do nothing, but the host may list installed apps)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// A Java object on no device: calls do nothing and answer default values; a Java object
	/// asked for (AndroidJavaObject / AndroidJavaClass typed) is another such stand-in, never null.
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_ClassName;
		string m_Package;

		/// For the host (not a Unity API): the packages installed on the device; for them
		/// getLaunchIntentForPackage answers an intent whose getPackage is the package.
		public static readonly HashSet<string> InstalledPackages = new HashSet<string>();

		public AndroidJavaObject(string className, params object[] args)
		{
			m_ClassName = className;
		}

		internal static T Answer<T>(string member)
		{
			if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass(member);
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(member);
			return default(T);
		}

		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args)
		{
			if (methodName == "getLaunchIntentForPackage" && args.Length > 0 && InstalledPackages.Contains(args[0] as string))
				return (T)(object)new AndroidJavaObject("android.content.Intent") { m_Package = (string)args[0] };
			if (methodName == "getPackage" && m_Package != null)
				return (T)(object)m_Package;
			return Answer<T>(methodName);
		}
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
