/*
 * Checks the player model's rules at two levels. PlayerRulesTests builds PlayerData objects
 * directly, with no scene or server, and passes loadPlayerCard and loadCardsFromList input written
 * with R and L. PlayerDataTests runs on BootedTest and checks that each change also reaches rows
 * in Server.Store, read back through Saved, Row or RunUntil. EngineHost.FastForward, Step and
 * RunFor move time forward for the refill clocks and for fixed waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static DataRulesTests;

// PlayerData rules that need no server.
public class PlayerRulesTests
{
	/// <summary>
	/// Builds a card that varies only by type, attack, defense, id and the evolving flag. The meta
	/// id is the card id with m in front, so each card gets its own meta.
	/// </summary>
	static CardData Card(string id, int type, int attack, int defense, bool evolving = false)
	{
		var meta = new CardMeta { objectID = "m" + id, type = type, attack = attack, defense = defense };
		var c = new CardData();
		c.assignData(meta, new PlayerData());
		c.cardDataObjectId = id;
		c.isEvolving = evolving;
		return c;
	}

	[Fact]
	public void XpLevelsUpAsOftenAsTheXpCovers()
	{
		var p = new PlayerData { level = 1 };
		// 19 xp stays below the first threshold. Adding 41 makes 60, and a single call climbs
		// several levels.
		Assert.False(p.addXPAndCheckLevelup(19));
		Assert.True(p.addXPAndCheckLevelup(41));
		Assert.Equal(4, p.level); // 60 xp passes 20, 30 and 45, not 67.5
		// From level 19 to 20 the requirement grows by a factor of 1.1 instead of 1.5, compared to
		// two decimal places.
		Assert.Equal(p.getXpFromLevel(19) * 1.1f, p.getXpFromLevel(20), 2);
		Assert.Equal(p.getXpFromLevel(18) * 1.5f, p.getXpFromLevel(19), 2);
	}

	[Fact]
	public void DailyQuestProgressFollowsTheQuestType()
	{
		var p = new PlayerData();
		var quests = new[] { new DailyQuestsMeta { objectId = "d1", questType = Values.dq_playBattle }, new DailyQuestsMeta { objectId = "d2", questType = Values.dq_evolve } };
		foreach (var q in quests) { p.dailyQuests.Add(q.objectId); p.dailyQuestMeta.Add(q); p.dailyQuestProgress.Add(0); }
		// Evolve progress adds 2 and then a default step of 1, reaching 3. dq_spinACard matches
		// neither quest, so nothing changes.
		p.CheckAndUpdateDailyQuest(Values.dq_evolve, 2);
		p.CheckAndUpdateDailyQuest(Values.dq_evolve);
		p.CheckAndUpdateDailyQuest(Values.dq_spinACard);
		Assert.Equal(new[] { 0, 3 }, p.dailyQuestProgress);

		// Removing a quest returns its slot index and records its id as done.
		int index = p.RemoveDailyQuest(quests[1]);
		Assert.Equal(1, index);
		Assert.Equal(new[] { "d2" }, p.dailyQuestsDone);
		// Putting d3 in slot 1 with the same evolve type keeps that slot's progress at 3.
		p.AddNewQuest(new DailyQuestsMeta { objectId = "d3", questType = Values.dq_evolve }, index, Values.dq_evolve);
		Assert.Equal(new[] { "d1", "d3" }, p.dailyQuests);
		Assert.Equal(new[] { 0, 3 }, p.dailyQuestProgress);
		p.RemoveDailyQuest(p.dailyQuestMeta[0]);
		// Slot 0 takes d4, and its progress stays 0.
		p.AddNewQuest(new DailyQuestsMeta { objectId = "d4", questType = Values.dq_winPVP }, 0, Values.dq_playBattle);
		Assert.Equal(new[] { 0, 3 }, p.dailyQuestProgress);
		Assert.Equal("d4", p.dailyQuests[0]);
	}

	[Fact]
	public void SeasonResetCostGrowsWithTheSeason()
	{
		var p = new PlayerData();
		// Season 0 costs seasonResetCost times seasonResetMultiple, the same as a factor of 1.
		// Season 3 triples that. Each result is truncated to int.
		Assert.Equal((int)(Values.seasonResetCost * Values.seasonResetMultiple), p.getSeasonResetCost(0));
		Assert.Equal((int)(Values.seasonResetCost * Values.seasonResetMultiple * 3), p.getSeasonResetCost(3));
	}

	[Fact]
	public void LoadingThePlayerRecordAppliesDefaultsAndTheAbGroup()
	{
		var p = new PlayerData();
		// Numbers arrive as long values. The -1 in m3CommonPU loads as 0, and fields missing here
		// take the defaults checked below.
		p.loadPlayerCard(R("objectId", "p1", "createdAt", "2024-02-03T04:05:06.000Z", "gold", 12L, "silver", 34L, "level", 5L,
			"energyCurrent", 3L, "energyMax", 10L, "bloodPointsCurrent", 2L, "bloodPointsMax", 5L, "AB_test", "PQ",
			"m3CommonPU", L(2L, -1L), "dailyQuests", L("d1"), "dailyQuestProgress", L(4L), "starterPackBought", L("s1"), "deviceTokens", L("t1")));
		Assert.Equal((12, 34, 5, 3, 10, 2, 5), (p.gold, p.silver, p.level, p.energy_current, p.energy_max, p.bloodPoints_current, p.bloodPoints_max));
		// AB_test PQ turns pvpTutFirst on; the QP load below turns it off.
		Assert.True(p.pvpTutFirst);
		Assert.Equal(new[] { 2, 0 }, p.m3CommonPowerUps);
		Assert.Equal((Values.maximumInventory, true, true, false), (p.inventorySlot, p.canPvP, p.questTutDone, p.isNPC));
		// With no stored date, lastBPUsedDate falls back to DateTime.MinValue plus 110 years.
		Assert.Equal(DateTime.MinValue.AddYears(110), p.lastBPUsedDate);
		Assert.Equal(new[] { 4 }, p.dailyQuestProgress);
		Assert.Equal(new[] { "s1" }, p.starterPackBought);
		Assert.Equal(2024, p.createdAt.Year);

		// A second load without dailyQuests empties the list, dropping the d1 from the first load.
		p.loadPlayerCard(R("createdAt", "2024-02-03T04:05:06.000Z", "AB_test", "QP"));
		Assert.False(p.pvpTutFirst);
		Assert.Empty(p.dailyQuests);
	}

	[Fact]
	public void LoadedCardsGoToDeckOrCollectionOnlyForAValidPlayer()
	{
		var rows = L(R("objectId", "c1", "inDeck", true), R("objectId", "c2", "isNew", true), R("objectId", "c3"));
		var p = new PlayerData();
		// Until isValid is set, loading adds no cards. Afterwards, inDeck rows go to the deck and
		// the rest to the collection, and isNew rows also go into newCards.
		p.loadCardsFromList(null, rows);
		Assert.Equal(0, p.myCards.Count + p.myDeck.Count);
		p.isValid = true;
		p.loadCardsFromList(null, rows);
		Assert.Equal(new[] { "c1" }, p.myDeck.Cards.Keys);
		Assert.Equal(new[] { "c2", "c3" }, p.myCards.Cards.Keys);
		Assert.Equal("c2", p.newCards.Single().cardDataObjectId);
		Assert.Equal(3, p.allCards.Count);
		Assert.True(p.myCards.isValid && p.myDeck.isValid);
	}

	[Fact]
	public void StrongestCardIsTheToughestCharacterNotExcluded()
	{
		var p = new PlayerData();
		// The type 2 and 3 cards with defense 99 and the evolving card with 50 are never chosen.
		// tied, with defense 8, beats weak, with defense 5, despite weak's attack 9, so defense
		// ranks above attack.
		CardData weak = Card("w", 1, 9, 5), tied = Card("t", 4, 3, 8), best = Card("b", 4, 6, 8), evolving = Card("e", 1, 1, 50, true);
		foreach (var c in new[] { weak, tied, Card("ab", 2, 1, 99), Card("ar", 3, 1, 99), evolving }) p.myCards.addCard(c);
		p.myDeck.addCard(best);
		// best sits only in the deck, so the search covers the deck too. The second argument and
		// the list both exclude cards from the result.
		Assert.Same(best, p.FindStrongestCard(null, null));
		Assert.Same(tied, p.FindStrongestCard(best, null));
		Assert.Same(weak, p.FindStrongestCard(null, best, new List<CardData> { tied }));
	}
}

// PlayerData rules that save to the server stand-in.
public class PlayerDataTests : BootedTest
{
	[Fact]
	public void CurrencyAndTutorialSettersSaveThePlayerRecord()
	{
		// Each setter must reach the stored player row by itself, and the local values must match
		// at the end: gold up by 15, silver down by 100, locks down by 1.
		int gold = Me.gold, silver = Me.silver, locks = Me.locks;
		Me.AddGold(15);
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "gold") == gold + 15));
		Me.SubtractSilver(100);
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "silver") == silver - 100));
		Me.ActivateLock();
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "locks") == locks - 1));
		// setTutorialState writes both mainTutProgress on the server and the tutorialMode
		// PlayerPrefs key.
		Me.setTutorialState(Me.t_store);
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "mainTutProgress") == Me.t_store));
		Assert.Equal(Me.t_store, PlayerPrefs.GetInt("tutorialMode"));
		Assert.Equal((gold + 15, silver - 100, locks - 1), (Me.gold, Me.silver, Me.locks));
	}

	[Fact]
	public void SpendingBloodPointsOrEnergyStartsTheRefillClock()
	{
		// At full blood points the refill clock is idle; spending one starts it at Values.bpTimer.
		Assert.Equal(Me.bloodPoints_max, Me.bloodPoints_current);
		Assert.Equal(0, Me.RemainingTimeOnBP());
		Me.SubtractBP(1);
		Assert.Equal(Me.bloodPoints_max - 1, Me.bloodPoints_current);
		Assert.Equal(Values.bpTimer, Me.RemainingTimeOnBP());
		// After 300 seconds and one step, about bpTimer minus 300 must remain, with one second of
		// slack either way.
		EngineHost.FastForward(300);
		EngineHost.Step();
		Assert.InRange(Me.RemainingTimeOnBP(), Values.bpTimer - 301, Values.bpTimer - 299);
		// Spending 99 when fewer remain stops at 0 rather than going negative.
		Me.SubtractBP(99);
		Assert.Equal(0, Me.bloodPoints_current);
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "bloodPointsCurrent") == 0));

		Me.SubtractEnergy(3);
		Assert.Equal(Me.energy_max - 3, Me.energy_current);
		// Spending 3 energy queues three timers, so the wait is 3 times Values.energyTimer.
		Assert.Equal(3 * Values.energyTimer, Me.RemainingTimeOnEnergy());
	}

	[Fact]
	public void EverySeedPlayerLoadsWithEnergyAndBloodPointMaxima()
	{
		List<string> ids;
		// Ids are copied out under the lock so each load runs without holding it.
		lock (Server.Store) ids = Server.Store["player"].Select(r => (string)r["objectId"]).ToList();
		foreach (string id in ids)
		{
			var p = new PlayerData();
			SD.Cloud_loadPlayerData(id, "", "", p);
			Assert.True(RunUntil(() => p.playerObjectId == id));
			// Every stored player must load with energy max 10 and blood point max 5. The id is in
			// the tuple so a failure names the player.
			Assert.Equal((id, 10, 5), (id, p.energy_max, p.bloodPoints_max));
		}
	}

	[Fact]
	public void QuestAndCollectionRecordsAreCreatedOnceThenUpdated()
	{
		// The first call creates the playerQuests row with numAttempts 1. The second updates the
		// same row to 2, and only one row for quest_x may exist.
		Me.saveOrCreatePlayerQuestDataOnStart("quest_x");
		PlayerQuestData q = Me.questsDict["quest_x"];
		Assert.True(RunUntil(() => q.objectId != null));
		Assert.Equal(1L, N(Row("playerQuests", q.objectId), "numAttempts"));
		Me.saveOrCreatePlayerQuestDataOnStart("quest_x");
		Assert.True(Saved("playerQuests", q.objectId, r => N(r, "numAttempts") == 2));
		Assert.Single(Server.Store["playerQuests"], r => (string)((Dictionary<string, object>)r["questId"])["objectId"] == "quest_x");

		// Saving a collection twice must also leave a single row for this player, pointing at
		// coll_night.
		Me.savePlayerCollectionData("coll_night");
		PlayerCollectionData c = Me.collectionsDict["coll_night"];
		Assert.True(RunUntil(() => c.objectId != null));
		Me.savePlayerCollectionData("coll_night");
		// A fixed wait is used here instead of polling because the check is that no second row
		// appears.
		EngineHost.RunFor(0.3f);
		var rows = Server.Store["playerCollections"].Where(r => ((Dictionary<string, object>)r["playerId"])["objectId"] as string == Me.playerObjectId).ToList();
		Assert.Equal("coll_night", ((Dictionary<string, object>)rows.Single()["card_collectionId"])["objectId"]);
	}

	[Fact]
	public void NewCardsAreStoredThenSoldCardsDeleted()
	{
		CardMeta meta = SD.cardsMetaList["card_hero5"];
		// The new card must become valid, sit in myCards and newCards, and have a playerCards row
		// linking card_hero5 and this player at level 1.
		CardData card = Me.initPlayerCard(meta);
		Assert.True(RunUntil(() => card.isValid));
		Assert.Same(card, Me.myCards.getCardbyID(card.cardDataObjectId));
		Assert.Contains(card, Me.newCards);
		var row = Row("playerCards", card.cardDataObjectId);
		Assert.Equal(("card_hero5", Me.playerObjectId, 1L), ((string)((Dictionary<string, object>)row["cardsId"])["objectId"], (string)((Dictionary<string, object>)row["playerId"])["objectId"], N(row, "level")));

		card.level = 4;
		// Saving after a level change updates the stored row to level 4.
		card.saveToServerObject(Me.myCards);
		Assert.True(Saved("playerCards", card.cardDataObjectId, r => N(r, "level") == 4));

		// Deleting removes the card locally and from newCards, and its server row is polled until
		// gone.
		Me.myCards.deleteCard(card);
		Assert.Null(Me.myCards.getCardbyID(card.cardDataObjectId));
		Assert.DoesNotContain(card, Me.newCards);
		Assert.True(RunUntil(() => Row("playerCards", card.cardDataObjectId) == null, 10f));
	}

	[Fact]
	public void FacebookInvitesAreRecordedOncePerFriendOfASignedInPlayer()
	{
		// Keeps only the facebookInvites rows whose inviter points at this player.
		Func<List<Dictionary<string, object>>> mine = () => { lock (Server.Store) return Server.Store["facebookInvites"].Where(r => (string)((Dictionary<string, object>)r["inviter"])["objectId"] == Me.playerObjectId).ToList(); };
		// Without fb_id nothing is recorded. Once it is set, the first invite for friend1 is
		// stored and added to fbInvites, and a repeat adds no second row.
		Me.SaveToFacebookInvites("friend1");
		EngineHost.RunFor(0.3f);
		Assert.Empty(mine());
		Me.fb_id = "fb_me";
		Me.SaveToFacebookInvites("friend1");
		Assert.True(RunUntil(() => Me.fbInvites.Contains("friend1")));
		Me.SaveToFacebookInvites("friend1");
		EngineHost.RunFor(0.3f);
		var invite = mine().Single();
		// The row keeps both Facebook ids and starts with goldClaimed false.
		Assert.Equal(("fb_me", "friend1", false), ((string)invite["inviterFacebookID"], (string)invite["inviteeFacebookID"], (bool)invite["goldClaimed"]));
	}
}
