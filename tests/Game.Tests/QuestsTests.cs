// Episodes, quest maps and the four quest games, played as the returning seed player Rowan (level 6, 120 gold).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Undead.UI.UIPanels;
using Xunit;

public class QuestsTests : GameTest
{
	/// <summary>
	/// xUnit builds a new instance for every test, so Rowan's data loads again for each one, and a
	/// failed startup fails the test here.
	/// </summary>
	public QuestsTests() : base("ChooseAvatar", "p_rowan") { Assert.True(StartupLoaded(), "startup data did not load"); }

	static PlayerData Me { get { return ServerData.Instance.my_player; } }
	static T Live<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType(typeof(T)) as T; }
	static bool Shows(string text) { return Show().Any(l => l.Contains(text)); }
	/// <summary>
	/// After each touch, 0.2 seconds of game time run so its effects land before the next step.
	/// </summary>
	static void Touch(string name) { Commands.Touch(name); EngineHost.RunFor(0.2f); }

	Dictionary<string, object> Quest(string questId)
	{
		// The latest row whose questId pointer names this quest; null when none matches or the
		// table does not exist.
		lock (Server.Store) return Server.Store.TryGetValue("playerQuests", out var rows)
			? rows.LastOrDefault(r => r["questId"] is Dictionary<string, object> q && (string)q["objectId"] == questId) : null;
	}

	// The map of that episode, settled (unlock animation over).
	static global::Quests Map(int season, int episode)
	{
		Me.seasonIdx = season;
		Me.episodeIdx = episode;
		LoadScene("Quests");
		// Waits up to 30 seconds for the map state; the game's Quests type is written as
		// global::Quests to set it apart from this class's name.
		Assert.True(RunUntil(() => Live<global::Quests>() != null && Live<global::Quests>().state == global::Quests.s_map, 30f));
		return Live<global::Quests>();
	}

	// Touches the building holding that quest, named for the touch.
	static void TouchBuilding(string questId)
	{
		// First throws when no building on this map holds the quest. The renaming gives Touch a
		// name that only this building carries.
		BuildingObj b = ((List<BuildingObj>)Field(Live<global::Quests>(), "buildingList")).First(x => x.locationData.subLocations.Any(s => s.questMapObjectId == questId));
		b.name = "building " + questId;
		Touch(b.name);
	}

	// Opens the quest's popup on its page and presses play.
	static void Play(int season, int episode, string questId)
	{
		Map(season, episode);
		TouchBuilding(questId);
		while (Live<PopupObj>().subLocationData.questMapObjectId != questId) Touch("arrowRight");
		Touch("playButton");
	}

	/// <summary>
	/// Both the window object and RewardsPF's static loaded flag must be set.
	/// </summary>
	static bool RewardShown() { RewardsPF w = Live<RewardsPF>(); return w != null && RewardsPF.isRewardScreenLoaded; }

	[Fact]
	public void SeasonAndEpisodeAreChosenAndALockedEpisodeIsRefused()
	{
		LoadScene("EpisodeSelection");
		Assert.True(RunUntil(() => Shows("seasonText: Shadows Over Ashford")));
		Touch("seasonArrowRight");
		// Right goes from season 1 to 2 and left back to 1; the event button selects index 0.
		Assert.Equal(2, Me.seasonIdx);
		Assert.True(RunUntil(() => Shows("seasonText: The Iron Tide")));
		Touch("seasonArrowLeft");
		Assert.Equal(1, Me.seasonIdx);
		Tap("EventQuests", "OnButtonPress");
		Assert.Equal(0, Me.seasonIdx);
		Assert.True(RunUntil(() => Shows("seasonText: Harvest Moon Event")));
		Press("Episode 0");
		Assert.True(RunUntil(() => Shows("episodeText: Harvest Night")));

		// Season 2's second episode opens in a week: its building answers with the countdown.
		Map(2, 1);
		TouchBuilding("q_s2e2_1");
		Assert.True(Shows("genericMsgScrMessage: Episode will unlock in"));
		// A locked episode shows a message instead of opening a quest popup.
		Assert.Null(Live<PopupObj>());
		Press("backBtn");
		Assert.True(RunUntil(() => Application.loadedLevelName == "EpisodeSelection"));
	}

	[Fact]
	public void ASeasonIsResetOnlyOnceEveryEpisodeIsReached()
	{
		LoadScene("EpisodeSelection");
		Assert.True(RunUntil(() => Shows("cost:")));
		Press("Episode 2");
		Assert.True(Shows("Receive all Shadows Over Ashford rewards to unlock"));

		// Every sub-location of season 1 gets a quest record holding its full rewards list, which
		// marks every episode as reached.
		foreach (SubLocationMeta s in ServerData.Instance.seasonsDict[1].myEpisodes.SelectMany(e => e.locationsList).SelectMany(l => l.subLocations))
		{
			Me.saveOrCreatePlayerQuestDataOnStart(s.questMapObjectId);
			Me.questsDict[s.questMapObjectId].rewardsArray.AddRange(s.rewardsList);
		}
		LoadScene("EpisodeSelection");
		Assert.True(RunUntil(() => Shows("cost:")));
		// The cost is read before the reset, so the gold check below is exact.
		int gold = Me.gold, cost = Me.getSeasonResetCost(1);
		Press("Episode 2");
		Assert.True(Shows("Are you sure you want to reset all your progress for this season?"));
		Press("twoBtnDialogButton");
		Assert.True(RunUntil(() => Shows("Season Reset Complete.")));
		Assert.Equal(gold - cost, Me.gold);
		// The reset clears the rewards that were added above.
		Assert.Empty(Me.questsDict["q_s1e1_1"].rewardsArray);
		// Another reset with the gold left short: the gold store offer.
		Tap("GenerateEpisodes", "resetSeason");
		Assert.True(RunUntil(() => Live<TopBar_Canvas>().storeMessage.gameObject.activeInHierarchy));
	}

	[Fact]
	public void PlayingAQuestSpendsEnergyAndIsRefusedWithout()
	{
		Map(1, 0);
		// One point of energy is not enough for this quest, so play stays on Quests and the
		// special store offer shows.
		Me.energy_current = 1;
		TouchBuilding("q_s1e1_1");
		Assert.True(Shows("roomName: Great Hall"));
		PopupObj popup = Live<PopupObj>();
		Assert.False(popup.arrowLeft.gameObject.activeSelf); // the arrows turn only to pages there are
		Touch("arrowRight");
		Assert.False(popup.arrowRight.gameObject.activeSelf);
		Touch("arrowLeft");
		Touch("playButton");
		Assert.Equal("Quests", Application.loadedLevelName);
		Assert.True(Live<TopBar_Canvas>().specialStoreMessage.gameObject.activeInHierarchy);

		Me.energy_current = 10;
		Touch("playButton");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Match3"));
		// The quest costs 2 energy: 10 → 8.
		Assert.Equal(8, Me.energy_current);
		// The quest's server row is created when play starts, not when the quest ends.
		Assert.True(RunUntil(() => Quest("q_s1e1_1") != null));
	}

	// A swap of two neighbours that makes a line of three, or null.
	static int[] FindSwap(Match3Mode m)
	{
		// Works on a copy of the tile types. For each tile it tries a swap with the tile to the
		// right and the tile below, then scans the whole swapped copy for three equal types in a
		// row or column. Example: the row 1,1,2,1 swapped at x=2 and x=3 becomes 1,1,1,2, which
		// returns {2,0,3,0}.
		var tiles = (ItemScript[,])Field(m, "tiles");
		int w = tiles.GetLength(0), h = tiles.GetLength(1);
		Func<int, int, int> at = (x, y) => tiles[x, y].type;
		for (int x = 0; x < w; x++) for (int y = 0; y < h; y++)
			foreach (var d in new[] { new[] { 1, 0 }, new[] { 0, 1 } })
			{
				int x2 = x + d[0], y2 = y + d[1];
				if (x2 >= w || y2 >= h) continue;
				// A new copy for each candidate swap, so one trial swap never affects the next.
				var g = new int[w, h];
				for (int i = 0; i < w; i++) for (int j = 0; j < h; j++) g[i, j] = at(i, j);
				int t = g[x, y]; g[x, y] = g[x2, y2]; g[x2, y2] = t;
				for (int i = 0; i < w; i++) for (int j = 0; j < h; j++)
					if (i + 2 < w && g[i, j] == g[i + 1, j] && g[i, j] == g[i + 2, j] || j + 2 < h && g[i, j] == g[i, j + 1] && g[i, j] == g[i, j + 2]) return new[] { x, y, x2, y2 };
			}
		return null;
	}

	static bool Match3Over() { return (int)Field(Live<Match3Mode>(), "state") == 2; }

	static void PlayMatch3(Func<bool> over)
	{
		// At most 200 moves; play stops once the caller's condition holds or the board reports its
		// end state.
		for (int n = 0; n < 200 && !over() && !Match3Over(); n++)
		{
			Match3Mode m = Live<Match3Mode>();
			int[] s = FindSwap(m);
			// Tiles are touched by name as "tile" plus "x,y", first the tile and then its
			// neighbour.
			Touch("tile" + s[0] + "," + s[1]);
			Touch("tile" + s[2] + "," + s[3]);
			Idle(over);
		}
	}

	/// <summary>
	/// Calls the board's non-public Busy and CanPlay through reflection and waits up to 5 seconds
	/// until the board is idle and playable, or the game is over.
	/// </summary>
	static void Idle(Func<bool> over) { RunUntil(() => over() || Match3Over() || !(bool)typeof(Match3Mode).GetMethod("Busy", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Live<Match3Mode>(), null) && (bool)typeof(Match3Mode).GetMethod("CanPlay", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Live<Match3Mode>(), null), 5f); }

	[Fact]
	public void Match3QuestIsWonByTouchesAndLostByPlay()
	{
		int xp = Me.xp, silver = Me.silver;
		Play(1, 0, "q_s1e1_1");
		Assert.True(RunUntil(() => Live<Match3Mode>() != null && Shows("boardText:")));
		PlayMatch3(RewardShown);
		// A win adds the quest's one reward to the server row.
		Assert.True(RunUntil(() => Quest("q_s1e1_1") != null && ((List<object>)Quest("q_s1e1_1")["rewardsArray"]).Count == 1));
		Assert.True(Me.questsDict["q_s1e1_1"].numStars > 0);
		Assert.True(RunUntil(() => Me.silver == silver + 50 && Me.xp != xp));
		// Both ids are read from pointer dictionaries in the row; the win awards card_artifact1.
		lock (Server.Store) Assert.Contains(Server.Store["playerCards"], r => (string)((Dictionary<string, object>)r["playerId"])["objectId"] == "p_rowan" && (string)((Dictionary<string, object>)r["cardsId"])["objectId"] == "card_artifact1");

		// Rowan's Ada (12 attack, 30 health) against the Pale Count and the Marsh Wyrm: the first strike kills her.
		Play(0, 0, "q_ev_1");
		Assert.True(RunUntil(() => Live<Match3Mode>() != null && Shows("boardText:")));
		PlayMatch3(RewardShown);
		// The loss is counted and no reward is added.
		Assert.True(RunUntil(() => Me.questsDict["q_ev_1"].numLoses == 1));
		Assert.Empty(Me.questsDict["q_ev_1"].rewardsArray);
	}

	[Fact]
	public void TheQuestTutorialsRewardCardOpensItsDetailAndItsCloseMovesOnToTheBattleStep()
	{
		// These flags put Rowan back in the quest tutorial before play.
		Me.questTutDone = false;
		Me.pvpTutFirst = false;
		Me.tutorialMode = Me.t_facebookLogin;
		Play(1, 0, "q_s1e1_1");
		Assert.True(RunUntil(() => Live<Match3Mode>() != null && Shows("boardText:")));
		PlayMatch3(RewardShown);
		Assert.True(RunUntil(() => Shows("You can tap on it to see more details"), 30f));
		RewardsPF window = Live<RewardsPF>();
		// The Next button stays hidden until the reward card has been opened.
		Assert.False(window.nextButton.activeSelf);

		Touch("artifactCardObj(Clone)"); // the reward, an artifact, takes the window card's place
		Assert.True(RunUntil(() => Shows("here you can see all the stats")));
		Assert.True(Shows("cardName: Card Name: <color=red>" + window.rewardCard.cardMeta.name + "</color>"));
		Tap("GenericMsgScr", "close");
		Tap("OpenCardDetail", "CloseButton");
		Assert.True(window.nextButton.activeSelf);
		// The lock is taken inside the polled lambda, so each poll reads the Store safely. The
		// server row must show the tutorial done and its progress moved on to t_pvpAttacked.
		Assert.True(RunUntil(() => { lock (Server.Store) return Server.Store["player"].Any(r => (string)r["objectId"] == "p_rowan" && r["questTutDone"] is true && Convert.ToInt32(r["mainTutProgress"]) == Me.t_pvpAttacked); }));
	}

	[Fact]
	public void EachMatch3PowerUpIsSpentOnce()
	{
		Play(1, 0, "q_s1e1_1");
		Assert.True(RunUntil(() => Live<Match3Mode>() != null && Shows("boardText:")));
		Tap("PowerUpMenu", "OpenPowerUp"); // the menu shows each count: two elite kinds, four common
		// Substring(8) drops the 8-character "amount: " prefix. The first two counts are the elite
		// kinds (x0, x1) and the next four the common kinds (x1, x0, x2, x0).
		Assert.Equal(new[] { "x0", "x1", "x1", "x0", "x2", "x0" }, Show().Where(l => l.StartsWith("amount: ")).Take(6).Select(l => l.Substring(8)));
		Tap("PowerUpMenu", "OpenPowerUp");
		// Rowan holds one damage, one shuffle and two bombs.
		Tap("Match3Mode", "UseDamagePowerUp");
		// Waits for the board to settle between power-ups, so each use finishes before the next
		// one starts.
		Idle(() => false);
		Tap("Match3Mode", "UseShufflePowerUp");
		Idle(() => false);
		Tap("Match3Mode", "UseBombPowerUp");
		// The bomb is aimed at tile 0,0.
		Tap("Match3Mode", "Tap", "0", "0");
		// Each one used costs one: damage, elite 1, goes 1 → 0; shuffle, common 0, goes 1 → 0;
		// bomb, common 2, goes 2 → 1.
		Assert.Equal(new[] { 0, 0, 1 }, new[] { Me.m3ElitePowerUps[1], Me.m3CommonPowerUps[0], Me.m3CommonPowerUps[2] });
		Tap("Match3Mode", "UseHammerPowerUp"); // none left: the store offer opens instead
		// Common 1 started at zero and stays there.
		Assert.Equal(0, Me.m3CommonPowerUps[1]);
	}

	/// <summary>
	/// The side is "me" or "enemy", the field names of BattleMode's two sides.
	/// </summary>
	static CardObj Boss(string side) { return (CardObj)Field(Field(Live<BattleMode>(), side), "boss"); }

	// Marks the quests before that one as won, which unlocks its building.
	static void Reach(params string[] done)
	{
		// One reward in a quest's record is enough to count that quest as won.
		foreach (string id in done) { Me.saveOrCreatePlayerQuestDataOnStart(id); Me.questsDict[id].rewardsArray.Add("card_artifact1"); }
	}

	[Fact]
	public void BattleQuestIsWonForRewardsAndLost()
	{
		int silver = Me.silver;
		Reach("q_s1e1_1", "q_s1e1_2");
		Play(1, 0, "q_s1e1_3");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Battle" && Live<BattleMode>() != null && Live<BattleMode>().gameState == Live<BattleMode>().s_playerTurn, 30f));
		// The enemy at one health point a card but the first guard: the avatar, touched, strikes that guard, touched, for
		// exactly its attack (doubled on the same symbol); auto-play ends it.
		Boss("enemy").health = 1;
		var guards = (List<CardObj>)Field(Field(Live<BattleMode>(), "enemy"), "field");
		foreach (CardObj c in guards) c.health = 1;
		CardObj guard = guards[0];
		// The avatar's attack, doubled when its symbol matches the guard's. For example, an attack
		// of 12 on a matching symbol gives 24, so the guard gets 28 health and 4 remain after the
		// strike.
		int amount = Boss("me").getAttack() * (Boss("me").symbolType == guard.symbolType ? 2 : 1);
		guard.health = guard.maxHealth = amount + 4;
		Touch("myBoss");
		Touch("enemyCard0");
		// After the strike the turn passes to the enemy.
		Assert.True(RunUntil(() => Live<BattleMode>().gameState == Live<BattleMode>().s_enemyTurn, 5f));
		Assert.Equal(4, guard.health);
		Tap("BattleMode", "handleAIButton");
		Assert.True(RunUntil(RewardShown, 60f));
		Assert.True(RunUntil(() => Quest("q_s1e1_3") != null && ((List<object>)Quest("q_s1e1_3")["rewardsArray"]).Count == 1));
		Assert.True(Me.questsDict["q_s1e1_3"].numStars > 0);
		// Winning this quest pays 80 silver.
		Assert.True(RunUntil(() => Me.silver == silver + 80));
		lock (Server.Store) Assert.Contains(Server.Store["playerCards"], r => (string)((Dictionary<string, object>)r["playerId"])["objectId"] == "p_rowan" && (string)((Dictionary<string, object>)r["cardsId"])["objectId"] == "card_beast1");

		// With its ability cards made artifacts, three of five, the deck puts an artifact on the field: touched, it opens no card detail.
		CardMeta locket = Me.myDeck.Cards.Values.First(c => c.cardMeta.type == Values.c_backup).cardMeta;
		foreach (CardData c in Me.myDeck.Cards.Values.Where(c => c.cardMeta.type == Values.c_ability)) c.cardMeta = locket;
		Play(1, 0, "q_s1e1_3");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Battle" && Live<BattleMode>() != null && Live<BattleMode>().gameState == Live<BattleMode>().s_playerTurn, 30f));
		// Touches the first backup-type card on Rowan's own field.
		Touch(((List<CardObj>)Field(Field(Live<BattleMode>(), "me"), "field")).First(c => c.cardMeta.type == Values.c_backup).name);
		Assert.Null(Live<GetCard>());
		// With Rowan's own avatar at one health point, auto-play loses this fight.
		Boss("me").health = 1;
		Tap("BattleMode", "handleAIButton");
		Assert.True(RunUntil(() => Me.questsDict["q_s1e1_3"].numLoses == 1, 60f));
		// The loss leaves the single reward from the earlier win in place.
		Assert.Single(Me.questsDict["q_s1e1_3"].rewardsArray);
	}

	// Turns two cards of the memory board (the Nth card laid out is the Nth on the board) and waits for them to settle
	// (after the last turn is lost the board stays locked).
	static void Turn(CardController a, CardController b)
	{
		foreach (CardController c in new[] { a, b })
		{
			// The board name's number is 1-based, taken from the card's place in activeCards.
			Tap("CardController#" + (Live<GameboardController>().activeCards.IndexOf(c) + 1), "OnMouseDown");
			Assert.True(RunUntil(() => !(bool)Field(c, "animateShowCard"), 10f));
		}
		// Waits until both hide animations end and the board stops animating; once no turns are
		// left the board stays locked, so zero turns also ends the wait.
		Assert.True(RunUntil(() => !(bool)Field(a, "animateHideCard") && !(bool)Field(b, "animateHideCard") && (!Live<GameboardController>().IsAnimating || Live<GameboardController>().totalTurns == 0), 10f));
	}

	// The ten cards, once dealt (the last lands about four seconds in).
	static List<CardController> Dealt()
	{
		Assert.True(RunUntil(() => Live<GameboardController>() != null && Live<GameboardController>().activeCards.Count == 10, 30f));
		// Five more seconds let the last card land before the board is used.
		EngineHost.RunFor(5f);
		return Live<GameboardController>().activeCards;
	}

	[Fact]
	public void MemoryQuestIsWonForRewardsAndLost()
	{
		int silver = Me.silver;
		Play(1, 0, "q_s1e1_2");
		// Ten cards grouped by value give five pairs, and the first and last card of each group
		// are turned together.
		foreach (var pair in Dealt().GroupBy(c => c.value)) Turn(pair.First(), pair.Last());
		Assert.True(RunUntil(RewardShown, 20f));
		Assert.True(RunUntil(() => Quest("q_s1e1_2") != null && ((List<object>)Quest("q_s1e1_2")["rewardsArray"]).Count == 1));
		// A game with no misses earns 3 stars.
		Assert.Equal(3, Me.questsDict["q_s1e1_2"].numStars);
		Assert.True(RunUntil(() => Me.silver == silver + 60));
		lock (Server.Store) Assert.Contains(Server.Store["playerCards"], r => (string)((Dictionary<string, object>)r["playerId"])["objectId"] == "p_rowan" && (string)((Dictionary<string, object>)r["cardsId"])["objectId"] == "card_minion1");

		Play(1, 0, "q_s1e1_2");
		List<CardController> cards = Dealt();
		GameboardController board = Live<GameboardController>();
		// The fade target is set to alpha 0.8, which the check below reads back.
		board.loseColor = new Color(0.2f, 0f, 0f, 0.8f);
		// Five misses spend the five turns.
		for (int n = 0; n < 5 && Me.questsDict["q_s1e1_2"].numLoses == 0; n++) Turn(cards[0], cards.First(c => c != cards[0] && c.value != cards[0].value));
		Assert.True(RunUntil(() => Me.questsDict["q_s1e1_2"].numLoses == 1));
		// The game-over background fades in to the lose colour.
		Assert.True(RunUntil(() => Math.Abs(board.gameOverBkg.color.a - 0.8f) < 0.01f));
		Assert.Single(Me.questsDict["q_s1e1_2"].rewardsArray);
	}

	[Fact]
	public void EachMemoryPowerUpIsSpentOnce()
	{
		Play(1, 0, "q_s1e1_2");
		List<CardController> cards = Dealt();
		GameboardController board = Live<GameboardController>();
		// Rowan holds one hint, one extra turn, one revealed match and no "reveal second card".
		Tap("GameboardController", "RevealMatch");
		// Revealing a match finishes exactly two cards.
		Assert.True(RunUntil(() => cards.Count(c => c.cardFinished) == 2 && !board.IsAnimating, 10f));
		Tap("GameboardController", "AddTurn");
		// Five turns plus one from AddTurn.
		Assert.Equal(6, board.totalTurns);
		// Turns one card that is not yet finished before the hint is used.
		Tap("CardController#" + (cards.IndexOf(cards.First(c => !c.cardFinished)) + 1), "OnMouseDown");
		Assert.True(RunUntil(() => !board.IsAnimating, 10f));
		Tap("GameboardController", "CardHint");
		Tap("GameboardController", "Reveal2ndCard"); // none left: the store offer opens instead
		// All four memory power-up counts end at zero.
		Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Me.memCommonPowerUps[0], Me.memCommonPowerUps[1], Me.memElitePowerUps[0], Me.memElitePowerUps[1] });
		Assert.True(Shows("priceText: "));
	}

	static HiddenObjectsController HiddenObjects() { return Live<HiddenObjectsController>(); }
	/// <summary>
	/// Reads the controller's "running" field, and is false while the controller does not exist
	/// yet.
	/// </summary>
	static bool Running() { return HiddenObjects() != null && (bool)Field(HiddenObjects(), "running"); }

	[Fact]
	public void HiddenObjectQuestIsWonForRewardsAndLostOnTime()
	{
		Reach("q_s1e1_1", "q_s1e1_2", "q_s1e1_3");
		Play(1, 0, "q_s1e1_4");
		// Each poll moves game time forward one second until the search starts.
		Assert.True(RunUntil(() => { EngineHost.FastForward(1f); return Running(); }, 20f));
		// Object 9 is a wrong find and costs one miss, leaving 4.
		Tap("HiddenObjectsController", "Find", "9");
		Assert.True(Shows("misses left 4"));
		// Finding objects 0 to 4 wins the round.
		foreach (string n in new[] { "0", "1", "2", "3", "4" }) Tap("HiddenObjectsController", "Find", n);
		Assert.True(RunUntil(() => Shows("congratsText: You Win")));
		Assert.True(RunUntil(() => Quest("q_s1e1_4") != null && ((List<object>)Quest("q_s1e1_4")["rewardsArray"]).Count == 1));
		Assert.Equal(3, Me.questsDict["q_s1e1_4"].numStars);

		Play(1, 0, "q_s1e1_4");
		Assert.True(RunUntil(() => { EngineHost.FastForward(1f); return Running(); }, 20f));
		// One hundred seconds use up the time limit, and Step runs one more frame.
		EngineHost.FastForward(100f);
		EngineHost.Step();
		Press("noButton");
		Assert.True(RunUntil(() => Me.questsDict["q_s1e1_4"].numLoses == 1));
		// Record.Exception returns null when the touch throws nothing.
		Assert.Null(Record.Exception(() => Touch("rewardCard"))); // the lost window's empty card takes no touch
	}

	[Fact]
	public void NextMissionMovesTheMapToTheFirstUnfinishedQuest()
	{
		Reach("q_s1e1_1", "q_s1e1_2");
		Map(2, 0);
		// Quests 1 and 2 of season 1 are reached, so the button moves from season 2's map to
		// season 1, episode 0, quest 3.
		Tap("NextMission", "OnMouseDown");
		Assert.True(RunUntil(() => Shows("episodeText: The Arrival")));
		Assert.Equal("q_s1e1_3", Me.suggestedQuestMapObjectId);
		Assert.Equal(new[] { 1, 0 }, new[] { Me.seasonIdx, Me.episodeIdx });
		// From the episode list it loads the map with that quest's popup open.
		LoadScene("EpisodeSelection");
		Tap("NextMission", "OnMouseDown");
		Assert.True(RunUntil(() => Live<PopupObj>() != null && Live<PopupObj>().subLocationData.questMapObjectId == "q_s1e1_3"));
	}

	[Fact]
	public void AQuestPlayedFromTheNextQuestPopupIsSavedOnThatQuest()
	{
		Reach("q_s1e1_1");
		Map(1, 0);
		Tap("NextMission", "OnMouseDown");
		// Play is pressed only after the popup has stopped moving.
		Assert.True(RunUntil(() => Live<PopupObj>() != null && Live<PopupObj>().subLocationData.questMapObjectId == "q_s1e1_2" && !Live<PopupObj>().moving));
		Touch("playButton");
		foreach (var pair in Dealt().GroupBy(c => c.value)) Turn(pair.First(), pair.Last());
		// The win must be saved on q_s1e1_2, the quest the popup opened.
		Assert.True(RunUntil(() => Quest("q_s1e1_2") != null && Convert.ToInt32(Quest("q_s1e1_2")["numWins"]) == 1, 20f));
	}

	[Fact]
	public void TheEpisodeVideoPopupOpensItsLink()
	{
		Map(1, 0);
		// Opening the link is printed to the console, so output is captured and Console.Out is
		// restored in finally.
		var log = new System.IO.StringWriter();
		System.IO.TextWriter was = Console.Out;
		Console.SetOut(log);
		try { Touch("watchEpisodeBtn"); Touch("playButton"); } finally { Console.SetOut(was); }
		Assert.Contains("OpenURL: ", log.ToString());
	}
}
