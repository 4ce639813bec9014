/*
 * Checks that game records load from server-shaped rows and are written back through the server:
 * tournament users, battle history entries, notifications, and the store catalogue with card pack
 * rewards and purchase history. Each test builds or edits rows, calls the game's loader or saver,
 * then pumps frames with RunUntil or Saved until the server's rows show the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static DataRulesTests;

// Records read from and written back to the server stand-in.
public class ServerRecordTests : BootedTest
{
	[Fact]
	public void TournamentUserLoadsListsAndSavesItsReward()
	{
		RestObject row = R("objectId", "tu_2_grimsby", "tourId", 2L, "userName", "Grimsby", "totalWins", 7L, "totalLosses", 1L, "gotReward", false,
			"targetIds", L("a"), "attackedByIds", L("b", "c"), "blacklistedPlayerIds", L("d"));
		SD.tourServerData.isRegisteredForTournament = false;
		var user = new TournamentUserMeta();
		// With false as the third argument the user loads without marking the player registered.
		// The two-argument call below does set the flag.
		user.LoadTournamentUser(row, SD, false);
		Assert.False(SD.tourServerData.isRegisteredForTournament);
		// Numbers arrive as long in the row and land in int members.
		Assert.Equal(("tu_2_grimsby", 2, "Grimsby", 7, 1), (user.userObjectID, user.tourId, user.userName, user.totalWins, user.totalLosses));
		Assert.Equal(new[] { "b", "c" }, user.attackedByIds);
		Assert.Equal(new[] { "d" }, user.blackListedPlayerIds);
		user.LoadTournamentUser(row, SD);
		Assert.True(SD.tourServerData.isRegisteredForTournament);

		user.gotReward = true;
		// Saved waits until gotReward is true in the stored row. The reward id and battle rank
		// passed here are saved with it, and totalWins still holds the loaded 7.
		user.SaveToServer("award_1", 3);
		Assert.True(Saved("tournaments_users", "tu_2_grimsby", r => r["gotReward"] is true));
		var saved = Row("tournaments_users", "tu_2_grimsby");
		Assert.Equal(("award_1", 3L, 7L), ((string)saved["rewardId"], N(saved, "battleRank"), N(saved, "totalWins")));
	}

	[Fact]
	public void BattleHistoryIsSeenFromThePlayersSide()
	{
		var h = new PVPHistoryData();
		// An attacker id equal to the current player makes this the player's own attack. The test
		// expects an empty brag message to be replaced by the default text and a tour id of 0 to
		// read back as -1.
		h.loadData(R("attackerId", Me.playerObjectId, "targetId", "p2", "attackerWon", true, "bragMessage", "", "stolenCard", "pc9",
			"stolenCardMeta", "card_hero2", "tourID", 0L, "timeCompleted", Date("2030-01-01T10:00:00.000Z")), SD);
		Assert.True(h.playerIsAttacker && h.attackerWon);
		Assert.Equal(("What a Battle!", -1, "pc9", "card_hero2"), (h.bragMessage, h.tourId, h.stolenCard.cardDataObjectId, h.stolenCard.cardMetaId));
		// DateTime equality ignores Kind, so this compares only the clock values of the completion
		// time.
		Assert.Equal(new DateTime(2030, 1, 1, 10, 0, 0), h.opponentLastAttacked);

		var other = new PVPHistoryData();
		// When the player is the target, the entry's own brag message is kept and the non-zero
		// tour id 4 reads back unchanged.
		other.loadData(R("attackerId", "p2", "targetId", Me.playerObjectId, "bragMessage", "Mine now", "tourID", 4L), SD);
		Assert.False(other.playerIsAttacker);
		Assert.Equal(("Mine now", 4), (other.bragMessage, other.tourId));
	}

	[Fact]
	public void ReadNotificationsAreDeletedFromTheServer()
	{
		lock (Server.Store) Server.Store["playerNotification"] = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "objectId", "n1" }, { "type", 1L } } };
		// The first call has no notificationID and must not throw. The second deletes row n1, and
		// the test waits for it to disappear.
		new NotificationMeta().DeleteNotification();
		new NotificationMeta { notificationID = "n1" }.DeleteNotification();
		Assert.True(RunUntil(() => Row("playerNotification", "n1") == null));
	}

	[Fact]
	public void StoreCatalogueCardPacksAndPurchaseHistory()
	{
		StoreServerData store = SD.store;
		// `is true` counts only rows whose isActive is a boxed bool true, which is the rule the
		// loader must match.
		Assert.Equal(Server.Store["inAppStore"].Count(r => r["isActive"] is true), store.storeData.Count);
		StoreData moon = store.storeData.First(d => d.packId == "pack_moon"), basic = store.storeData.First(d => d.packId == "pack_basic");
		Assert.Equal((true, 30f, "Moonlit sale!", storePriceTypes.gold), (moon.onSale, moon.salePrice, moon.saleDesc, moon.priceType));
		// pack_moon's sale end must lie after the current UTC time.
		Assert.True(moon.saleTime > DateTime.UtcNow);
		Assert.Equal((false, 0f, storePriceTypes.silver, storePackType.cardpack, 3), (basic.onSale, basic.salePrice, basic.priceType, basic.storeType, basic.itemValue));
		StoreData offer = store.storeData.First(d => d.packId == "offer_newcomer");
		Assert.Equal(("store_pack_premium", storePackType.featured), (offer.extraCardPackId, offer.storeType));
		// A pack without an extra pack id reads as an empty string, not null.
		Assert.Equal("", basic.extraCardPackId);
		Assert.True(store.storeData.First(d => d.packId == "pack_premium").cardIds.Count > 0);

		store.GetCardPackRewards("store_pack_basic", Me.playerObjectId);
		// The rewards arrive asynchronously: the flag is still false right after the call, and the
		// wait ends once the reply sets it.
		Assert.False(store.hasCardPackRewards);
		Assert.True(RunUntil(() => store.hasCardPackRewards));
		Assert.Equal(3, store.cardPackRewardIds.Count);
		// Every reward id must name a loaded card meta.
		Assert.All(store.cardPackRewardIds, id => Assert.True(SD.cardsMetaList.ContainsKey(id)));

		store.SavePurchaseHistory(false, "gold_100", "100 gold", "unpaid", "");
		Assert.True(RunUntil(() => Server.Store.ContainsKey("purchaseHistory") && Server.Store["purchaseHistory"].Count == 1));

		// An entry without a price is left out and the entries after it are still read.
		int active = store.storeData.Count;
		// Removing price from the first active row should drop only that entry on reload, leaving
		// one fewer entry.
		lock (Server.Store) Server.Store["inAppStore"].First(r => r["isActive"] is true).Remove("price");
		store.LoadStoreData();
		Assert.True(RunUntil(() => store.storeData.Count == active - 1));
		// Reloading the store adds no purchase history: exactly one row, from the earlier save, is
		// still there.
		Assert.True(RunUntil(() => Server.Store.ContainsKey("purchaseHistory") && Server.Store["purchaseHistory"].Count == 1));
		var h = Server.Store["purchaseHistory"][0];
		// The history row stores the player as a pointer dictionary, read here through its
		// objectId, and the player's card total as a number.
		Assert.Equal((false, "gold_100", "unpaid", Me.playerObjectId, (long)Me.GetCardTotal()),
			((bool)h["saleSuccess"], (string)h["packId"], (string)h["errorMsg"], (string)((Dictionary<string, object>)h["playerId"])["objectId"], N(h, "totalPlayerCards")));
	}
}
