using System;

/// the magic kernel of MagicKernelLite for resamplers that describe their grids
public static class MagicKernelBase
{
	public interface IUpDown
	{
		int DestLength { get; }
	}

	// pixel n of a grid is centred on Origin + ( n + 0.5 ) * Spacing
	public interface IFull
	{
		double SrcOrigin { get; }
		double SrcSpacing { get; }
		double DestOrigin { get; }
		double DestSpacing { get; }
	}

	// weights of the source pixels Min..Max for one destination pixel
	public class Kernel
	{
		public int Min;
		public int Max;
		public float[] WeightsF;
	}

	[ThreadStatic]
	private static Kernel[] kernels = null;
	[ThreadStatic]
	private static double key_step;
	[ThreadStatic]
	private static double key_start;
	[ThreadStatic]
	private static int key_len;

	public static Kernel[] Kernels<T>( T o ) where T : IUpDown, IFull
	{
		double step = o.DestSpacing / o.SrcSpacing;
		double start = ( o.DestOrigin + 0.5 * o.DestSpacing - o.SrcOrigin ) / o.SrcSpacing - 0.5;
		int len = o.DestLength;
		if( kernels != null && step == key_step && start == key_start && len == key_len ){
			return kernels;
		}
		MagicKernelLite.CalcKernels( step, start, len );
		var addressors = MagicKernelLite.addressorsD;
		var weights = MagicKernelLite.weightsD;
		var res = new Kernel[ len ];
		for( int i = 0; i < len; ++i ){
			var a = addressors[ i ];
			var k = new Kernel();
			k.Min = a.Min;
			k.Max = a.Max;
			k.WeightsF = new float[ a.Max - a.Min + 1 ];
			for( int j = 0; j < k.WeightsF.Length; ++j ){
				k.WeightsF[ j ] = (float)weights[ a.addr + j ];
			}
			res[ i ] = k;
		}
		kernels = res;
		key_step = step;
		key_start = start;
		key_len = len;
		return res;
	}
}
