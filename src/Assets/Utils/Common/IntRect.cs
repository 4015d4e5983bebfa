namespace Beldero.Utils
{
	/// integer rectangle, bounds inclusive
	public struct IntRect
	{
		public int xMin;
		public int yMin;
		public int xMax;
		public int yMax;
	}
}
