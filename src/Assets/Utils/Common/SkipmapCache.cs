using UnityEngine;

namespace Beldero.Utils
{
	/// which pixels of a brush pixmap to skip when painting: one bit a pixel
	/// (bit i of Skipmap[ i >> 5 ]), set where the whole cell of step_x x step_y
	/// pixels around it is fully transparent
	public class SkipmapCache
	{
		public uint[] Skipmap { get; private set; }

		public SkipmapCache( Pixmap<Color32> pixmap, int step_x, int step_y ){
			Update( pixmap, step_x, step_y );
		}

		// rebuilds from the pixmap's current pixels; no pixmap or steps < 1: nothing to skip
		public void Update( Pixmap<Color32> pixmap, int step_x, int step_y ){
			if( pixmap == null || step_x < 1 || step_y < 1 ){
				Skipmap = null;
				return;
			}
			int w = pixmap.w, h = pixmap.h;
			int len = ( pixmap.count + 31 ) >> 5;
			if( Skipmap == null || Skipmap.Length != len ){
				Skipmap = new uint[ len ];
			}else{
				System.Array.Clear( Skipmap, 0, len );
			}
			var px = pixmap.pixels;
			var map = Skipmap;
			for( int cy = 0; cy < h; cy += step_y ){
				for( int cx = 0; cx < w; cx += step_x ){
					int ex = Mathf.Min( cx + step_x, w ), ey = Mathf.Min( cy + step_y, h );
					bool empty = true;
					for( int y = cy; y < ey && empty; ++y ){
						for( int x = cx; x < ex; ++x ){
							if( px[ x + y * w ].a != 0 ){
								empty = false;
								break;
							}
						}
					}
					if( !empty ){
						continue;
					}
					for( int y = cy; y < ey; ++y ){
						for( int x = cx; x < ex; ++x ){
							int i = x + y * w;
							map[ i >> 5 ] |= 1u << ( i & 31 );
						}
					}
				}
			}
		}
	}
}
