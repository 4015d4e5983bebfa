using System;
using UnityEngine;

/// <summary>Service locator: the class registered for the interface I, created on first use</summary>
public static class MgSvcFactory<I> where I : class {

	static Type _class;
	static I _instance;

	public static void RegisterClass<C>() where C : class, I
	{
		if (_class != typeof(C)) {
			_class = typeof(C);
			_instance = null;
		}
	}

	public static I instance {
		get {
			if (_class == null) {
				return null;
			}
			if (typeof(Component).IsAssignableFrom (_class)) {
				// a service component lives on its own object across scenes
				if ((_instance as Component) == null) {
					GameObject go = new GameObject (_class.Name);
					UnityEngine.Object.DontDestroyOnLoad (go);
					_instance = go.AddComponent (_class) as I;
				}
			} else if (_instance == null) {
				_instance = (I)Activator.CreateInstance (_class);
			}
			return _instance;
		}
	}
}
