// Stand-in for the Unity engine (UnityEngine): ScriptableObject, a settings object that lives outside the scene.
using System;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		public ScriptableObject() { }

		/// <summary>A new instance whose serialised [Serializable]-class fields are filled in (never null, as in Unity); gets Awake and OnEnable.</summary>
		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
				return null;
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serialization.FillNulls(so);
			Runtime.RegisterScriptable(so);
			Messages.Call(so, "Awake", null);
			Messages.Call(so, "OnEnable", null);
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
