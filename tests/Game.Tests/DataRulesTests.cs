/*
 * Feeds dictionaries shaped like server rows into the metadata classes' loaders and checks the
 * values they expose: what each field falls back to when its key is absent, how pointer and date
 * objects are unwrapped, and how list fields are gathered, filtered, converted or deduplicated. R
 * builds a RestObject from alternating keys and values, and Ptr, Date and L build the nested
 * pointer, date and list values a row can hold. Integers are passed as long, so every test also
 * covers the narrowing into the int fields. Other test classes reuse Ptr from here.
 */
using System;
using System.Collections.Generic;
using Xunit;

// Parsing rules of the metadata classes, fed rows shaped as the server sends them.
public class DataRulesTests
{
	/// <summary>
	/// Reads kv as key, value, key, value, so R("a", 1L, "b", true) sets r["a"] = 1L and r["b"] =
	/// true; an odd count throws at kv[i + 1] and a non-string key throws on the cast.
	/// </summary>
	internal static RestObject R(params object[] kv)
	{
		var r = new RestObject();
		for (int i = 0; i < kv.Length; i += 2) r[(string)kv[i]] = kv[i + 1];
		return r;
	}
	/// <summary>
	/// The loaders under test take the objectId out of this shape, for example cardsId becomes
	/// cardMetaId and packId becomes "pk".
	/// </summary>
	internal static Dictionary<string, object> Ptr(string cls, string id) { return new Dictionary<string, object> { { "__type", "Pointer" }, { "className", cls }, { "objectId", id } }; }
	/// <summary>
	/// Dates travel as an object holding an ISO string under "iso"; an absent date reads back as
	/// DateTime.MinValue in every case below.
	/// </summary>
	internal static Dictionary<string, object> Date(string iso) { return new Dictionary<string, object> { { "__type", "Date" }, { "iso", iso } }; }
	internal static List<object> L(params object[] items) { return new List<object>(items); }

	[Fact]
	public void CardMetaFallsBackForMissingFieldsAndReadsTypeSpecificCounts()
	{
		// With type 3 the row's numConsumable 4 is kept and its abilityType 2 becomes 0, while the
		// same two keys under type 2 give abilityType 2 and numConsumable 0, so the type decides
		// which count survives; imgName is the name with its space removed.
		var artifact = new CardMeta();
		artifact.loadFieldsFromServerObject(R("objectId", "a1", "name", "Fire Drake", "attack", 5L, "defense", 9L, "type", 3L,
			"numConsumable", 4L, "abilityType", 2L, "isActive", true, "rarity", 20L));
		Assert.Equal(("a1", 5, 9, 20, 4, 0, true), (artifact.objectID, artifact.attack, artifact.defense, artifact.rarity, artifact.numConsumable, artifact.abilityType, artifact.isActive));
		Assert.Equal("FireDrake", artifact.imgName);

		var ability = new CardMeta();
		ability.loadFieldsFromServerObject(R("objectId", "b1", "type", 2L, "abilityType", 2L, "numConsumable", 4L));
		Assert.Equal((2, 0), (ability.abilityType, ability.numConsumable));

		var bare = new CardMeta();
		// Only objectId is given, so every other field shows its fallback: the "not available"
		// name, type -1, an empty quote and false flags.
		bare.loadFieldsFromServerObject(R("objectId", "c1"));
		Assert.Equal(("not available", -1, false, "", false), (bare.name, bare.type, bare.isActive, bare.quote, bare.excludeFromCardPack));
	}

	[Fact]
	public void CardDataLoadsPointersAndTreatsUnsetDatesAsIdle()
	{
		var card = new CardData();
		// The enhanceDate lies in the future, so isEnhancing is true; updatedAt comes as a plain
		// string rather than a Date object and still parses, and the absent lockedUntil stays at
		// MinValue.
		card.loadFromServerObject(R("objectId", "pc1", "name", "Vanessa", "level", 3L, "stage", 2L, "attack", 11L, "defense", 20L,
			"cardsId", Ptr("cards", "card_hero1"), "playerId", Ptr("player", "p1"), "inDeck", true, "deckName", "Deck 1",
			"enhanceDate", Date("2030-05-01T00:00:00.000Z"), "isNew", true, "updatedAt", "2024-01-01T00:00:00.000Z"));
		Assert.Equal(("pc1", "card_hero1", "p1", 3, 2, 11, 20), (card.cardDataObjectId, card.cardMetaId, card.playerObjectId, card.level, card.stage, card.attack, card.defense));
		Assert.True(card.inDeck && card.isNew && card.isEnhancing && card.isValid);
		Assert.Equal(new DateTime(2024, 1, 1), card.updatedAt);
		Assert.Equal(DateTime.MinValue, card.lockedUntil);

		// What saveToServerObject writes for a card never enhanced reads back as not enhancing.
		var saved = new CardData();
		// CreateDate(DateTime.MinValue) writes the same Date shape, so a MinValue enhance date
		// must not count as an enhancement in progress.
		saved.loadFromServerObject(R("objectId", "pc2", "enhanceDate", RestObject.CreateDate(DateTime.MinValue)));
		Assert.False(saved.isEnhancing || saved.inDeck || saved.isEvolving);
		Assert.Equal(0, saved.numConsumable);
	}

	[Fact]
	public void CollectionCountsFilledSlotsAndDefaultsRewards()
	{
		var c = new CollectionsMeta();
		// Slots card1 to card5 fill positions 0 to 4 of cards; card3 and card5 are absent, so
		// those entries are null and totalCards counts only the three filled ones.
		c.LoadFieldsFromServer(R("objectId", "coll", "name", "Night", "card1", Ptr("cards", "x1"), "card2", Ptr("cards", "x2"), "card4", Ptr("cards", "x4"),
			"reward_card", Ptr("cards", "r1"), "reward_gold", 10L, "unlock_level", 4L, "isLimited", true, "expiredAt", Date("2031-01-01T00:00:00.000Z")));
		Assert.Equal(3, c.totalCards);
		Assert.Equal(new[] { "x1", "x2", null, "x4", null }, c.cards);
		// Silver, XP and season are absent, so they fall back to 0, unlike the -1 fallbacks of
		// SubLocationMeta.
		Assert.Equal(("r1", 10, 0, 0, 4, 0, true), (c.rewardCard, c.rewardGold, c.rewardSilver, c.rewardXP, c.unlockLevel, c.unlockSeason, c.isLimited));
		Assert.Equal(2031, c.expiredAt.Year);

		var open = new CollectionsMeta();
		open.LoadFieldsFromServer(R("objectId", "c2"));
		Assert.Equal((0, 0, false, DateTime.MinValue), (open.totalCards, open.unlockLevel, open.isLimited, open.expiredAt));
	}

	[Fact]
	public void SubLocationFallsBackToQuestDefaultsAndCollectsOpponentsAndRewards()
	{
		var bare = new SubLocationMeta();
		// Absent quest numbers fall back to -1 and xp_req to 1, the rewards to the Values quest
		// constants, the labels to "" and the video URL to null rather than "".
		bare.loadFromServerObject(R("objectId", "q1", "sub_locations", Ptr("sub_locations", "s1")));
		Assert.Equal(("q1", "s1", -1, -1, -1, -1, -1, -1, 1), (bare.questMapObjectId, bare.subLocationID, bare.season, bare.episode, bare.number, bare.gameTypeID, bare.difficulty, bare.pattern, bare.xp_req));
		Assert.Equal((Values.questWinGold, Values.questWinSilver, Values.questPVPXP), (bare.rewardGold, bare.rewardSilver, bare.rewardXP));
		Assert.Equal(("", "", "", DateTime.MinValue, DateTime.MinValue), (bare.season_label, bare.episode_name, bare.miscellaneousData, bare.eventEndDate, bare.episodeUnlockDate));
		Assert.Null(bare.v_googleURL);
		Assert.Empty(bare.battleDifficulty);
		Assert.True(bare.isValid);

		var q = new SubLocationMeta();
		// Season, episode and quest number come from the differently cased keys "season",
		// "Episode" and "Quest_No", and gameTypeID from "minigame".
		q.loadFromServerObject(R("objectId", "q2", "sub_locations", Ptr("sub_locations", "s2"), "season", 1L, "Episode", 2L, "Quest_No", 3L, "minigame", 3L,
			"opponent1", Ptr("cards", "o1"), "opponent3", Ptr("cards", "o3"), "reward2", Ptr("cards", "r2"), "rewardGold", 0L,
			"battleDifficulty", L(1L, "2", 3L), "videoURLGoogle", "http://v", "eventEndDate", Date("2030-01-01T00:00:00Z")));
		// rewardGold 0 is given explicitly, so it overrides the questWinGold fallback seen above.
		Assert.Equal((1, 2, 3, 3, 0), (q.season, q.episode, q.number, q.gameTypeID, q.rewardGold));
		// Numbered opponent and reward slots are gathered in order with the gaps skipped:
		// opponent1 and opponent3 give two entries.
		Assert.Equal(new[] { "o1", "o3" }, q.opponentMetaIdList);
		Assert.Equal(new[] { "r2" }, q.rewardsList);
		// The difficulty list mixes long and the string "2", and all three become ints.
		Assert.Equal(new[] { 1, 2, 3 }, q.battleDifficulty);
		Assert.Equal("http://v", q.v_googleURL);
		Assert.Equal(2030, q.eventEndDate.Year);
	}

	[Fact]
	public void FeaturedEntryDefaultsAndDeduplicatesCards()
	{
		var bare = new FeaturedMeta();
		bare.LoadFromParseObject(R("objectId", "f0"));
		// Fallbacks for a bare row: active, priority 10, 24 hours, no pack and no URL, both
		// platforms and both VIP levels.
		Assert.Equal((true, 10, 24, "", false, Values.fplat_both, Values.fvip_both, DateTime.MinValue), (bare.isActive, bare.priority, bare.hours, bare.packId, bare.hasURL, bare.platform, bare.vipLevel, bare.availableUntil));

		var f = new FeaturedMeta();
		// isActive follows the key newIsActive; a repeated card id is dropped keeping first-seen
		// order, and an image object with a url sets hasURL.
		f.LoadFromParseObject(R("objectId", "f1", "newIsActive", false, "specific_cards", L("a", "b", "a"), "packId", Ptr("inAppStore", "pk"),
			"image", new Dictionary<string, object> { { "url", "http://127.0.0.1/f.png" } }, "limitOnePerUser", true, "linkType", 3L));
		Assert.False(f.isActive);
		Assert.Equal(new[] { "a", "b" }, f.specificCards);
		Assert.Equal(("pk", true, true, 3), (f.packId, f.hasURL, f.limitOnePerUser, f.linkType));
	}

	[Fact]
	public void HelpPageSplitsEntriesByScreenAndDropsUnknownTypes()
	{
		// Expected mapping: helpType 1 to 6 fill the six lists in the order checked below, both
		// type-6 rows are kept in myDeck, and type 9 and the row without helpType go nowhere.
		var rows = L(R("question", "q1", "answer", "a1", "order", 1L, "helpType", 1L), R("helpType", 2L), R("helpType", 3L), R("helpType", 4L),
			R("helpType", 5L), R("helpType", 6L), R("helpType", 6L), R("helpType", 9L), R("question", "lost"));
		var help = new HelpPageData(rows);
		Assert.Equal(new[] { 1, 1, 1, 1, 1, 2 }, new[] { help.homeScreenFAQList.Count, help.battleFAQList.Count, help.match3FAQList.Count,
			help.memoryFAQList.Count, help.tournamentFAQList.Count, help.myDeckFAQList.Count });
		Assert.Equal(("q1", "a1", 1), (help.homeScreenFAQList[0].question, help.homeScreenFAQList[0].answer, help.homeScreenFAQList[0].order));
		QuestionAnswers bare = help.battleFAQList[0];
		// The row carried only helpType, so question, answer and order show their placeholders.
		Assert.Equal(("No Question Found!", "No Answer Found!", -1), (bare.question, bare.answer, bare.order));
	}

	[Fact]
	public void TournamentAwardReadsTierRewardsAndCards()
	{
		var a = new TournamentAwardMeta();
		// Preset so the assert proves LoadAward resets otherAwardText to "" when the row has no
		// such key.
		a.otherAwardText = "old";
		a.LoadAward(R("objectId", "aw", "rankTierTop", 1L, "rankTierBottom", 10L, "goldReward", 50L, "silverReward", 500L,
			"cardIdRewards", L("card_hero5", "card_hero6"), "setId", 2L));
		Assert.Equal(("aw", 1, 10, 50, 500, 2, ""), (a.awardObjectID, a.rankTierTop, a.rankTierBottom, a.goldReward, a.silverReward, a.setId, a.otherAwardText));
		Assert.Equal(new[] { "card_hero5", "card_hero6" }, a.cardIdRewards);
	}
}
