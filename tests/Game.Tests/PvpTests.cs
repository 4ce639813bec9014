// PvP, tournaments, the wheel, the daily leaderboard and the debug screen, played as the debug screen's player "Vesper"
// (seed id SsuKDvBBnU: level 13, a six-card deck, 100 gold, 5 blood points, not in the running tournament).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PvpTests : GameTest
{
	/// <summary>
	/// The seed player's objectId, used both as her row's "objectId" in the Store and as the id
	/// inside pointer fields such as userId, playerId and attackerId.
	/// </summary>
	const string Vesper = "SsuKDvBBnU";

	/// <summary>
	/// xUnit builds a new instance for every test, so this base setup and the startup check run
	/// before each fact, and a failed load fails the test here instead of at a later step.
	/// </summary>
	public PvpTests() : base("ChooseAvatar", Vesper) { Assert.True(StartupLoaded(), "startup data did not load"); }

	static PlayerData Me { get { return ServerData.Instance.my_player; } }
	static PVPServerData Pvp { get { return ServerData.Instance.pvpServerData; } }
	static TourServerData Tour { get { return ServerData.Instance.tourServerData; } }
	/// <summary>
	/// Returns an active object of that type in the loaded scene, or null when there is none; the
	/// "as T" cast keeps a missing object as null rather than throwing.
	/// </summary>
	static T Live<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType(typeof(T)) as T; }
	/// <summary>
	/// Store rows hold references either as pointer dictionaries or as bare id strings, and this
	/// reads both: Id(Ptr("player", "p_elsie")) and Id("p_elsie") both give "p_elsie". Any other
	/// value gives null, and a dictionary without "objectId" throws KeyNotFoundException.
	/// </summary>
	static string Id(object pointer) { return pointer is Dictionary<string, object> d ? d["objectId"] as string : pointer as string; }
	/// <summary>
	/// Builds the dictionary form that rows use for timestamps, with the time written as an ISO
	/// 8601 round-trip string ("o" format).
	/// </summary>
	static Dictionary<string, object> Date(DateTime t) { return new Dictionary<string, object> { { "__type", "Date" }, { "iso", t.ToString("o") } }; }
	static Dictionary<string, object> Ptr(string className, string id) { return new Dictionary<string, object> { { "__type", "Pointer" }, { "className", className }, { "objectId", id } }; }

	/// <summary>
	/// ToList copies the matching rows while the lock is held, so callers can enumerate the result
	/// after the lock is released. A class with no table gives an empty list rather than throwing,
	/// and a null filter keeps every row.
	/// </summary>
	List<Dictionary<string, object>> Rows(string className, Func<Dictionary<string, object>, bool> where = null)
	{
		lock (Server.Store) return Server.Store.TryGetValue(className, out var rows) ? rows.Where(where ?? (r => true)).ToList() : new List<Dictionary<string, object>>();
	}

	/// <summary>
	/// Unlike Rows, this expects the class table to exist already; a missing class throws
	/// KeyNotFoundException.
	/// </summary>
	void Insert(string className, Dictionary<string, object> row)
	{
		lock (Server.Store) Server.Store[className].Add(row);
	}

	/// <summary>
	/// Matches on userId, so these are only the fights Vesper started, not those where she is the
	/// enemyId.
	/// </summary>
	List<Dictionary<string, object>> MyBattles() { return Rows("PVPHistory", r => Id(r["userId"]) == Vesper); }

	/// <summary>
	/// GameObject.Find returns null for a missing or inactive root, which makes this throw.
	/// GetComponentsInChildren also includes the root and, by default, only active children.
	/// </summary>
	static T[] Under<T>(string root) { return GameObject.Find(root).GetComponentsInChildren<T>(); }
	/// <summary>
	/// This is a substring test over every shown line, so a short text such as "&gt;Rowan&lt;"
	/// matches wherever it appears inside a longer label.
	/// </summary>
	static bool Shows(string text) { return Show().Any(l => l.Contains(text)); }

	// The list entry (opponent or friend) whose label starts with that name.
	static T Entry<T>(string root, string name) where T : Component
	{
		// The second test catches names inside rich text, such as
		// "<color=#C12B05ff>Tobias</color>". First throws InvalidOperationException when no entry
		// matches.
		return Under<T>(root).First(c => c.GetComponentsInChildren<Text>().Any(t => t.text.StartsWith(name) || t.text.Contains(">" + name + "<")));
	}

	// All spent just now, so the refill clock gives none back yet.
	static void NoBloodPoints()
	{
		Me.bloodPoints_current = 0;
		Me.lastBPUsedDate = ServerData.Instance.GetCurrentServerTime();
	}

	void OpenPvp()
	{
		LoadScene("PVPMenu");
		// Five entries, one for each of the five new-player opponents the first test expects by
		// name.
		Assert.True(RunUntil(() => Under<PVP_cardUI>("PVPMain_Canvas").Length == 5), "opponents not listed");
	}

	// Confirms the open fight panel; the validated fight creates its history row and starts the Battle scene.
	void Fight()
	{
		Tap("Rematch_panel", "OnButtonYes");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Battle"), "the battle did not start");
	}

	// The Battle scene's hand-over: the reward window of the finished fight records it when closed.
	static void Finish(bool won)
	{
		// The prefab is loaded straight from Resources, so a finished fight can be recorded
		// without playing the Battle scene.
		RewardsPF window = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Reward/rewardWindow"))).GetComponent<RewardsPF>();
		window.init(0, 0, 0, false);
		// A win passes 3 and a loss passes 0 in the second argument.
		window.setQuestResults(won, won ? 3 : 0, null, true);
		window.OnNextButtonPressed();
	}

	[Fact]
	public void PvpListsOpponentsAndAnAttackCostsABloodPointAndStartsARecordedBattle()
	{
		OpenPvp();
		// Sequence equality, so the listed order is checked as well as the names.
		Assert.Equal(new[]{ "Greta", "Tobias", "Rowan", "Grimsby", "Elsie" }, Pvp.pvpNewPlayerData.Select(c => c.name));
		Tap("PVPMain_Canvas", "OnShowOpponentButtonPressed");
		Assert.True(RunUntil(() => Live<PVPMain_Canvas>().strongerLoaded), "stronger opponents not loaded");
		Assert.Equal(new[]{ "Greta" }, Pvp.pvpStrongerPlayerData.Select(c => c.name));
		Assert.True(Shows("Show Weaker") && Shows("bonusText: +"), "stronger list not shown with its bonus");

		Entry<PVP_cardUI>("PVPMain_Canvas", "Greta").OnClick();
		Assert.True(Shows("messageText: fight Greta for 1 blood point?"));
		Fight();
		// The seed's 5 blood points minus the 1 named in the prompt leaves 4.
		Assert.Equal(4, Me.bloodPoints_current);
		// Assert.Single fails on zero rows or on several rows, and otherwise returns the one row.
		var battle = Assert.Single(MyBattles());
		Assert.Equal("p_greta", Id(battle["enemyId"]));
		// The row exists as soon as the fight starts but stays incomplete until a reward window
		// records the result.
		Assert.False((bool)battle["isComplete"]);
		// All six seed deck cards are stored on the row.
		Assert.Equal(6, ((List<object>)battle["playerDeckIds"]).Count);
	}

	[Fact]
	public void AnAttackIsRefusedWithoutBloodPointsOrWithADeckTooSmall()
	{
		OpenPvp();
		NoBloodPoints();
		Entry<PVP_cardUI>("PVPMain_Canvas", "Elsie").OnClick();
		Tap("Rematch_panel", "OnButtonYes");
		Assert.True(Shows("to refill your <color=#C32D06> blood points"), "no refill offered");

		Me.bloodPoints_current = 5;
		// Removing one of the six deck cards leaves five, one below the minimum the message names.
		CardData artifact = Me.myDeck.Cards.Values.First(c => c.cardMeta.type == 3);
		Me.myDeck.Cards.Remove(artifact.cardDataObjectId);
		Entry<PVP_cardUI>("PVPMain_Canvas", "Elsie").OnClick();
		Tap("Rematch_panel", "OnButtonYes");
		Assert.True(Shows("You must have at least 6 cards in your deck"), "deck rule not shown");
		// One second of game time passes, so a scene change that came late would still be caught
		// by the next assert.
		EngineHost.RunFor(1f);
		Assert.Equal("PVPMenu", Application.loadedLevelName);
		// Neither refusal creates a history row or spends a blood point.
		Assert.Empty(MyBattles());
		Assert.Equal(5, Me.bloodPoints_current);
	}

	[Fact]
	public void AWonFightIsRecordedAndTheDefenderNotified()
	{
		OpenPvp();
		Entry<PVP_cardUI>("PVPMain_Canvas", "Tobias").OnClick();
		Fight();
		Finish(true);
		string id = MyBattles().Single()["objectId"] as string;
		// Marking the defender and writing the notification are polled rather than read at once,
		// so each waits with RunUntil.
		Assert.True(RunUntil(() => Rows("player", r => (string)r["objectId"] == "p_tobias" && r.ContainsKey("lastAttacked")).Any()), "defender not marked attacked");
		var battle = Rows("PVPHistory", r => (string)r["objectId"] == id).Single();
		Assert.True((bool)battle["isComplete"] && (bool)battle["userWon"]);
		Assert.True(RunUntil(() => Rows("playerNotification", r => Id(r["playerId"]) == "p_tobias").Any()), "defender not notified");
		var note = Rows("playerNotification", r => Id(r["playerId"]) == "p_tobias").Single();
		Assert.Equal(Vesper, Id(note["attackerId"]));
		// The notification is written from the defender's side, so Vesper's win is stored as
		// playerWon false.
		Assert.False((bool)note["playerWon"]);
		Assert.True(RunUntil(() => Rows("pushNotifications", r => Id(r["playerId"]) == "p_tobias").Any()), "no push message sent");
		Assert.True(Values.pvp_historyRefresh);
	}

	[Fact]
	public void RecentBattlesListedARevengeStartsAndTheAttackerIsAddedAsFriend()
	{
		// A tourId of -1 leaves the tourId field off the row, so this counts as a fight outside
		// the tournament.
		Attacked("pvp_tobias_vesper", "p_tobias", "Tobias", "card_hero4", -1);
		OpenPvp();
		Tap("PVPMain_Canvas", "Battle_Recent_OnPress");
		// The row finds the screen's canvas, where its add-friend window opens, when it starts.
		Assert.True(RunUntil(() => Live<Recent_cardUI>() != null && Field(Live<Recent_cardUI>(), "pvpMain_Canvas") != null), "recent battles not listed");
		// The row is shown from Vesper's side: the attacker's name in rich text and "you lost".
		Assert.True(Shows("you were attacked by <color=#C12B05ff>Tobias</color>") && Shows("victoryText: you lost"));

		Tap("Recent_cardUI", "OnButtonAddFriend");
		Assert.True(Shows("you have added Tobias to your friend list"));
		Assert.True(RunUntil(() => Rows("friendsLists", r => (string)r["objectId"] == "fl_vesper" && ((List<object>)r["friendIds"]).Contains("p_tobias")).Any()), "friend not saved");

		Tap("Recent_cardUI", "OnClick");
		// Tapping a recent-battle row opens the same confirm panel, titled rematch, that Fight
		// confirms.
		Assert.True(Shows("titleText: rematch"));
		Fight();
		// The new fight's enemy is the player who attacked first.
		Assert.Equal("p_tobias", Id(MyBattles().Single()["enemyId"]));
	}

	[Fact]
	public void FriendsAreListedAndAPlayerFoundByNameCanBeFought()
	{
		lock (Server.Store)
		{
			// The four friend lists are parallel and read by index, so Elsie must sit at index 0
			// in each one.
			var list = Server.Store["friendsLists"].Single(r => (string)r["objectId"] == "fl_vesper");
			list["friendNames"] = new List<object> { "Elsie" };
			list["friendIds"] = new List<object> { "p_elsie" };
			list["friendAvatarMetaIds"] = new List<object> { "card_hero2" };
			list["friendAvatarCardIds"] = new List<object> { "pc_elsie_1" };
		}
		OpenPvp();
		Tap("PVPMain_Canvas", "Battle_Friends_OnPress");
		// Greta's absence shows that the friends list replaces the opponent list instead of being
		// added to it.
		Assert.True(RunUntil(() => Shows("levelText: Elsie") && !Shows("levelText: Greta")), "friends not listed");

		// The uppercase "TOBIAS" still finds Tobias, so this shows the search ignores case.
		GameObject.Find("searchText").GetComponent<Text>().text = "TOBIAS";
		Tap("PVPMain_Canvas", "OnButtonSearch", "searchText");
		Assert.True(RunUntil(() => Shows("messageText: fight Tobias for 1 blood point?")), "player not found");
		// A search that finds a player also clears the search box.
		Assert.Equal("", GameObject.Find("searchText").GetComponent<Text>().text);
		Fight();
		Assert.Equal("p_tobias", Id(MyBattles().Single()["enemyId"]));
	}

	/// <summary>
	/// Three cases: a name no player has, Vesper's own name in lowercase, and Grimsby, an opponent
	/// from the new-player list.
	/// </summary>
	[Theory]
	[InlineData("nobody")]
	[InlineData("vesper")]
	[InlineData("Grimsby")]
	public void ASearchForAnUnknownNameOneselfOrAnNpcIsReportedAsNotFound(string name)
	{
		OpenPvp();
		GameObject.Find("searchText").GetComponent<Text>().text = name;
		Tap("PVPMain_Canvas", "OnButtonSearch", "searchText");
		Assert.True(RunUntil(() => Shows("alertMessage: unable to find a player with that name")), "not reported");
		// A name that is not found never opens a fight prompt.
		Assert.False(Shows("messageText: fight"));
		Tap("PVPMain_Canvas", "CloseAlertMessage");
		Assert.False(Shows("unable to find"));
	}

	[Fact]
	public void TheTutorialRevengeFightsTheScriptedAttackerForFree()
	{
		Me.tutorialMode = Me.t_pvpAttacked;
		NoBloodPoints();
		LoadScene("PVPMenu");
		Assert.True(RunUntil(() => Live<Recent_cardUI>() != null), "scripted attacker not listed");
		Assert.True(Shows("you were attacked by <color=#C12B05ff>V.Ives</color>") && Shows("select REMATCH to get revenge"));
		// The tuple compares the avatar meta id and the player card id in one assert.
		Assert.Equal(("card_hero3", "pc_W1KTCgtW6N_1"), (Pvp.pvpHistoryData[0].attackerMetaId, Pvp.pvpHistoryData[0].attackerPlayerCardId)); // her seed avatar
		// Zero was set just above, so loading the scene in this tutorial step leaves exactly one
		// blood point, and the revenge fight then spends it.
		Assert.Equal(1, Me.bloodPoints_current);
		// Every other control stays disabled and no opponents are listed, so the scripted attacker
		// is the only possible target.
		Assert.All(Live<PVPMain_Canvas>().UIButtons, b => Assert.False(b.interactable));
		Assert.Empty(Under<PVP_cardUI>("PVPMain_Canvas"));

		Tap("Recent_cardUI", "OnClick");
		Fight();
		Assert.Equal(Values.vIvesPlayerID, Id(MyBattles().Single()["enemyId"]));
		Assert.Equal(0, Me.bloodPoints_current);

		// Won (her avatar and guards at one health point, auto-play), the tutorial moves on to the store step.
		BattleMode battle = null;
		// The lambda assigns battle as it polls, so the found BattleMode can be used after the
		// wait.
		Assert.True(RunUntil(() => (battle = Live<BattleMode>()) != null && battle.gameState == battle.s_playerTurn, 30f));
		object enemy = Field(battle, "enemy");
		((CardObj)Field(enemy, "boss")).health = 1;
		// Setting every guard to one health point lets auto-play end the fight quickly.
		foreach (CardObj c in (List<CardObj>)Field(enemy, "field")) c.health = 1;
		Tap("BattleMode", "handleAIButton");
		Assert.True(RunUntil(() => Me.getTutorialState() == Me.t_store, 60f));
		// The tutorial step must be saved to the server row as well as to memory; Convert.ToInt32
		// accepts whichever numeric type the row holds.
		Assert.True(RunUntil(() => Rows("player", r => (string)r["objectId"] == Vesper && Convert.ToInt32(r["mainTutProgress"]) == Me.t_store).Any()));
		Tap("RewardsPF", "CloseRewardsWindow");
		Assert.True(RunUntil(() => Application.loadedLevelName == "HomeScreen" && Shows("let's go to the STORE"), 30f));
	}

	void OpenTournament()
	{
		LoadScene("TourMenu");
		Assert.True(RunUntil(() => Shows("tournamentTitleText: Harvest Moon Brawl")), "tournament not shown");
	}

	void Register()
	{
		Tap("TournamentScene", "OnButton_RegisterForEvent");
		// Registering is confirmed by the message, and the panel is then destroyed so the caller
		// continues on the tournament screen itself.
		Assert.True(RunUntil(() => Shows("mainMessage: You are registered for Harvest Moon Brawl!")), "not registered");
		Tap("ConfirmationManager", "DestroyPanel");
	}

	[Fact]
	public void TheTournamentShowsItsPrizesAndRegistrationTakesTheFee()
	{
		OpenTournament();
		Assert.True(GameObject.Find("Scripts").activeInHierarchy);
		Assert.True(Shows("tournamentCostText: 10"));
		Tap("TournamentScene", "OnPress_Prizes");
		// Four prize panels; this test reads three of their rank labels.
		Assert.Equal(4, Under<PrizePanel>("Tournament_Canvas").Length);
		Assert.True(Shows("rankText: rank 1") && Shows("rankText: rank 2 - 10") && Shows("rankText: rank 51+"));

		Register();
		// The seed's 100 gold minus the fee of 10 shown on the screen.
		Assert.Equal(90, Me.gold);
		// Convert.ToInt64 accepts whichever numeric type the Store holds for gold.
		Assert.Equal(90L, Convert.ToInt64(Rows("player", r => (string)r["objectId"] == Vesper).Single()["gold"]));
		var entry = Rows("tournaments_users", r => Id(r["playerId"]) == Vesper).Single();
		// The entry ties Vesper to tournament 2, the one the screen shows.
		Assert.Equal(2L, Convert.ToInt64(entry["tourId"]));
		Assert.NotNull(Tour.tourUserMeta);
		Assert.True(RunUntil(() => Tour.tourPVPList.Count == 4), "tournament opponents not listed");
	}

	[Fact]
	public void RegistrationIsRefusedWhenTheFeeIsShort()
	{
		// The Store row and the in-memory player are both set to 5, so neither side can cover the
		// fee of 10.
		lock (Server.Store) Server.Store["player"].Single(r => (string)r["objectId"] == Vesper)["gold"] = 5L;
		Me.gold = 5;
		OpenTournament();
		Tap("TournamentScene", "OnButton_RegisterForEvent");
		Assert.True(RunUntil(() => Shows("mainMessage: You do not have enough to pay the entry fee.")), "refusal not shown");
		Assert.Equal(5, Me.gold);
		Assert.False(Tour.isRegisteredForTournament);
		// A refusal leaves the gold, the registered flag and the entry rows all unchanged.
		Assert.Empty(Rows("tournaments_users", r => Id(r["playerId"]) == Vesper));
	}

	[Fact]
	public void AWonTournamentFightAddsTheWinAndBlacklistsTheOpponent()
	{
		OpenTournament();
		Register();
		Assert.True(RunUntil(() => Under<PVP_cardUI>("Tournament_Canvas").Length == 4), "tournament opponents not shown");
		Entry<PVP_cardUI>("Tournament_Canvas", "Elsie").OnClick();
		Fight();
		// A fight started from the tournament screen is tagged with the tournament's id.
		Assert.Equal(2L, Convert.ToInt64(MyBattles().Single()["tourId"]));
		Finish(true);
		Assert.True(RunUntil(() => Convert.ToInt64(Rows("tournaments_users", r => Id(r["playerId"]) == Vesper).Single()["totalWins"]) == 1), "win not recorded");
		Assert.Equal(1, Tour.tourUserMeta.totalWins);
		// The beaten opponent is blacklisted, so the list drops from four entries to three and
		// Elsie is no longer shown.
		Assert.Contains("p_elsie", Tour.tourUserMeta.blackListedPlayerIds);

		LoadScene("TourMenu");
		Assert.True(RunUntil(() => Under<PVP_cardUI>("Tournament_Canvas").Length == 3), "opponents not listed again");
		Assert.False(Shows("levelText: Elsie"));
	}

	[Fact]
	public void RanksShowTheBoardAroundThePlayerAndTheTopListAndRecentKeepsTheTournamentsFights()
	{
		OpenTournament();
		Register();
		// The wins are set in the Store and in memory alike; with four wins Vesper is expected
		// third, between Rowan and Elsie.
		lock (Server.Store) Server.Store["tournaments_users"].Single(r => Id(r["playerId"]) == Vesper)["totalWins"] = 4L;
		Tour.tourUserMeta.totalWins = 4;
		Tap("TournamentScene", "OnPress_Rank");
		Assert.True(RunUntil(() => Shows("yourRankText: Show Top 100 Leaderboard") && Under<RankItem>("Tournament_Canvas").Length >= 5), "ranks not shown");
		Assert.Equal(new[]{ "1 Grimsby", "2 Rowan", "3 Vesper", "4 Elsie", "5 Tobias" }, Ranks());

		Tap("TournamentScene", "OpenLeaderboardAroundPlayer");
		Assert.True(Shows("yourRankText: YOUR RANK: 3"));
		// The board around the player shows the same five entries as the full list.
		Assert.Equal(new[]{ "1 Grimsby", "2 Rowan", "3 Vesper", "4 Elsie", "5 Tobias" }, Ranks());

		// Only the first seeded fight carries tourId 2, so only Tobias should appear in the
		// tournament's recent list and not Rowan.
		Attacked("pvp_tour", "p_tobias", "Tobias", "card_hero4", 2);
		Attacked("pvp_plain", "p_rowan", "Rowan", "card_hero1", -1);
		Tap("TournamentScene", "OnPress_Recent");
		Assert.True(RunUntil(() => Live<Recent_cardUI>() != null), "recent not listed");
		Assert.True(Shows("you were attacked by <color=#C12B05ff>Tobias</color>"));
		Assert.False(Shows(">Rowan<"));
	}

	// An earlier fight in which that player attacked Vesper and won (tourId -1: outside the tournament).
	void Attacked(string id, string attacker, string name, string avatarMeta, int tourId)
	{
		// The attacker's player card id comes from the lowercased name, so "Tobias" gives
		// "pc_tobias_1".
		var row = new Dictionary<string, object> {
			{ "objectId", id }, { "userId", Ptr("player", attacker) }, { "userName", name }, { "playerCardMetaId", Ptr("cards", avatarMeta) },
			{ "attackerPlayerCardId", "pc_" + name.ToLower() + "_1" }, { "enemyId", Ptr("player", Vesper) }, { "enemyName", "Vesper" },
			{ "cardMetaId", Ptr("cards", "card_hero2") }, { "avatarCardId", "pc_vesper_1" },
			{ "userWon", true }, { "isComplete", true }, { "isNPC", false }, { "timeCompleted", Date(DateTime.UtcNow.AddHours(-1)) } };
		// The id is stored as a long, the same type the tournament checks read back through
		// Convert.ToInt64.
		if (tourId > 0) row["tourId"] = (long)tourId;
		Insert("PVPHistory", row);
	}

	static string[] Ranks()
	{
		// Each entry reads as "rank name", for example "3 Vesper".
		return Under<RankItem>("Tournament_Canvas")
			.Select(r => r.rankText.text + " " + r.playerNameText.text).ToArray();
	}

	void OpenWheel(string cardId)
	{
		// The chosen card is set before the scene loads, so the wheel is built around it.
		Me.wheelCardSelectedId = cardId;
		LoadScene("WheelOfFortune");
		// The cards show once their images are in; the buttons are set up on that frame.
		Assert.True(RunUntil(() => Live<WheelOfFortune_Main>().wheelObject.GetComponentsInChildren<SpriteRenderer>().Count(r => r.color.a > 0f) == 8), "wheel not ready");
	}

	[Fact]
	public void TheWheelSpinsForTheChosenCardSpendingItsCostAndAwardsTheCardItLandsOn()
	{
		// This skips the spinner tutorial, which would otherwise take over the wheel (as the
		// tutorial spin test shows).
		Me.spinnerTutDone = true;
		OpenWheel("card_hero3");
		// One press raises the stake to 20, and only then does the spin button become usable.
		Tap("WheelOfFortune_Main", "OnButtonAddGold");
		Assert.True(RunUntil(() => Live<WheelOfFortune_Main>().spinButton.interactable && Shows("goldText: 20")), "stake not raised");
		int cards = Rows("playerCards", r => Id(r["playerId"]) == Vesper).Count;
		Tap("WheelOfFortune_Main", "OnButtonPressSpin");
		// The stake is taken when the button is pressed: 100 - 20 = 80, before the wheel stops.
		Assert.Equal(80, Me.gold);
		Assert.True(RunUntil(() => Live<RewardsPF>() != null, 30f), "the wheel did not stop");
		var spin = Rows("spinnerHistory").Single();
		Assert.Equal(20L, Convert.ToInt64(spin["goldSpent"]));
		Assert.Equal("card_hero3", spin["selectedCardId"]);
		// At a stake of 20, the landed card comes from the wheel data's second round.
		Assert.Contains((string)spin["cardId"], Me.wheelGameData.secondRound);
		Assert.True(RunUntil(() => Rows("playerCards", r => Id(r["playerId"]) == Vesper).Count == cards + 1), "no card awarded");
		// Last relies on new rows being appended, so the most recent playerCards row is the
		// awarded card.
		Assert.Equal(spin["cardId"], Id(Rows("playerCards", r => Id(r["playerId"]) == Vesper).Last()["cardsId"]));
	}

	[Fact]
	public void EachWheelLoadDrawsItsWinnerWithABetterChanceAtAHigherStake()
	{
		// These count, for each of the three rounds, how many of 60 draws put "player" (the chosen
		// card) first, which is the winning slot.
		var wins = new int[3];
		for (int i = 0; i < 60; i++)
		{
			ServerData.Instance.LoadWheelOfFortuneData(10); // rounds win the chosen card 25, 50 and 75 times in 100
			Assert.True(RunUntil(() => Me.wheelDataLoaded));
			var rounds = new[] { Me.wheelGameData.firstRound, Me.wheelGameData.secondRound, Me.wheelGameData.thirdRound };
			for (int k = 0; k < 3; k++) wins[k] += rounds[k][0] == "player" ? 1 : 0;
			Assert.All(rounds, r => Assert.Contains("player", r));
		}
		// The odds are 25, 50 and 75 in 100, so about 15 and 45 wins are expected. The asserts
		// only require the first round to win sometimes but not always, and the third round to
		// beat the first.
		Assert.InRange(wins[0], 1, 59);
		Assert.InRange(wins[2], wins[0] + 1, 59);
	}

	[Fact]
	public void ASpinCostsMoreForALegendaryCardAndIsRefusedWhenGoldIsShort()
	{
		Me.spinnerTutDone = true;
		OpenWheel("card_hero6");
		Assert.True(Shows("goldText: 30"));
		// One gold short of the 30 the legendary card's spin costs.
		Me.gold = 29;
		Tap("WheelOfFortune_Main", "OnButtonPressSpin");
		Assert.Equal(29, Me.gold);
		Assert.Empty(Rows("spinnerHistory"));
		Assert.True(Live<TopBar_Canvas>().storeMessage.gameObject.activeInHierarchy, "no store offer");
	}

	[Fact]
	public void TheTutorialSpinIsFreeAndWinsTheChosenCard()
	{
		OpenWheel("card_hero4");
		Assert.True(Shows("spin the wheel for a chance to win your desired card"));
		Press("tutorials0/button");
		Assert.True(Shows("we will give you another 200 gold to play with!"));
		// The seed's 100 gold plus the tutorial's 200.
		Assert.Equal(300, Me.gold);
		Press("tutorials0/button");
		Tap("WheelOfFortune_Main", "OnButtonAddGold");
		Assert.True(Shows("when you are ready, press \"spin\""));
		Tap("WheelOfFortune_Main", "OnButtonPressSpin");
		// The tutorial spin takes the 200 it gave (300 → 100), so the player ends with her own
		// gold.
		Assert.Equal(100, Me.gold);
		Assert.True(RunUntil(() => Live<RewardsPF>() != null, 30f), "the wheel did not stop");
		Assert.True(RunUntil(() => Rows("playerCards", r => Id(r["playerId"]) == Vesper && Id(r["cardsId"]) == "card_hero4").Any()), "chosen card not won");
		Assert.Equal("card_hero4", Rows("spinnerHistory").Single()["cardId"]);
	}

	[Fact]
	public void TheDailyLeaderboardListsTodaysWinners()
	{
		// Greta gets two of today's wins and Rowan one.
		foreach (string winner in new[]{ "p_rowan", "p_greta", "p_greta" })
			Insert("PVPHistory", new Dictionary<string, object> { { "objectId", "win_" + Guid.NewGuid() }, { "userId", Ptr("player", winner) },
				{ "userWon", true }, { "isComplete", true }, { "timeCompleted", Date(DateTime.UtcNow) } });
		LoadScene("LeaderBoards");
		Assert.True(RunUntil(() => Shows("playerNameText: Rowan")), "leaderboard not listed");
		// Each panel reads as "rank name wins", for example "1 Greta 2".
		var rows = Under<leaderboard_PlayerPanel>("Script").Select(p => p.rankText.text + " " + p.playerNameText.text + " " + p.winsText.text).ToList();
		Assert.Equal("1 Greta 2", rows[0]);
		// Only Rowan's name and win count are checked, not his rank.
		Assert.Contains(rows, r => r.EndsWith(" Rowan 1"));
		Insert("PVPHistory", new Dictionary<string, object> { { "objectId", "win_elsie" }, { "userId", Ptr("player", "p_elsie") },
			{ "userWon", true }, { "isComplete", true }, { "timeCompleted", Date(DateTime.UtcNow) } });
		LoadScene("LeaderBoards"); // a second visit asks again
		Assert.True(RunUntil(() => Shows("playerNameText: Elsie")), "new win not listed");
	}

	[Fact]
	public void TheDebugScreenLoadsThePlayerAndCreatesATestObject()
	{
		LoadScene("Debug");
		// A placeholder name, so the wait below can see the reload bring back "Vesper".
		Me.username = "someone else";
		Tap("Test", "loadPlayerAndCards_Cloud");
		Assert.True(RunUntil(() => Me.username == "Vesper" && Me.myDeck.Cards.Count == 6), "player not loaded");
		// Cards are browsed and deleted from the inventory: two deck cards put there, shown in turn, the first deleted.
		foreach (string id in new[] { "pc_vesper_5", "pc_vesper_6" }) Me.myCards.addCard(Me.myDeck.Cards[id]);
		Tap("Test", "showNextPlayerCard");
		Tap("Test", "showNextPlayerCard");
		Tap("Test", "deleteCard");
		Assert.True(RunUntil(() => Rows("playerCards", r => (string)r["objectId"] == "pc_vesper_5").Count == 0), "card not deleted");
		Assert.Single(Rows("playerCards", r => (string)r["objectId"] == "pc_vesper_6"));
		Tap("Test", "createTestObject");
		Assert.True(RunUntil(() => Rows("TestObject").Any()), "test object not saved");
		// The created object carries the field foo with the value "barunity".
		Assert.Equal("barunity", Rows("TestObject").Single()["foo"]);
		// The name and id fields: each is submitted, then printed together.
		Tap("InputField#1", "set_text", "Vesper");
		Tap("Test", "SubmitName", "inputPlayer");
		Tap("InputField#2", "set_text", Vesper);
		Tap("Test", "SubmitName", "inputPlayerID");
		// The printed summary goes to the console, so output is captured and Console.Out is put
		// back in finally, even if the tap throws.
		var printed = new System.IO.StringWriter();
		var console = Console.Out;
		Console.SetOut(printed);
		try { Tap("Test", "loadPlayerObject"); } finally { Console.SetOut(console); }
		Assert.Contains("SUBMIT: name:Vesper, player_id:" + Vesper, printed.ToString());
		Tap("Test", "QuiteScene");
		// The debug screen's quit action returns to the MainMenu scene.
		Assert.True(RunUntil(() => Application.loadedLevelName == "MainMenu"));
	}
}
