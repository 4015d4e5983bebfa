using UnityEngine;

namespace Beldero.Utils
{
	/// holds the brush of a stroke and its skipmap
	public class PixmapPainter
	{
		public Pixmap<Color32> Brush { get; private set; }
		public uint[] Skipmap { get; private set; }
		public bool IsStroke { get; private set; }

		private SkipmapCache skipmap_cache;

		public void SetBrush( Pixmap<Color32> brush, SkipmapCache skipmap ){
			EndStroke();
			Brush = brush;
			skipmap_cache = skipmap;
			Skipmap = skipmap != null ? skipmap.Skipmap : null;
		}

		// brush corner to x,y: starts a stroke or goes on with it
		public void Move( int x, int y ){
			if( skipmap_cache != null ){
				Skipmap = skipmap_cache.Skipmap;
			}
			IsStroke = true;
		}

		public void EndStroke(){
			IsStroke = false;
		}

		// round white brush of the given diameter, its edge faded over `softness` pixels
		public static Pixmap<Color32> CircleBrush( float size, float softness ){
			int n = Mathf.Max( 1, Mathf.CeilToInt( size ) );
			var pm = new Pixmap<Color32>( n, n );
			float r = size * 0.5f;
			float c = n * 0.5f;
			for( int y = 0; y < n; ++y ){
				for( int x = 0; x < n; ++x ){
					float dx = x + 0.5f - c, dy = y + 0.5f - c;
					float d = Mathf.Sqrt( dx * dx + dy * dy );
					float a = softness > 0 ? Mathf.Clamp01( ( r - d ) / softness + 0.5f ) : ( d <= r ? 1 : 0 );
					pm[ x, y ] = new Color32( 255, 255, 255, (byte)Mathf.RoundToInt( a * 255 ) );
				}
			}
			return pm;
		}
	}
}
