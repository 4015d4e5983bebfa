using Xunit;

public class StartupTests
{
	[Fact]
	public void Builds()
	{
		Assert.Equal(0, Program.Main(new string[0]));
	}
}
