/*
 * Snaps each channel of a Color32 to the nearest of evenly spaced levels, using one 256-entry
 * lookup table per channel built in the constructor, so that Nearest is just four table reads.
 */
using UnityEngine;

namespace Beldero.Utils
{
	/// a palette of evenly spaced levels per channel (bits per channel)
	public class Color32Palette
	{
		public static readonly Color32Palette RGBA4444 = new Color32Palette( 4, 4, 4, 4 );

		private readonly byte[][] nearest = new byte[ 4 ][];

		public Color32Palette( int r_bits, int g_bits, int b_bits, int a_bits ){
			nearest[ 0 ] = Levels( r_bits );
			nearest[ 1 ] = Levels( g_bits );
			nearest[ 2 ] = Levels( b_bits );
			nearest[ 3 ] = Levels( a_bits );
		}

		// the palette colour closest to c
		public Color32 Nearest( Color32 c ){
			return new Color32( nearest[ 0 ][ c.r ], nearest[ 1 ][ c.g ], nearest[ 2 ][ c.b ], nearest[ 3 ][ c.a ] );
		}

		private static byte[] Levels( int bits ){
			var res = new byte[ 256 ];
			int top = ( 1 << bits ) - 1;
			for( int v = 0; v < 256; ++v ){
				// The +127 rounds v*top/255 to the nearest level, which is then scaled back to
				// 0..255; with 4 bits, top is 15 and v = 100 gives level 6, stored as 102.
				int level = ( v * top + 127 ) / 255;
				res[ v ] = (byte)( level * 255 / top );
			}
			return res;
		}
	}
}
