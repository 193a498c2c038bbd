using Xunit;

[Collection("Game")]
public class BootTests
{
	[Fact]
	public void BootsToTheMainMenu()
	{
		Harness.Boot();
		Assert.Equal(CoreManager.Mode.MAIN_MENU, CoreManager.instance.mode);
		Assert.NotNull(ProjectRomeUser.me);
		Assert.True(Harness.Open<EarlyAccessWindow>() != null || Harness.Open<MainMenuWindow>() != null);
	}
}
