using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
	/// <summary>
	/// Components of the objects in the loaded scenes (not of prefabs or assets).
	/// </summary>
	public static class SceneObjects
	{
		public static List<T> Components<T>( bool includeInactive ) where T : Component
		{
			var result = new List<T>();
			foreach( T c in Resources.FindObjectsOfTypeAll<T>() )
			{
				if( c.gameObject.scene.IsValid() && ( includeInactive || c.gameObject.activeInHierarchy ) )
					result.Add( c );
			}
			return result;
		}

		/// <summary>includeDisabled: also a behaviour that is not enabled</summary>
		public static T FirstComponent<T>( bool includeInactive, bool includeDisabled = false ) where T : Component
		{
			foreach( T c in Components<T>( includeInactive ) )
			{
				var b = c as Behaviour;
				if( includeDisabled || b == null || b.enabled )
					return c;
			}
			return null;
		}
	}
}
