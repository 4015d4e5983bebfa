/*
 * Gives each component type T a single shared instance, found in the scene or created on the first
 * read of Instance under a lock. Awake and OnEnable register the component itself, so the latest
 * one enabled replaces it. After OnApplicationQuit the getter returns null while playing.
 */
using UnityEngine;

namespace Beldero.Utils
{
	public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static object _lock = new object();

		private static T _instance;

		protected MonoBehaviourSingleton()
		{
		}

		private static MonoBehaviourSingletonAttribute _attr = null;

		static private void InitAttr(){
			var attributes = typeof(T).GetCustomAttributes( typeof(MonoBehaviourSingletonAttribute), true );
			if( attributes != null && attributes.Length > 0 ){
				_attr = attributes[0] as MonoBehaviourSingletonAttribute;
			}else{
				_attr = new MonoBehaviourSingletonAttribute( false, false, false );
			}
		}

		private static HideFlags _hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
		private static bool is_hidden = false;

		private static void InitInstance()
		{
			_instance = SceneObjects.FirstComponent<T>( !_attr.OnlyActive );
			is_hidden = false;
			if( _instance == null )
			{
				var go = new GameObject( typeof(T).ToString() );
				_instance = go.AddComponent<T>();
				// Without AutoCreate, or outside play mode, the new object becomes a hidden,
				// inactive, disabled placeholder. It stays cached so later reads create nothing,
				// yet the getter reports null.
				if( !_attr.AutoCreate || !Application.isPlaying ){
					go.hideFlags = _hideFlags;
					go.SetActive( false );
					_instance.hideFlags = _hideFlags;
					_instance.enabled = false;
					is_hidden = true;
				}else if( _attr.DontDestroyOnLoad ){
					GameObject.DontDestroyOnLoad( go );
				}
			}
		}


		private static bool applicationIsQuitting = false;

		public static T Instance
		{
			get
			{
				if( applicationIsQuitting )
				{
					// Outside play mode the quit flag is cleared so editor reads work again.
					if( !Application.isPlaying ){
						applicationIsQuitting = false;
					}else{
						return null;
					}
				}

				lock( _lock )
				{
					if( _attr == null ){
						InitAttr();
					}
					if( _instance == null )
					{
						InitInstance();
					}
					return is_hidden ? null : _instance;
				}
			}
			protected set
			{
				if( applicationIsQuitting )
				{
					if( !Application.isPlaying ){
						applicationIsQuitting = false;
					}else{
						return;
					}
				}

				lock( _lock )
				{
					if( value == null )
					{
						// Assigning null leaves the hidden placeholder in place.
						if( is_hidden )
						{
							return;
						}
						_instance = null;
					}else{
						_instance = value;
					}
					is_hidden = false;
				}
			}
		}

		private void Awake(){
			Instance = GetComponent<T>();
		}

		private void OnEnable(){
			Instance = GetComponent<T>();
		}

		private void OnApplicationQuit()
		{
			applicationIsQuitting = true;
		}
	}
}
