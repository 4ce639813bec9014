/*
 * Boots into ChooseAvatar and checks that the loaded startup data matches the server rows. It then
 * stops the server and checks that the game reports no connection.
 */
using System.Linq;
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
		ServerData sd = ServerData.Instance;
		lock (Server.Store)
		{
			Assert.Equal(Server.Store["cards"].Count, sd.cardsMetaList.Count);
			// true.Equals counts only rows whose isActive holds a boxed bool true.
			Assert.Equal(Server.Store["inAppStore"].Count(r => true.Equals(r["isActive"])), sd.store.storeData.Count);
		}
		Assert.Equal(2, sd.tourServerData.tourMeta.tourId);
		Assert.True(Values.serverInitComplete());
	}

	[Fact]
	public void WithTheServerStoppedTheGameReportsNoConnection()
	{
		Server.Stop();
		Assert.True(RunUntil(() => !ServerData.Instance.internetConnected, 20f));
		Assert.False(ServerData.Instance.allStartupDataLoaded);
		// serverInitComplete is true offline even though startup loading never finished.
		Assert.True(Values.serverInitComplete());
	}
}
