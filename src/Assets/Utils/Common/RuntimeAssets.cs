using System.Collections.Generic;

using UnityEngine;

namespace Beldero.Utils
{
	/// objects made at run time (materials, textures, meshes) that no scene unloads:
	/// marked here, destroyed together by GCCollect (e.g. between levels)
	public static class RuntimeAssets
	{
		private static HashSet<Object> marked = new HashSet<Object>();

		// hide: also keep it out of the hierarchy and of saved scenes
		public static T MarkGC<T>( this T obj, bool hide = false ) where T : Object
		{
			if( obj == null ){
				return obj;
			}
			if( hide ){
				obj.hideFlags = HideFlags.HideAndDontSave;
			}
			lock( marked ){
				marked.Add( obj );
			}
			return obj;
		}

		public static void GCCollect(){
			Object[] objs;
			lock( marked ){
				objs = new Object[ marked.Count ];
				marked.CopyTo( objs );
				marked.Clear();
			}
			foreach( var obj in objs ){
				obj.TryDestroy();
			}
		}
	}
}
