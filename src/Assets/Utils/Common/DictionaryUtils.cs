/*
 * Dictionary lookup that returns the given default when the key is missing.
 */
using System.Collections.Generic;

namespace Beldero.Utils
{
	public static class DictionaryUtils
	{
		public static TValue Get<TKey, TValue>( this IDictionary<TKey, TValue> dict, TKey key, TValue dflt ){
			TValue value;
			return dict.TryGetValue( key, out value ) ? value : dflt;
		}
	}
}
