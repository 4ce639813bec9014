using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Helpers for the start, sign-in and home screen tests: server rows, live objects, skipping game time.
public abstract class HomeTestBase : GameTest
{
	/// <summary>
	/// Every test begins only after startup data is in; a timeout fails here with the message
	/// instead of deep inside a test.
	/// </summary>
	protected HomeTestBase(string firstScene, string playerId) : base(firstScene, playerId) { Assert.True(StartupLoaded(), "startup data did not load"); }

	protected static PlayerData Me { get { return ServerData.Instance.my_player; } }
	protected static T Live<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType(typeof(T)) as T; }
	/// <summary>
	/// Convert.ToInt64 accepts the long, int or numeric string a stored row may hold.
	/// </summary>
	protected static long N(Dictionary<string, object> row, string key) { return Convert.ToInt64(row[key]); }
	/// <summary>
	/// Takes a pointer dictionary or a bare id string; any other value gives null.
	/// </summary>
	protected static string Id(object pointer) { return pointer is Dictionary<string, object> d ? d["objectId"] as string : pointer as string; }
	protected static Dictionary<string, object> Ptr(string className, string id) { return new Dictionary<string, object> { { "__type", "Pointer" }, { "className", className }, { "objectId", id } }; }

	protected List<Dictionary<string, object>> Rows(string className, Func<Dictionary<string, object>, bool> where = null)
	{
		// Returns a copied list so callers can filter and iterate outside the lock; an unknown
		// class gives an empty list.
		lock (Server.Store) return Server.Store.TryGetValue(className, out var rows) ? rows.Where(where ?? (r => true)).ToList() : new List<Dictionary<string, object>>();
	}

	protected Dictionary<string, object> Row(string className, string id) { return Rows(className, r => (string)r["objectId"] == id).FirstOrDefault(); }

	/// <summary>
	/// Polls for up to 10 s until the row exists and passes done, and returns false on timeout
	/// rather than throwing, so callers assert on it.
	/// </summary>
	protected bool Saved(string className, string id, Func<Dictionary<string, object>, bool> done) { return RunUntil(() => { var r = Row(className, id); return r != null && done(r); }, 10f); }

	protected bool SavedMe(Func<Dictionary<string, object>, bool> done) { return Saved("player", Me.playerObjectId, done); }

	// Game time passes in small steps, so each WaitForSeconds in a coroutine gets its frame.
	protected static void Advance(float seconds)
	{
		// Each 0.05 s jump gets its own frame, so Advance(0.5f) runs about ten fast-forward and
		// step pairs.
		for (float t = 0; t < seconds; t += 0.05f) { EngineHost.FastForward(0.05f); EngineHost.Step(); }
	}
}

// A new player on the avatar screen: sign-in, avatar, name and starter pack.
public class ChooseAvatarHomeTests : HomeTestBase
{
	/// <summary>
	/// The avatar list is built when the card_hero11 object exists; tests start only after that.
	/// </summary>
	public ChooseAvatarHomeTests() : base("ChooseAvatar", null) { Assert.True(RunUntil(() => GameObject.Find("card_hero11") != null), "avatar list not shown"); }

	ChooseAvatar Screen { get { return Live<ChooseAvatar>(); } }

	/// <summary>
	/// Leaves the flow on the name panel without entering a name.
	/// </summary>
	void PickAvatar(string cardId)
	{
		Tap("ChooseAvatar", "OnButtonGuestButton");
		Tap("ChooseAvatar", "OnButtonSelectAvatar", cardId);
		Tap("ChooseAvatar", "OnAvatarButtonYes");
	}

	void Register(string name)
	{
		Tap("InputField", "set_text", name);
		Tap("ChooseAvatar", "OnNameButtonYes");
		// Registration counts only once the saved row has both the new name and an avatarCardId.
		Assert.True(SavedMe(r => (string)r["username"] == name && r.ContainsKey("avatarCardId")), "player not registered");
		// A non-empty tutorial message is the sign that the starter pack was granted.
		Assert.True(RunUntil(() => Screen.tutorialMsg.messageText.text != ""), "starter pack not given");
	}

	[Fact]
	public void NewPlayerIsMadeByTheServerWithSevenStarterCards()
	{
		Assert.Equal("ChooseAvatar", Application.loadedLevelName);
		Assert.Equal(Me.playerObjectId, PlayerPrefs.GetString("playerObjectId"));
		Assert.NotNull(Row("player", Me.playerObjectId));
		// The server created the player row and exactly seven playerCards rows for it before any
		// choice was made.
		Assert.Equal(7, Rows("playerCards", r => Id(r["playerId"]) == Me.playerObjectId).Count);
		Assert.Equal(7, Me.myCards.Cards.Count);
		var slots = Screen.cardsPanelObject.GetComponentsInChildren<Image>().Select(i => i.name).ToList();
		// The panel's slots must list the starting-character card ids in the same order as
		// cardsMetaList.
		Assert.Equal(ServerData.Instance.cardsMetaList.Values.Where(m => m.isStartingCharacter).Select(m => m.objectID), slots);

		// A player who played on this device before goes from the login screen straight home.
		Boot.Start("ChooseAvatar", "p_rowan");
		Assert.True(RunUntil(() => Application.loadedLevelName == "HomeScreen"));
		Assert.Equal("Rowan", Me.username);
		Assert.True(RunUntil(() => Live<NewsFeedManager>() != null));
		Assert.Null(GameObject.Find("loadingPanel"));
	}

	[Fact]
	public void FacebookSignsNobodyInAndTheGuestGoesOn()
	{
		// Facebook sign-in does not log anybody in, so the opening login panel stays until the
		// guest button hides it.
		Tap("ChooseAvatar", "OnButtonFacebookConnect");
		Assert.False(Me.fb_loggedIn);
		Assert.True(Screen.openingLoginObject.activeSelf);
		Assert.False(Screen.facebookLoggedIn.activeSelf && Screen.loggedInImage.overrideSprite != null);
		Tap("ChooseAvatar", "OnButtonGuestButton");
		Assert.False(Screen.openingLoginObject.activeSelf);
	}

	[Fact]
	public void AvatarAndNameAreSavedWithTheAvatarCardInTheDeck()
	{
		Tap("ChooseAvatar", "OnButtonGuestButton");
		Tap("ChooseAvatar", "OnButtonSelectAvatar", "card_hero1");
		// Declining closes the register panel, so a second avatar can be picked and its name
		// shown.
		Tap("ChooseAvatar", "OnButtonNo");
		Assert.False(Screen.registerObject.activeSelf);
		Tap("ChooseAvatar", "OnButtonSelectAvatar", "card_hero2");
		Assert.Contains("cardNameText: Silas Crane", Show());
		Tap("ChooseAvatar", "OnAvatarButtonYes");
		// The name field starts filled with the player's current username.
		Assert.Equal(Me.username, Screen.nameInputField.text);
		Register("Wren");
		var me = Row("player", Me.playerObjectId);
		Assert.Equal(("card_hero2", "wren"), (Id(me["avatarCardMetaId"]), ((string)me["canonName"]).ToLower()));
		var cards = Rows("playerCards", r => Id(r["playerId"]) == Me.playerObjectId);
		// The avatar adds an eighth card, and all eight end up in the deck, which is saved
		// asynchronously, hence the wait.
		Assert.Equal(8, cards.Count);
		Assert.True(RunUntil(() => Rows("playerCards", r => Id(r["playerId"]) == Me.playerObjectId && r["inDeck"] is true).Count == 8));
		// avatarCardId must point at the new card whose meta is the chosen card_hero2.
		Assert.Contains(cards, r => (string)r["objectId"] == Id(me["avatarCardId"]) && Id(r["cardsId"]) == "card_hero2");
		Assert.Single(Rows("friendsLists", r => Id(r["playerId"]) == Me.playerObjectId));
	}

	[Fact]
	public void EmptyAndTakenNamesAreRefused()
	{
		PickAvatar("card_hero1");
		// An empty name disables the yes button; an existing player's name in capitals enables it
		// but is refused as taken.
		Tap("InputField", "set_text", "");
		Assert.False(Screen.nameYesButton.interactable);
		Tap("InputField", "set_text", "ROWAN");
		Assert.True(Screen.nameYesButton.interactable);
		Tap("ChooseAvatar", "OnNameButtonYes");
		Assert.True(RunUntil(() => Screen.nameTakenObject.activeSelf));
		// The field then holds a suggestion that starts with the typed name but differs from it.
		Assert.StartsWith("ROWAN", Screen.nameInputField.text);
		Assert.NotEqual("ROWAN", Screen.nameInputField.text);
		// The taken name matches case-insensitively through canonName; no second player gets it,
		// no avatar is saved and the card count stays at seven.
		Assert.Single(Rows("player", r => ((string)r["canonName"]).ToLower() == "rowan"));
		Assert.Null(Row("player", Me.playerObjectId).GetValueOrDefault("avatarCardId"));
		Assert.Equal(7, Me.myCards.Cards.Count);
	}

	[Fact]
	public void StarterPackIsRevealedAndClaimedIntoHome()
	{
		PickAvatar("card_hero3");
		Register("Ashling");
		Assert.Contains("messageText: you received your first card pack! Touch the cards to learn more about them", Show());
		var starters = Rows("playerCards", r => Id(r["playerId"]) == Me.playerObjectId && Id(r["cardsId"]) != "card_hero3").Select(r => Id(r["cardsId"]));
		// rewardId is private, so it is read through reflection.
		var shown = Screen.rewardCards.Select(c => (string)typeof(Store_Card).GetField("rewardId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c)).ToList();
		// The first seven revealed cards are the starter cards in any order, and the eighth is the
		// chosen avatar.
		Assert.Equal(starters.OrderBy(s => s), shown.Take(7).OrderBy(s => s));
		Assert.Equal("card_hero3", shown[7]);
		Tap("GenericMsgScr", "close");
		// Twelve seconds of game time let the card flips finish and make the cards and begin
		// button usable.
		Advance(12f);
		Assert.All(Screen.rewardCards, c => Assert.True(c.isFlipped && c.GetComponent<Button>().interactable));
		Assert.True(Screen.beginButton.activeSelf);

		Tap("ChooseAvatar", "OnButtonPressClaim");
		Assert.True(RunUntil(() => Application.loadedLevelName == "HomeScreen"));
		// The saved tutorial step depends on pvpTutFirst: t_pvpAttacked when it is set,
		// t_facebookLogin otherwise, and questTutDone must equal it.
		int state = Me.pvpTutFirst ? Me.t_pvpAttacked : Me.t_facebookLogin;
		Assert.True(SavedMe(r => N(r, "mainTutProgress") == state && r["questTutDone"] is bool done && done == Me.pvpTutFirst));
		Assert.Contains(Me.avatarCardID, Me.myDeck.Cards.Keys);
		Assert.Equal(8, Me.myDeck.Cards.Count);
	}
}

// A returning player (Rowan, seeded with a feed, a referral, a past tournament prize and a support message).
public class HomeTests : HomeTestBase
{
	/// <summary>
	/// Starts on MainMenu as the seeded returning player.
	/// </summary>
	public HomeTests() : base("MainMenu", "p_rowan") { }

	HomeScreenManager Home(bool quiet = true)
	{
		// Quiet mode clears the support message and marks past tournament prizes as taken so no
		// popup covers the screen.
		if (quiet)
		{
			Me.customerServiceMessageType = 0;
			ServerData.Instance.tourServerData.pastTourUserMeta.ForEach(u => u.gotReward = true);
		}
		LoadScene("HomeScreen");
		Assert.True(RunUntil(() => Live<NewsFeedManager>() != null), "news feed not filled");
		// Extra time lets the feed and panels finish filling after the first feed row appears.
		EngineHost.RunFor(0.3f);
		return Live<HomeScreenManager>();
	}

	static NewsFeedManager Feed(string text)
	{
		// Finds the live feed row whose text contains text, or null when none does.
		return Live<HomeScreenManager>().newsFeedScrollPanel.GetComponentsInChildren<NewsFeedManager>().FirstOrDefault(n => n.newsFeedText.text.Contains(text));
	}

	static void TapFeed(string text)
	{
		NewsFeedManager row = Feed(text);
		Assert.NotNull(row);
		// A null event is passed, so the row's handler must act without event data.
		row.OnPointerUp(null);
		EngineHost.RunFor(0.2f);
	}

	[Fact]
	public void DevMenuWaitsForDataThenRestartsTutorialAndOpensScenes()
	{
		Assert.True(GameObject.Find("homeButton").GetComponent<Button>().interactable);
		PlayerPrefs.SetInt("ActivateCCTutorial", 1);
		// OpenSubPanel toggles: the first call shows subPanel and the second removes it.
		Tap("MainMenu", "OpenSubPanel");
		Advance(0.5f);
		Assert.NotNull(GameObject.Find("subPanel"));
		Tap("MainMenu", "OpenSubPanel");
		Advance(0.5f);
		Assert.Null(GameObject.Find("subPanel"));
		// RestartTutorial sets the state to t_mainMenu, deletes the ActivateCCTutorial preference
		// and saves the progress.
		Tap("MainMenu", "RestartTutorial");
		Assert.Equal(Me.t_mainMenu, Me.getTutorialState());
		Assert.False(PlayerPrefs.HasKey("ActivateCCTutorial"));
		Assert.True(SavedMe(r => N(r, "mainTutProgress") == Me.t_mainMenu));
		// Scene index "16" is expected to land on HomeScreen.
		Tap("MainMenu", "ChangeToScene", "16");
		Assert.True(RunUntil(() => Application.loadedLevelName == "HomeScreen"));
		LoadScene("MainMenu");
		Tap("MainMenu", "Quit");
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void HubButtonsOpenTheirScenes()
	{
		Home();
		// Set to a non-zero tab so the assert proves opening the Store through scene "17" resets
		// it to 0.
		Values.currStoreTab = 2;
		Tap("HomeScreenManager", "ChangeToScene", "17");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Store"));
		Assert.Equal(0, Values.currStoreTab);
		Home();
		Tap("HomeScreenManager", "SettingsButton");
		Assert.True(RunUntil(() => Application.loadedLevelName == "TestScreen"));
		Home();
		Tap("HomeScreenManager", "LoadArtifacts");
		Assert.True(RunUntil(() => Application.loadedLevelName == "DeckBuilder"));
		Home();
		Tap("HomeScreenManager", "Quit");
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void HomeTutorialLeavesOnlyTheQuestButtonToPress()
	{
		// With both tutorial flags false, only the second of the four hub buttons, the quest
		// button, stays pressable.
		Me.questTutDone = false;
		Me.pvpTutFirst = false;
		Home();
		Assert.Equal(new[] { false, true, false, false }, Live<HomeScreenManager>().buttonPanels.GetComponentsInChildren<Button>().Select(b => b.interactable));
		Press("questButton");
		Assert.True(RunUntil(() => Application.loadedLevelName == "EpisodeSelection"));
	}

	[Fact]
	public void NewsFeedComesFromThePlayerAndRefreshesAndItsRowsAct()
	{
		Home();
		var texts = Show();
		Assert.Contains("newsFeedText: <color=red>Greta</color> has accepted your invite. Claim your 100 gold now!", texts);
		Assert.Contains("newsFeedText: Your <color=red>daily reward</color> is ready. Claim it now!", texts);
		Assert.Contains("newsFeedText: You lost to <color=red>Tobias</color>. <b>\"Too slow!\"</b>", texts);
		Assert.Contains("newsFeedText: Your Collection <color=red>Harvest Moon</color> is complete. Go Claim the reward", texts);

		// The new battle row is written straight into the store, so only a refresh can bring it
		// into the feed.
		lock (Server.Store) Server.Store["playerNotification"].Add(new Dictionary<string, object> {
			{ "objectId", "noti_new" }, { "createdAt", DateTime.UtcNow.ToString("o") }, { "updatedAt", DateTime.UtcNow.ToString("o") }, { "type", 1L },
			{ "message", "Elsie has defeated you" }, { "playerId", Ptr("player", "p_rowan") }, { "attackerId", Ptr("player", "p_elsie") },
			{ "attackerName", "Elsie" }, { "playerWon", true }, { "cardDataId", "" }, { "cardMetaId", "" } });
		// Scrollbar value 1 with size 0.1 imitates the pull-down that reloads notifications;
		// playerWon on the defended player gives a "You defeated" row.
		Tap("Scrollbar", "set_value", "1");
		Tap("Scrollbar", "set_size", "0.1");
		Assert.True(RunUntil(() => Feed("You defeated <color=red>Elsie</color>") != null), "pull-down refresh did not load the new battle");

		// The unlocked-quest row opens Quests for the player's suggested quest map, which must
		// exist as a row.
		TapFeed("has been unlocked");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Quests"));
		Assert.NotNull(Row("QuestMap", Me.suggestedQuestMapObjectId));
	}

	[Fact]
	public void RevengeFromTheFeedStartsTheBattle()
	{
		Home();
		int bp = Me.bloodPoints_current;
		// Tapping the row opens the rematch panel titled revenge and deletes that notification on
		// the server.
		TapFeed("Tobias");
		Assert.Contains("nameText: Tobias Level 9", Show());
		Assert.Equal("revenge", Live<Rematch_panel>().titleText.text);
		Assert.True(RunUntil(() => Row("playerNotification", "noti_rowan_tobias") == null), "notification not deleted");
		Tap("Rematch_panel", "OnButtonYes");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Battle"));
		// Confirming creates exactly one history row between the two players, takes bp_pvpCost
		// blood points and sets the opponent name.
		Assert.Single(Rows("PVPHistory", r => Id(r["userId"]) == "p_rowan" && Id(r["enemyId"]) == "p_tobias"));
		Assert.True(SavedMe(r => N(r, "bloodPointsCurrent") == bp - Values.bp_pvpCost));
		Assert.Equal("Tobias", ServerData.Instance.pvpServerData.pvpOpponentData.targetName);
	}

	[Fact]
	public void RevengeIsRefusedWithoutBloodPointsOrAFullDeck()
	{
		Home();
		// With no blood points, Yes shows the refill prompt priced at bp_refillCost and closes the
		// rematch panel.
		Me.bloodPoints_current = 0;
		TapFeed("Tobias");
		Tap("Rematch_panel", "OnButtonYes");
		Assert.Contains(Show(), s => s.StartsWith("descText: would you like to spend " + Values.bp_refillCost + " gold to refill your") && s.Contains("blood points"));
		Assert.Null(Live<Rematch_panel>());

		Me.bloodPoints_current = 5;
		// Removing a non-avatar card leaves the deck below the six it needs; the notification is
		// re-added because the first tap deleted the original.
		Me.myDeck.Cards.Remove(Me.myDeck.Cards.Keys.First(k => k != Me.avatarCardID));
		Me.listOfNotis.Add(new NotificationMeta { type = Values.n_PVPBattle, attackerName = "Tobias", attackerID = "p_tobias", message = "rematch",
			attackerAvatarID = "card_hero4", attackerAltAvatarID = "pc_tobias_1", cardDataID = "", createdAt = DateTime.UtcNow });
		Home();
		TapFeed("Tobias");
		Tap("Rematch_panel", "OnButtonYes");
		Assert.Contains(Show(), s => s.Contains("You must have at least 6 cards in your deck to battle"));
		// After the refusal the game stays home, writes no history row and charges no blood
		// points.
		EngineHost.RunFor(0.5f);
		Assert.Equal("HomeScreen", Application.loadedLevelName);
		Assert.Empty(Rows("PVPHistory", r => Id(r["userId"]) == "p_rowan" && Id(r["enemyId"]) == "p_tobias"));
		Assert.Equal(5, Me.bloodPoints_current);
	}

	[Fact]
	public void FacebookReferralGoldIsClaimedOnce()
	{
		Home();
		int gold = Me.gold;
		TapFeed("Greta");
		// The invite row is marked goldClaimed and 100 gold is saved; the row is then dropped from
		// the feed and fbInvitesMetas, and it stays gone after reopening home.
		Assert.True(Saved("facebookInvites", "fbi_rowan_greta", r => r["goldClaimed"] is true));
		Assert.True(SavedMe(r => N(r, "gold") == gold + 100));
		Assert.Contains("messageText: 100 gold has been awarded to you for successfully recruiting a friend to join you in the Demimonde", Show());
		Assert.Null(Feed("Greta"));
		Assert.Empty(Me.fbInvitesMetas);
		Home();
		Assert.Null(Feed("Greta"));
	}

	// Claims the day whose button shows; returns that day's label.
	string ClaimDaily()
	{
		Assert.True(RunUntil(() => GameObject.Find("claimButton") != null), "no claimable day");
		// The claim button's parent panel holds the label of the day that can be claimed.
		string day = GameObject.Find("claimButton").transform.parent.GetComponent<DailyRewardPanel>().dayText.text;
		Press("claimButton");
		return day;
	}

	[Fact]
	public void DailyRewardIsClaimedOnceADayAndTheStreakGoesOn()
	{
		Home();
		int gold = Me.gold, silver = Me.silver;
		TapFeed("daily reward");
		Assert.Contains("dayText: DAY 1 = ", Show());
		Assert.Equal("DAY 1 = ", ClaimDaily());
		// Day 1 pays dailyGold and dailySilver and sets the streak to 1; the claim button, the
		// feed row and CanClaimDaily all go off.
		Assert.True(SavedMe(r => N(r, "gold") == gold + Values.dailyGold && N(r, "silver") == silver + Values.dailySilver && N(r, "consDailyReceived") == 1));
		EngineHost.RunFor(0.3f);
		Assert.Null(GameObject.Find("claimButton"));
		Assert.Null(Feed("daily reward"));
		Assert.False(Live<HomeScreenManager>().CanClaimDaily());

		// One day of game time makes the next day claimable.
		EngineHost.FastForward(86400f);
		Home();
		Tap("HomeScreenManager", "OpenDailyReward");
		Assert.Equal("DAY 2 = ", ClaimDaily());
		int day2 = (int)(Values.dailyGold * Values.dailyRate);
		// The total implies day 2 pays dailyGold plus dailyGold * dailyRate truncated: with
		// dailyGold 10 and rate 1.5, day 1 adds 10 and day 2 adds 10 + 15, 35 in all.
		Assert.True(SavedMe(r => N(r, "gold") == gold + 2 * Values.dailyGold + day2 && N(r, "consDailyReceived") == 2));
	}

	[Fact]
	public void DailyRewardCardDayGivesACardAndAMissedDayResetsTheStreak()
	{
		// The streak sits on the first card day and the last claim was 25 hours ago, and the claim
		// still continues the streak.
		Me.consDailyReceived = Values.dailyRewardCardDays[0];
		Me.dailyReceivedDate = ServerData.Instance.GetCurrentServerTime().AddHours(-25);
		Home();
		var had = Rows("playerCards", r => Id(r["playerId"]) == "p_rowan").Select(r => (string)r["objectId"]).ToList();
		Tap("HomeScreenManager", "OpenDailyReward");
		Assert.Equal("DAY 3 = ", ClaimDaily());
		Assert.True(RunUntil(() => Rows("playerCards", r => Id(r["playerId"]) == "p_rowan").Count == had.Count + 1), "no reward card");
		string card = Id(Rows("playerCards", r => Id(r["playerId"]) == "p_rowan" && !had.Contains((string)r["objectId"])).Single()["cardsId"]);
		// Exactly one card is added, with the rarity in dailyRewardCardDays[2], and the streak
		// grows by one.
		Assert.Equal(Values.dailyRewardCardDays[2], ServerData.Instance.cardsMetaList[card].rarity);
		Assert.Equal(Values.dailyRewardCardDays[0] + 1, Me.consDailyReceived);

		Tap("DailyReward", "DestroyPanel");
		// After three days without a claim, opening the panel saves the streak as 0 and offers day
		// 1 again.
		EngineHost.FastForward(3 * 86400f);
		Tap("HomeScreenManager", "OpenDailyReward");
		Assert.True(SavedMe(r => N(r, "consDailyReceived") == 0));
		Assert.Equal("DAY 1 = ", ClaimDaily());
	}

	[Fact]
	public void DailyQuestsOpenWithProgressAndACompletedOneIsClaimed()
	{
		DailyQuestsMeta first = Me.dailyQuestMeta[0];
		// The first quest is completed in full and the second advanced by one before home opens.
		Me.CheckAndUpdateDailyQuest(first.questType, first.amountCompleted);
		Me.CheckAndUpdateDailyQuest(Me.dailyQuestMeta[1].questType);
		int gold = Me.gold;
		Home();
		var rows = Show().Where(s => s.StartsWith("DailyQuestRow(Clone): ")).ToList();
		// Three quest rows plus the daily login row, which is always last.
		Assert.Equal(4, rows.Count);
		Assert.EndsWith(first.amountCompleted + "/" + first.amountCompleted, rows[0]);
		Assert.EndsWith("1/" + Me.dailyQuestMeta[1].amountCompleted, rows[1]);
		Assert.Equal("DailyQuestRow(Clone): daily login reward", rows[3]);
		int done = Me.dailyQuestMeta.Where((q, i) => Me.dailyQuestProgress[i] >= q.amountCompleted).Count();
		// The badge counts the finished quests plus one for the daily login.
		Assert.Equal((done + 1).ToString(), Live<HomeScreenManager>().dailyQuestNoti.GetComponentInChildren<Text>().text);

		Press("DailyQuestRow(Clone)");
		// Pressing the finished row pays dailyGold and moves the quest from the saved dailyQuests
		// to dailyQuestsDone, leaving three.
		Assert.True(SavedMe(r => N(r, "gold") == gold + Values.dailyGold && !((List<object>)r["dailyQuests"]).Contains(first.objectId)));
		Assert.Contains(first.objectId, Me.dailyQuestsDone);
		Assert.Equal(3, Me.dailyQuestMeta.Count);
		Assert.DoesNotContain(Me.dailyQuestMeta, q => q.objectId == first.objectId);
	}

	[Fact]
	public void FeaturedCarouselTurnsAndOpensItsItem()
	{
		HomeScreenManager home = Home();
		FeaturedCard[] cards = home.featuredCardMainPanel.GetComponentsInChildren<FeaturedCard>();
		// One card per Values.totalFeaturedCards, named by index, and the first three types come
		// in this order.
		Assert.Equal(Enumerable.Range(0, Values.totalFeaturedCards).Select(i => "Feature " + i), cards.Select(c => c.name));
		Assert.Equal(new[] { Values.f_cardDetail, Values.f_tournament, Values.f_collection }, cards.Take(3).Select(c => c.featuredType));
		// Only the card on show has its timer enabled, which is how the test tells which card is
		// current.
		Assert.True(cards[0].timerText.enabled && !cards[1].timerText.enabled);
		// Six seconds are enough for the carousel to turn by itself to the next card.
		Advance(6f);
		Assert.True(cards[1].timerText.enabled && !cards[0].timerText.enabled, "carousel did not turn");

		var data = new PointerEventData(EventSystem.current) { position = new Vector2(300, 0) };
		cards[1].OnPointerDown(data);
		cards[1].OnBeginDrag(data);
		// Dragging left by 200 pixels turns one card forward.
		data.position = new Vector2(100, 0);
		cards[1].OnEndDrag(data);
		Advance(1f);
		Assert.True(cards[2].timerText.enabled && !cards[1].timerText.enabled, "swipe did not turn");

		Press("Feature 1");
		Assert.True(RunUntil(() => Application.loadedLevelName == "TourMenu"));
	}

	[Fact]
	public void DebugHandlersEncodeTheFeaturedCardAndOpenSebsRematch()
	{
		HomeScreenManager home = Home();
		// The featured card art must be loaded before TestTwitter runs.
		Assert.True(RunUntil(() => home.featuredCardImg.sprite != null), "featured card art not loaded");
		Tap("HomeScreenManager", "TestTwitter");
		Tap("HomeScreenManager", "ShowRematchPanelForSeb1");
		Assert.Contains("messageText: fight TestPlayer1 for 1 blood point?", Show());
	}

	[Fact]
	public void TournamentPrizeIsGivenOnReturnAfterTheSupportMessage()
	{
		int gold = Me.gold, silver = Me.silver;
		Home(false);
		// The first OK dismisses the support message; the prize popup then shows the rank from the
		// seeded row.
		Press("okButton");
		Assert.True(RunUntil(() => Show().Contains("mainMessage: Congratulations! You have achieved rank 2 in the last tournament. Claim your reward now!")));
		Press("okButton");
		// Claiming saves the reward on the tournament row and pays 50 gold, 500 silver and one
		// card_hero5 card, and the pending award list empties.
		Assert.True(Saved("tournaments_users", "tu_1_rowan", r => r["gotReward"] is true && (string)r["rewardId"] == "card_hero5" && N(r, "battleRank") == 2));
		Assert.True(SavedMe(r => N(r, "gold") == gold + 50 && N(r, "silver") == silver + 500));
		Assert.True(RunUntil(() => Rows("playerCards", r => Id(r["playerId"]) == "p_rowan" && Id(r["cardsId"]) == "card_hero5").Count == 1));
		Assert.Empty(Live<HomeScreenManager>().playerTourAwards);
	}

	[Fact]
	public void SupportMessageIsShownAndClosedAndAPrizeClaimWritesToSupport()
	{
		// Marking prizes as taken leaves only the support message.
		ServerData.Instance.tourServerData.pastTourUserMeta.ForEach(u => u.gotReward = true);
		Home(false);
		Assert.Contains("mainMessage: Sorry for the trouble with last week's store! Your missing gold has been restored.", Show());
		Assert.True(Live<HomeScreenManager>().blocker.activeSelf);
		Press("okButton");
		Assert.True(SavedMe(r => N(r, "customerServiceMessageType") == 0));
		// The blocker stays on after OK and turns off within 0.6 s of game time.
		Advance(0.6f);
		Assert.False(Live<HomeScreenManager>().blocker.activeSelf);

		HomeScreenManager home = Live<HomeScreenManager>();
		// Type 1 turns the OK button into Claim, which opens a mail link.
		Me.customerServiceMessageType = 1;
		Me.customerServiceMessage = "You won the grand prize!";
		home.StartCoroutine(home.RetrieveCustomerServiceMessage());
		Assert.True(RunUntil(() => Show().Contains("okButton: Claim")));
		var log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		// The opened URL is only written to the console, so Console.Out is captured and restored
		// in finally even if Press throws.
		try { Press("okButton"); } finally { Console.SetOut(console); }
		Assert.Contains("OpenURL: mailto:support@studio.example?subject=Claim%20Penny%20Dreadful%20Tournament%20Grand%20Prize", log.ToString());
		// The mail link carries the player id so support can find the account.
		Assert.Contains("p_rowan", log.ToString());
		Assert.True(SavedMe(r => N(r, "customerServiceMessageType") == 0));

		Values.enableMotD = true;
		// Type 100 with enableMotD shows the message of the day; OK turns MotD off and clears the
		// type.
		Me.customerServiceMessageType = 100;
		home.StartCoroutine(home.RetrieveCustomerServiceMessage());
		Assert.True(RunUntil(() => Show().Contains("mainMessage: " + Values.messageOfTheDay)));
		Press("okButton");
		Assert.False(Values.enableMotD);
		Assert.Equal(0, Me.customerServiceMessageType);
	}
}
