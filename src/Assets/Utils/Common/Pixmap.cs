using System;

using UnityEngine;

namespace Beldero.Utils
{
	/// w x h pixels, row by row from the bottom (as Texture2D.GetPixels32)
	/// pooled pixmaps may keep a longer pixels array: count is w*h
	public class Pixmap<T>
	{
		public int w;
		public int h;
		public T[] pixels;

		public Pixmap(){
		}

		public Pixmap( int w, int h ){
			this.w = w;
			this.h = h;
			pixels = new T[ w * h ];
		}

		public Pixmap( int w, int h, T fill ) : this( w, h ){
			Fill( fill );
		}

		public int count { get { return w * h; } }

		public Vector2i size { get { return new Vector2i( w, h ); } }

		public T this[ int x, int y ]
		{
			get { return pixels[ x + y * w ]; }
			set { pixels[ x + y * w ] = value; }
		}

		public T Get( int x, int y, T dflt ){
			if( x < 0 || y < 0 || x >= w || y >= h ){
				return dflt;
			}
			return pixels[ x + y * w ];
		}

		public void Fill( T value ){
			for( int i = 0, n = count; i < n; ++i ){
				pixels[ i ] = value;
			}
		}

		// copies src into this pixmap with src's corner at x,y (clipped)
		public void Blit( Pixmap<T> src, int x, int y ){
			int x0 = Math.Max( x, 0 ), x1 = Math.Min( x + src.w, w );
			int y0 = Math.Max( y, 0 ), y1 = Math.Min( y + src.h, h );
			if( x0 >= x1 ){
				return;
			}
			for( int dy = y0; dy < y1; ++dy ){
				Array.Copy( src.pixels, ( x0 - x ) + ( dy - y ) * src.w, pixels, x0 + dy * w, x1 - x0 );
			}
		}

		public Pixmap<T> Copy(){
			var res = new Pixmap<T>( w, h );
			Array.Copy( pixels, res.pixels, count );
			return res;
		}

		// calls op( src_index, dst_index ) for each pixel of this pixmap (the brush)
		// placed with its corner at x,y on dst; skips pixels marked in skipmap
		// (one bit a pixel, see SkipmapCache) and fully transparent Color32 pixels
		public void Paint( Pixmap<T> dst, int x, int y, Action<int, int> op, uint[] skipmap = null ){
			int x0 = Math.Max( x, 0 ), x1 = Math.Min( x + w, dst.w );
			int y0 = Math.Max( y, 0 ), y1 = Math.Min( y + h, dst.h );
			var px32 = pixels as Color32[];
			for( int dy = y0; dy < y1; ++dy ){
				int j = ( x0 - x ) + ( dy - y ) * w;
				int i = x0 + dy * dst.w;
				for( int dx = x0; dx < x1; ++dx, ++j, ++i ){
					if( skipmap != null && ( skipmap[ j >> 5 ] & ( 1u << ( j & 31 ) ) ) != 0 ){
						continue;
					}
					if( px32 != null && px32[ j ].a == 0 ){
						continue;
					}
					op( j, i );
				}
			}
		}

		// reads a readable Texture2D
		public static explicit operator Pixmap<T>( Texture tex ){
			var tex2d = tex as Texture2D;
			if( tex2d == null ){
				throw new InvalidCastException( "Pixmap: not a Texture2D: " + tex );
			}
			var res = new Pixmap<T>();
			res.w = tex2d.width;
			res.h = tex2d.height;
			if( typeof(T) == typeof(Color32) ){
				res.pixels = (T[])(object)tex2d.GetPixels32();
			}else if( typeof(T) == typeof(Color) ){
				res.pixels = (T[])(object)tex2d.GetPixels();
			}else{
				throw new InvalidCastException( "Pixmap: no texture pixels of " + typeof(T) );
			}
			return res;
		}
	}

	/// Color32 pixmaps: textures, raw bytes, dithering
	public static class Pixmaps32
	{
		public static Texture2D ToTexture( this Pixmap<Color32> pm, bool mipmap = false ){
			var tex = new Texture2D( pm.w, pm.h, TextureFormat.RGBA32, mipmap );
			return pm.ToTexture( tex );
		}

		// uploads the pixels into tex (of the same size)
		public static Texture2D ToTexture( this Pixmap<Color32> pm, Texture2D tex ){
			var px = pm.pixels;
			if( px.Length != pm.count ){
				px = new Color32[ pm.count ];
				Array.Copy( pm.pixels, px, px.Length );
			}
			tex.SetPixels32( px );
			tex.Apply();
			return tex;
		}

		// same layout as Texture2D.LoadRawTextureData / GetRawTextureData
		public static byte[] ToBytes( this Pixmap<Color32> pm, TextureFormat fmt = TextureFormat.RGBA32 ){
			int n = pm.count;
			var px = pm.pixels;
			byte[] bytes;
			if( fmt == TextureFormat.RGBA4444 ){
				// 16 bits little endian: r in the high nibble, a in the low one
				bytes = new byte[ n * 2 ];
				for( int i = 0, k = 0; i < n; ++i ){
					var c = px[ i ];
					bytes[ k++ ] = (byte)( To4( c.b ) << 4 | To4( c.a ) );
					bytes[ k++ ] = (byte)( To4( c.r ) << 4 | To4( c.g ) );
				}
			}else{
				bytes = new byte[ n * 4 ];
				for( int i = 0, k = 0; i < n; ++i ){
					var c = px[ i ];
					bytes[ k++ ] = c.r;
					bytes[ k++ ] = c.g;
					bytes[ k++ ] = c.b;
					bytes[ k++ ] = c.a;
				}
			}
			return bytes;
		}

		public static void FromBytes( this Pixmap<Color32> pm, byte[] bytes, TextureFormat fmt = TextureFormat.RGBA32 ){
			pm.FromBytes( bytes, 0, fmt );
		}

		public static void FromBytes( this Pixmap<Color32> pm, byte[] bytes, int offset, TextureFormat fmt = TextureFormat.RGBA32 ){
			int n = pm.count;
			var px = pm.pixels;
			int k = offset;
			if( fmt == TextureFormat.RGBA4444 ){
				for( int i = 0; i < n; ++i ){
					int lo = bytes[ k++ ];
					int hi = bytes[ k++ ];
					px[ i ] = new Color32( (byte)( ( hi >> 4 ) * 17 ), (byte)( ( hi & 15 ) * 17 ), (byte)( ( lo >> 4 ) * 17 ), (byte)( ( lo & 15 ) * 17 ) );
				}
			}else{
				for( int i = 0; i < n; ++i, k += 4 ){
					px[ i ] = new Color32( bytes[ k ], bytes[ k + 1 ], bytes[ k + 2 ], bytes[ k + 3 ] );
				}
			}
		}

		private static int To4( byte v ){
			return ( v * 15 + 127 ) / 255;
		}

		// error diffusion to the palette's nearest colours, in place
		public static void FloydSteinberg( this Pixmap<Color32> pm, Color32Palette palette ){
			int w = pm.w, h = pm.h;
			var px = pm.pixels;
			// per channel errors of this row and the next, with one cell of margin on each side
			var err = new int[ 2, ( w + 2 ) * 4 ];
			for( int y = 0; y < h; ++y ){
				int cur = y & 1, nxt = cur ^ 1;
				for( int k = 0; k < ( w + 2 ) * 4; ++k ){
					err[ nxt, k ] = 0;
				}
				for( int x = 0; x < w; ++x ){
					int i = x + y * w;
					var c = px[ i ];
					int e = ( x + 1 ) * 4;
					int r = Clamp( c.r + err[ cur, e ] / 16 );
					int g = Clamp( c.g + err[ cur, e + 1 ] / 16 );
					int b = Clamp( c.b + err[ cur, e + 2 ] / 16 );
					int a = Clamp( c.a + err[ cur, e + 3 ] / 16 );
					var q = palette.Nearest( new Color32( (byte)r, (byte)g, (byte)b, (byte)a ) );
					px[ i ] = q;
					Spread( err, cur, nxt, e, 0, r - q.r );
					Spread( err, cur, nxt, e, 1, g - q.g );
					Spread( err, cur, nxt, e, 2, b - q.b );
					Spread( err, cur, nxt, e, 3, a - q.a );
				}
			}
		}

		private static void Spread( int[,] err, int cur, int nxt, int e, int ch, int d ){
			err[ cur, e + 4 + ch ] += d * 7;
			err[ nxt, e - 4 + ch ] += d * 3;
			err[ nxt, e + ch ] += d * 5;
			err[ nxt, e + 4 + ch ] += d * 1;
		}

		private static int Clamp( int v ){
			return v < 0 ? 0 : v > 255 ? 255 : v;
		}
	}
}
