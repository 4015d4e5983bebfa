using System.Collections.Generic;

namespace Beldero.Utils
{
	public static class CollectionsUtils
	{
		/// <summary>
		/// Grows the list with 'fill' or shrinks it to 'size' (creates it if null). Returns the count of added items (negative: removed)
		/// </summary>
		public static int Resize<T>( ref List<T> list, int size, T fill )
		{
			if( list == null ){
				list = new List<T>( size );
			}
			int diff = size - list.Count;
			if( diff > 0 ){
				for( int i = 0; i < diff; i++ ){
					list.Add( fill );
				}
			}else if( diff < 0 ){
				list.RemoveRange( size, -diff );
			}
			return diff;
		}

		/// <summary>
		/// Item at index, or dflt when the list is null or the index is out of range
		/// </summary>
		public static T SafeGet<T>( this List<T> list, int index, T dflt )
		{
			if( list == null || index < 0 || index >= list.Count ){
				return dflt;
			}
			return list[index];
		}
	}
}
