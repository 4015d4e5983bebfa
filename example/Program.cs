// The host: plays Unity's part for the app (see ../shared/DESIGN.md, "The start").
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
