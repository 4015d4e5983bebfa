using UnityEngine;

/// <summary>
/// Singleton MonoBehaviour that lives across scenes: created on first use (instance/Run), a second copy destroys itself.
/// </summary>
public class GlobalSingletonBehaviour<T> : MonoBehaviour where T : GlobalSingletonBehaviour<T> {

	protected static T _instance;

	bool _awoken;

	public static T instance {
		get {
			if (_instance == null) {
				Run ();
			}
			return _instance;
		}
	}

	public static T Instance {
		get {
			return instance;
		}
	}

	public static void Run()
	{
		if (_instance == null) {
			// Awake sets _instance
			new GameObject (typeof(T).Name).AddComponent<T> ();
		}
	}

	public static void Release(bool immediate = false)
	{
		if (_instance == null) {
			return;
		}
		GameObject go = _instance.gameObject;
		_instance = null;
		if (immediate) {
			DestroyImmediate (go);
		} else {
			Destroy (go);
		}
	}

	protected virtual void DoAwake()
	{
	}

	protected virtual void DoDestroy()
	{
	}

	protected void Awake()
	{
		if (_instance != null && _instance != this) {
			Destroy (gameObject);
			return;
		}
		// set before DoAwake: services started there ask for instance
		_instance = (T)this;
		DontDestroyOnLoad (gameObject);
		_awoken = true;
		DoAwake ();
	}

	protected void OnDestroy()
	{
		if (_instance == this) {
			_instance = null;
		}
		if (_awoken) {
			_awoken = false;
			DoDestroy ();
		}
	}
}
