/*
 * Resizes Color and Color32 pixmaps in two separable passes, rows first and then columns. Each
 * pass allocates a new pixmap of the rounded size. For each row or column, an adapter fixes the
 * other coordinate and exposes the line through one indexer: its getter reads the clamped source
 * and its setter writes the destination. The shared Resample loop takes tap ranges and weights
 * from MagicKernelBase.Kernels and writes one weighted sum per destination index.
 */
using UnityEngine;
using System;

public static class PixmapColorMagicResampler
{
	public static Beldero.Utils.Pixmap<Color> Resample( Beldero.Utils.Pixmap<Color> pm, double f ){
		// The same factor scales both axes; the horizontal result feeds the vertical pass.
		return ResampleY( ResampleX( pm, f ), f );
	}


	public static Beldero.Utils.Pixmap<Color> Resample( Beldero.Utils.Pixmap<Color> pm, double xf, double yf ){
		return ResampleY( ResampleX( pm, xf ), yf );
	}

	public static Beldero.Utils.Pixmap<Color> ResampleX( Beldero.Utils.Pixmap<Color> pm, double f ){
		// Width becomes round(f*w) and height is unchanged; e.g. f 1.5 on a 10-pixel-wide image
		// gives 15 columns.
		var dest = new Beldero.Utils.Pixmap<Color>( (int)Math.Round( f * pm.w ), pm.h );
		var rs = new ResampleableX( pm, dest, f );
		for( int i = 0, h = pm.h; i < h; ++i ){
			rs.Resample( i );
		}
		return dest;
	}

	public static Beldero.Utils.Pixmap<Color> ResampleY( Beldero.Utils.Pixmap<Color> pm, double f ){
		var dest = new Beldero.Utils.Pixmap<Color>( pm.w, (int)Math.Round( f * pm.h ) );
		var rs = new ResampleableY( pm, dest, f );
		// Walks the columns of the already resized input, so this pass keeps its width.
		for( int i = 0, w = pm.w; i < w; ++i ){
			rs.Resample( i );
		}
		return dest;
	}

	/// <summary>
	/// For each destination index, sums source samples Min..Max times the kernel's weights.
	/// WeightsF starts at index 0 for Min, so j advances with m. o[m] reads the source while o[i]
	/// writes the destination through the same indexer.
	/// </summary>
	private static void Resample( Resampleable o ){
		var kernels = MagicKernelBase.Kernels( o );
		int n = o.DestLength;
		for( int i=0; i<n; ++i ){
			var sum = Color.clear;
			var k = kernels[i];
			int j = 0, e = k.Max;
			for( int m = k.Min; m <= e; ++m, ++j ){
				var c = k.WeightsF[ j ];
				var src = o[ m ];
				sum.r += c * src.r;
				sum.g += c * src.g;
				sum.b += c * src.b;
				sum.a += c * src.a;
			}
			// Channels are summed without clamping, so the Color result keeps whatever range the
			// weights produce.
			o[i] = sum;
		}
	}

	public static Beldero.Utils.Pixmap<Color32> Resample( Beldero.Utils.Pixmap<Color32> pm, double f ){
		return ResampleY( ResampleX( pm, f ), f );
	}

	public static Beldero.Utils.Pixmap<Color32> Resample( Beldero.Utils.Pixmap<Color32> pm, double xf, double yf ){
		return ResampleY( ResampleX( pm, xf ), yf );
	}

	public static Beldero.Utils.Pixmap<Color32> ResampleX( Beldero.Utils.Pixmap<Color32> pm, double f ){
		var dest = new Beldero.Utils.Pixmap<Color32>( (int)Math.Round( f * pm.w ), pm.h );
		var rs = new ResampleableX32( pm, dest, f );
		for( int i = 0, h = pm.h; i < h; ++i ){
			rs.Resample( i );
		}
		return dest;
	}

	public static Beldero.Utils.Pixmap<Color32> ResampleY( Beldero.Utils.Pixmap<Color32> pm, double f ){
		var dest = new Beldero.Utils.Pixmap<Color32>( pm.w, (int)Math.Round( f * pm.h ) );
		var rs = new ResampleableY32( pm, dest, f );
		for( int i = 0, w = pm.w; i < w; ++i ){
			rs.Resample( i );
		}
		return dest;
	}

	private static void Resample( Resampleable32 o ){
		var kernels = MagicKernelBase.Kernels( o );
		int n = o.DestLength;
		for( int i=0; i<n; ++i ){
			float r = 0, g = 0, b = 0, a = 0;
			var k = kernels[i];
			int j = 0, e = k.Max;
			for( int m = k.Min; m <= e; ++m, ++j ){
				var c = k.WeightsF[ j ];
				var src = o[ m ];
				r += c * src.r;
				g += c * src.g;
				b += c * src.b;
				a += c * src.a;
			}
			// Channels accumulate in float and are rounded to nearest by adding 0.5 before the
			// byte cast.
			o[i] = new Color32( (byte)( r + 0.5f ), (byte)( g + 0.5f ), (byte)( b + 0.5f ), (byte)( a + 0.5f ) );
		}
	}

	private abstract class Base : MagicKernelBase.IUpDown
	{
		public Beldero.Utils.Pixmap<Color> src, dest;
		public int max;

		/// <summary>
		/// Clamps an index to 0..max so taps past either edge repeat the border pixel.
		/// </summary>
		public int Limit( int n ){
			return n < 0 ? 0 : n > max ? max : n;
		}

		public abstract int DestLength { get; }
	}

	private abstract class Resampleable : Base, MagicKernelBase.IUpDown, MagicKernelBase.IFull
	{
		protected double f;
		public abstract Color this[ int n ] { get; set; }

		public double SrcOrigin {
			get
			{
				return 0;
			}
		}

		public double SrcSpacing {
			get
			{
				return f;
			}
		}

		public double DestOrigin {
			get
			{
				return 0;
			}
		}

		public double DestSpacing {
			get
			{
				return 1;
			}
		}
	}

	private class ResampleableX : Resampleable
	{
		/// <summary>
		/// Row being resampled; Resample sets it before each call, so one instance serves one row
		/// at a time.
		/// </summary>
		int j;

		public ResampleableX( Beldero.Utils.Pixmap<Color> src, Beldero.Utils.Pixmap<Color> dest, double f )
		{
			this.src = src;
			this.dest = dest;
			this.f = f;
			// Clamp limit along x, the axis being resized.
			this.max = src.w - 1;
		}

		public void Resample( int j )
		{
			this.j = j;
			PixmapColorMagicResampler.Resample( this );
		}

		public override int DestLength
		{
			get
			{
				return dest.w;
			}
		}

		/// <summary>
		/// Getter reads clamped source column i of row j; setter writes destination column i of the
		/// same row.
		/// </summary>
		public override Color this[ int i ]
		{
			get
			{
				return src[ Limit( i ), j ];
			}

			set
			{
				dest[ i, j ] = value;
			}
		}

	}

	private class ResampleableY : Resampleable
	{
		/// <summary>
		/// Fixed column; here the indexer's j runs along y.
		/// </summary>
		int i;

		public ResampleableY( Beldero.Utils.Pixmap<Color> src, Beldero.Utils.Pixmap<Color> dest, double f )
		{
			this.src = src;
			this.dest = dest;
			this.f = f;
			this.max = src.h - 1;
		}

		public void Resample( int i )
		{
			this.i = i;
			PixmapColorMagicResampler.Resample( this );
		}

		public override int DestLength
		{
			get
			{
				return dest.h;
			}
		}

		public override Color this[ int j ]
		{
			get
			{
				return src[ i, Limit( j ) ];
			}

			set
			{
				dest[ i, j ] = value;
			}
		}

	}

	private abstract class Base32 : MagicKernelBase.IUpDown
	{
		public Beldero.Utils.Pixmap<Color32> src, dest;
		public int max;

		public int Limit( int n ){
			return n < 0 ? 0 : n > max ? max : n;
		}

		public abstract int DestLength { get; }
	}

	private abstract class Resampleable32 : Base32, MagicKernelBase.IUpDown, MagicKernelBase.IFull
	{
		protected double f;
		public abstract Color32 this[ int n ] { get; set; }

		public double SrcOrigin {
			get
			{
				return 0;
			}
		}

		public double SrcSpacing {
			get
			{
				return f;
			}
		}

		public double DestOrigin {
			get
			{
				return 0;
			}
		}

		public double DestSpacing {
			get
			{
				return 1;
			}
		}
	}

	private class ResampleableX32 : Resampleable32
	{
		/// <summary>
		/// Color32 counterpart of ResampleableX.
		/// </summary>
		int j;

		public ResampleableX32( Beldero.Utils.Pixmap<Color32> src, Beldero.Utils.Pixmap<Color32> dest, double f )
		{
			this.src = src;
			this.dest = dest;
			this.f = f;
			this.max = src.w - 1;
		}

		public void Resample( int j )
		{
			this.j = j;
			PixmapColorMagicResampler.Resample( this );
		}

		public override int DestLength
		{
			get
			{
				return dest.w;
			}
		}

		public override Color32 this[ int i ]
		{
			get
			{
				return src[ Limit( i ), j ];
			}

			set
			{
				dest[ i, j ] = value;
			}
		}

	}

	private class ResampleableY32 : Resampleable32
	{
		int i;

		public ResampleableY32( Beldero.Utils.Pixmap<Color32> src, Beldero.Utils.Pixmap<Color32> dest, double f )
		{
			this.src = src;
			this.dest = dest;
			this.f = f;
			this.max = src.h - 1;
		}

		public void Resample( int i )
		{
			this.i = i;
			PixmapColorMagicResampler.Resample( this );
		}

		public override int DestLength
		{
			get
			{
				return dest.h;
			}
		}

		public override Color32 this[ int j ]
		{
			get
			{
				return src[ i, Limit( j ) ];
			}

			set
			{
				dest[ i, j ] = value;
			}
		}

	}
}
