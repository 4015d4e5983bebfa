namespace Beldero.Utils
{
	/// a reusable box for passing a value as an object (no boxing garbage)
	public class Boxed<T>
	{
		public T Value;
	}
}
