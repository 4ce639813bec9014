using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void BootsToFirstSceneAndLoadsStartupDataFromServer()
	{
		Assert.Equal("ChooseAvatar", Application.loadedLevelName);
		Assert.True(StartupLoaded(), "ServerData did not reach allStartupDataLoaded");
		Assert.Contains("scene: ChooseAvatar", Show());
	}
}
