using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BehaviourTests;

// Shared dialogs, the legacy leaderboard and the battle push, on the booted game.
public class DialogTests : BootedTest
{
	static T Open<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = Obj(name, parent, typeof(T));
		go.SetActive(true);
		return go.GetComponent<T>();
	}

	[Fact]
	public void ConfirmationPanelPicksItsButtonsFromWhatItIsGiven()
	{
		int done = 0;
		var confirm = Open<ConfirmationManager>("Confirmation Panel");
		// A currency and an amount select the action button and the matching sprite; the action
		// runs the callback and, after one frame, the panel is gone.
		confirm.Init("Speed up?", () => done++, "silver", 50);
		Assert.Equal(("Speed up?", "50", true, false, false), (confirm.mainMessage.text, confirm.amountText.text, confirm.actionButton.gameObject.activeSelf, confirm.buyButton.gameObject.activeSelf, confirm.okButton.gameObject.activeSelf));
		Assert.Same(confirm.silverSprite, confirm.currencyImg.sprite);
		EngineHost.Step();
		Assert.False(confirm.facebookButton.activeSelf);
		confirm.actionButton.onClick.Invoke();
		EngineHost.Step();
		Assert.Equal(1, done);
		// Unity's overloaded == reports a destroyed component as null, which takes effect only
		// after the frame stepped above.
		Assert.True(confirm == null);

		var notice = Open<ConfirmationManager>("Confirmation Panel");
		// Without a currency only OK shows; OK runs the callback but keeps the panel, and only the
		// close button destroys it.
		notice.Init("Card locked", () => done++);
		Assert.True(notice.okButton.gameObject.activeSelf && !notice.actionButton.gameObject.activeSelf && !notice.buyButton.gameObject.activeSelf);
		notice.okButton.onClick.Invoke();
		EngineHost.Step();
		Assert.Equal(2, done);
		Assert.False(notice == null);
		notice.closeButton.onClick.Invoke();
		EngineHost.Step();
		Assert.True(notice == null);

		var shop = Open<ConfirmationManager>("Confirmation Panel");
		// An empty message with a currency is replaced by the stock not-enough text, and the buy
		// button leads to the Store scene.
		shop.Init("", null, "gold");
		Assert.Equal("You don't have enough gold. Go to Store to purchase", shop.mainMessage.text);
		Assert.True(shop.buyButton.gameObject.activeSelf && !shop.actionButton.gameObject.activeSelf);
		Assert.Same(shop.goldSprite, shop.currencyImg.sprite);
		shop.buyButton.onClick.Invoke();
		Assert.True(RunUntil(() => Application.loadedLevelName == "Store"));
	}

	[Fact]
	public void StorePromptRoutesByWhatThePlayerLacks()
	{
		var topBar = Open<TopBar_Canvas>("TopBar_Canvas");
		StoreMessage store = topBar.storeMessage;
		// The blood-point prompt turns on the top bar's blocker and names bp_pvpCost; closing
		// turns both off.
		store.init(storePackType.bp);
		Assert.True(store.gameObject.activeSelf && topBar.blocker.activeSelf);
		Assert.Equal(("you need " + Values.bp_pvpCost, "store"), (store.text.text, store.buttonText.text));
		store.OnButtonPressClose();
		Assert.False(store.gameObject.activeSelf || topBar.blocker.activeSelf);

		// The power-up prompt shows altText instead of text and points to battle; the hidden type
		// points to the deck builder, where the store button then goes.
		store.init(storePackType.powerUp);
		Assert.Equal("battle", store.buttonText.text);
		Assert.True(store.altText.gameObject.activeSelf && !store.text.gameObject.activeSelf);
		store.init(storePackType.hidden);
		Assert.Equal("my cards", store.buttonText.text);
		store.OnButtonPressStore();
		Assert.False(topBar.blocker.activeSelf || store.gameObject.activeSelf);
		Assert.True(RunUntil(() => Application.loadedLevelName == "DeckBuilder"));
	}

	[Fact]
	public void DailyLeaderboardShowsOneRowPerWinner()
	{
		// Three winning rows, two for one player: the board must group them by player into two
		// rows ranked by wins, 2 then 1.
		var win = new Dictionary<string, object> { { "userWon", true }, { "timeCompleted", System.DateTime.UtcNow.ToString("o") } };
		lock (Server.Store) Server.Store["PVPHistory"] = new[] { "p_a", "p_b", "p_a" }.Select((id, i) => new Dictionary<string, object>(win) {
			{ "objectId", "h" + i }, { "userId", DataRulesTests.Ptr("player", id) }, { "userName", id == "p_a" ? "Alma" : "Bram" } }).ToList();
		LoadScene("LeaderBoards");
		var ui = (leaderboards_UI)UnityEngine.Object.FindObjectOfType(typeof(leaderboards_UI));
		Assert.True(RunUntil(() => ui.leaderboardPanel.transform.childCount == 2));
		var rows = ui.leaderboardPanel.GetComponentsInChildren<leaderboard_PlayerPanel>();
		Assert.Equal(new[] { "1 Alma 2", "2 Bram 1" }, rows.Select(r => r.rankText.text + " " + r.playerNameText.text + " " + r.winsText.text));
		// Rechecked after more frames so a later refresh adding duplicate rows would fail.
		EngineHost.RunFor(0.3f);
		Assert.Equal(2, ui.leaderboardPanel.transform.childCount);
	}


	[Fact]
	public void BattlePushTellsTheDefenderTheOutcomeOnce()
	{
		// Copies the stored push rows under the store's lock, or returns an empty list before any
		// push exists.
		Func<List<Dictionary<string, object>>> pushes = () => { lock (Server.Store) return Server.Store.TryGetValue("pushNotifications", out var r) ? r.ToList() : new List<Dictionary<string, object>>(); };
		// attackerWon true means the defender lost, giving the DEFEATED! title; the flag must be
		// cleared within one frame so the push is sent only once.
		SD.pvpServerData.pvpOpponentData = new PVPHistoryData { targetObjectId = "p_rowan", attackerWon = true, bragMessage = "" };
		PushBehaviors.pushPVPMsg = true;
		EngineHost.Step();
		Assert.False(PushBehaviors.pushPVPMsg);
		Assert.True(RunUntil(() => pushes().Count == 1));
		Assert.Equal(("DEFEATED!", "You were attacked by " + Me.username + " and lost the fight."), ((string)pushes()[0]["title"], (string)pushes()[0]["msg"]));

		// attackerWon defaults to false here, so the defender won and the brag message becomes the
		// title in capitals.
		SD.pvpServerData.pvpOpponentData = new PVPHistoryData { targetObjectId = "p_rowan", bragMessage = "Too slow" };
		PushBehaviors.pushPVPMsg = true;
		Assert.True(RunUntil(() => pushes().Count == 2));
		Assert.Equal(("TOO SLOW", "You were attacked by " + Me.username + " and won the fight!"), ((string)pushes()[1]["title"], (string)pushes()[1]["msg"]));

		bool on = Values.pushAndroid_on;
		// With Android pushes off the flag is still consumed but nothing is stored; the setting is
		// restored before the asserts so a failure cannot leave it off for later tests.
		Values.pushAndroid_on = false;
		PushBehaviors.pushPVPMsg = true;
		EngineHost.RunFor(0.3f);
		Values.pushAndroid_on = on;
		Assert.False(PushBehaviors.pushPVPMsg);
		Assert.Equal(2, pushes().Count);
	}
}
