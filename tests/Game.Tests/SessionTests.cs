// The invalid-session panel: a server call for a deleted player shows it, and its restart starts the game over.
using UnityEngine;
using Xunit;

public class SessionTests : GameTest
{
	public SessionTests() : base("ChooseAvatar", "p_rowan") { }

	[Fact]
	public void DeletedPlayerIsShownTheInvalidSessionPanelWhoseRestartStartsOverAsANewPlayer()
	{
		Assert.True(RunUntil(() => Application.loadedLevelName == "HomeScreen", 30f) && StartupLoaded());
		EngineHost.RunFor(1f); // the saves of the start-up are answered: none re-creates the row below
		lock (Server.Store) Server.Store["player"].RemoveAll(r => (string)r["objectId"] == "p_rowan");
		Tap("HomeScreenManager", "RefreshDailyNews");
		Assert.True(RunUntil(() => GameObject.Find("restartButton") != null));
		Commands.Press("restartButton");
		Assert.True(RunUntil(() => ServerData.Instance.allStartupDataLoaded, 30f));
		Assert.Null(ServerData.Instance.tourServerData.tourUserMeta); // loaded once the new player's data is in: no entry of Rowan's
		Assert.True(RunUntil(() => Application.loadedLevelName == "ChooseAvatar"));
		string id = ServerData.Instance.my_player.playerObjectId;
		Assert.NotEqual("p_rowan", id);
		Assert.Equal(id, PlayerPrefs.GetString("playerObjectId"));
		lock (Server.Store) Assert.Contains(Server.Store["player"], r => (string)r["objectId"] == id);
		EngineHost.RunFor(1f);
		Assert.Equal("ChooseAvatar", Application.loadedLevelName);
	}
}
