using UnityEngine;

namespace Beldero.Utils.Audio
{
	public static class Audio
	{
		private static AudioSource source;

		// plays clip once on a shared, scene-independent source; null clip: nothing
		public static AudioSource PlaySound( AudioClip clip, float volume = 1 ){
			if( clip == null ){
				return null;
			}
			if( source == null ){
				var go = new GameObject( "Beldero.Utils.Audio" );
				Object.DontDestroyOnLoad( go );
				source = go.AddComponent<AudioSource>();
			}
			source.PlayOneShot( clip, volume );
			return source;
		}
	}
}
