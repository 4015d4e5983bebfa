using System.Collections.Generic;

namespace Beldero.Utils
{
	/// pool of reusable objects; the Gate creates, fits (Show), parks (Hide) and destroys them
	public class Pool<T> where T : class
	{
		public abstract class Gate
		{
			public abstract T Create( object args = null );

			// returns the object fitted to args, or null if it does not fit (force: make it fit)
			public virtual T Show( T obj, object args = null, bool force = false ){
				return obj;
			}

			public virtual void Hide( T obj ){
			}

			public virtual void Destroy( T obj ){
			}
		}

		public readonly string listName;
		public float max_size;
		public bool auto_reset;
		public bool use_monitor;

		private Gate gate;
		private List<T> free = new List<T>();
		private int taken = 0;

		public Pool( Gate gate, string listName = null, float min_size = 0, float max_size = float.PositiveInfinity, bool auto_reset = true, bool use_monitor = false )
		{
			this.gate = gate;
			this.listName = listName ?? typeof(T).Name;
			this.max_size = max_size;
			this.auto_reset = auto_reset;
			this.use_monitor = use_monitor;
		}

		public T Take( object args = null ){
			lock( free ){
				if( auto_reset ){
					// engine objects destroyed meanwhile (scene load, GC) leave the pool
					free.RemoveAll( IsDead );
				}
				T obj = null;
				for( int i = free.Count - 1; i >= 0 && obj == null; --i ){
					obj = gate.Show( free[ i ], args, false );
					if( obj != null ){
						free.RemoveAt( i );
					}
				}
				if( obj == null && free.Count > 0 ){
					// nothing fits: refit a parked one rather than grow
					int last = free.Count - 1;
					obj = gate.Show( free[ last ], args, true );
					free.RemoveAt( last );
				}
				if( obj == null ){
					obj = gate.Create( args );
				}
				taken++;
				if( use_monitor ){
					UnityEngine.Debug.Log( listName + ": taken " + taken + ", free " + free.Count );
				}
				return obj;
			}
		}

		// always returns null: `x = pool.Release( x );`
		public T Release( T obj ){
			if( obj == null || IsDead( obj ) ){
				return null;
			}
			lock( free ){
				taken--;
				gate.Hide( obj );
				free.Add( obj );
				while( free.Count > max_size ){
					gate.Destroy( free[ 0 ] );
					free.RemoveAt( 0 );
				}
			}
			return null;
		}

		private static bool IsDead( T obj ){
			var uo = obj as UnityEngine.Object;
			return (object)uo != null && uo == null;
		}
	}
}
