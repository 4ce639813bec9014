using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The store scene and buying from the home screen's featured carousel.
public class StoreTests : BootedTest
{
	/// <summary>
	/// Paid is static, so a test that set it would let every later test's real-money purchases
	/// succeed; it is cleared before the base teardown.
	/// </summary>
	public override void Dispose() { Billing.Store.Paid = false; base.Dispose(); }

	/// <summary>
	/// Found on every use, so it always refers to the store canvas currently loaded.
	/// </summary>
	static Store_Canvas Canvas { get { return Find<Store_Canvas>(); } }

	/// <summary>
	/// Gives null when no live object of type T exists, which the RunUntil waits below depend on.
	/// </summary>
	static T Find<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

	static void OpenStore()
	{
		LoadScene("Store");
		// Waiting for a listed Store_Object, not just the scene name, makes sure the tabs have
		// been filled before anything is tapped.
		Assert.True(RunUntil(() => Find<Store_Object>() != null), "store items not listed");
	}

	// Taps the tab, then the nth item of it and the yes button of the purchase dialog.
	static void Buy(int tab, int nth)
	{
		Tap("Store_Canvas", "OnButtonPressTab", "tab" + tab);
		// The #n suffix picks the nth matching object counting from 1: Store_Card#1 below is
		// storeCards[0].
		Tap("Store_Object#" + nth, "OnButtonPress");
		// Every item, even one the player cannot afford, must first open the yes/no dialog;
		// refusals and refill prompts are checked only after MakePurchase.
		Assert.True(Canvas.yesNoPanel.activeSelf);
		Tap("Store_Canvas", "MakePurchase");
	}

	List<string> MyCardMetaIds()
	{
		// Rows are kept in store order, so Skip(count taken earlier) yields just the cards added
		// since then.
		lock (Server.Store)
			return Server.Store["playerCards"].Where(r => Id(r["playerId"]) == Me.playerObjectId).Select(r => Id(r["cardsId"])).ToList();
	}

	/// <summary>
	/// A pointer stored as a dictionary gives its objectId, a string gives itself, and anything
	/// else gives null.
	/// </summary>
	static string Id(object pointer) { return pointer is Dictionary<string, object> d ? (string)d["objectId"] : pointer as string; }

	/// <summary>
	/// Totals across lists, for example {1,0} and {0,2} give 3.
	/// </summary>
	static int Sum(params List<int>[] lists) { return lists.Sum(l => l.Sum()); }

	/// <summary>
	/// The rewards panel counts as shown once its claim button reads "reveal".
	/// </summary>
	bool RewardsShown() { return RunUntil(() => Show().Contains("claimButtonText: reveal")); }

	[Fact]
	public void EachTabListsItsSeedItems()
	{
		OpenStore();
		List<Dictionary<string, object>> items;
		// Copied under the lock so the queries below do not read the server's list while it may
		// change.
		lock (Server.Store) items = Server.Store["inAppStore"].ToList();
		for (int tab = 0; tab < 4; tab++)
		{
			Tap("Store_Canvas", "OnButtonPressTab", "tab" + tab);
			// Substring(11) strips the 11-character prefix "titleText: ".
			var titles = Show().Where(l => l.StartsWith("titleText: ")).Select(l => l.Substring(11)).OrderBy(t => t);
			// An item's type field is its tab number; an item on sale is titled with its sale
			// description instead of its pack name.
			var expected = items.Where(r => N(r, "type") == tab).Select(r => (bool)r["onSale"] ? (string)r["salePackDesc"] : (string)r["packName"]);
			Assert.Equal(expected.OrderBy(t => t), titles);
			// The selected tab's own button is disabled.
			Assert.False(Canvas.tabButtons[tab].interactable);
		}
		Tap("Store_Object#2", "OnButtonPress");
		Assert.Contains("yesNoMessageText: 3 common and 1 elite power-up", Show());
		Tap("Store_Canvas", "CloseYesNoPanel");
		Assert.False(Canvas.yesNoPanel.activeSelf);
	}

	[Fact]
	public void CardPacksBoughtWithGoldAndSilverAreRevealedAddedAndClaimed()
	{
		Me.gold = 100;
		OpenStore();
		int cards = MyCardMetaIds().Count, elite = Sum(Me.m3ElitePowerUps, Me.memElitePowerUps), locks = Me.locks;
		// Gold is set to 100 above, so 60 leaves the 40 checked next.
		Buy(0, 3); // Occultist Pack: 60 gold, 5 cards from its own list, an elite power-up and a lock
		Assert.True(RewardsShown());
		Assert.Equal((40, 1, 1, "1"), (Me.gold, Me.locks - locks, Sum(Me.m3ElitePowerUps, Me.memElitePowerUps) - elite, Canvas.cardPackLockText.text));
		Assert.False(Canvas.topBar.activeSelf);
		Assert.True(RunUntil(() => MyCardMetaIds().Count == cards + 5));
		Assert.All(MyCardMetaIds().Skip(cards), id => Assert.Contains(id, new[] { "card_hero5", "card_hero6", "card_beast3", "card_minion3", "card_ability4", "card_ability6", "card_artifact3" }));
		Tap("Store_Card#1", "OnButtonPressed"); // a card tapped alone turns over; tapped again, it opens its card detail
		// Only the tapped card turns; the second card stays face down.
		Assert.True(RunUntil(() => Canvas.storeCards[0].isFlipped) && !Canvas.storeCards[1].isFlipped);
		Tap("Store_Card#1", "OnButtonPressed");
		Assert.Contains(OpenCardDetail.cardMetaObjectID, MyCardMetaIds().Skip(cards));
		// The first claim press turns over the remaining cards and relabels the button "claim";
		// the second press closes the panel.
		Tap("Store_Canvas", "OnButtonPressClaim");
		Assert.True(RunUntil(() => Canvas.storeCards.Take(5).All(c => c.isFlipped) && Show().Contains("claimButtonText: claim")));
		Tap("Store_Canvas", "OnButtonPressClaim");
		Assert.False(Canvas.rewardsPanels[0].activeSelf);
		Assert.True(Canvas.topBar.activeSelf);

		Buy(0, 2); // Apprentice Pack: 500 silver, 3 cards
		Assert.True(RewardsShown());
		// Silver starts at 1000 here, so 1000 - 500 = 500.
		Assert.Equal(500, Me.silver);
		Assert.True(RunUntil(() => MyCardMetaIds().Count == cards + 8));
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "gold") == 40 && N(r, "silver") == 500 && N(r, "locks") == locks + 1));

		// Packs claimed and bought until one gives the second memory power-up: it is named after its own place in the list.
		Me.silver = 100000;
		// Up to 30 rounds; each round closes the previous rewards with two claim presses and buys
		// again, stopping once memCommon[1] is nonzero.
		for (int i = 0; i < 30 && Store_Canvas.memCommon[1] == 0; i++)
		{
			Tap("Store_Canvas", "OnButtonPressClaim");
			Tap("Store_Canvas", "OnButtonPressClaim");
			Buy(0, 2);
		}
		Assert.True(RunUntil(() => Show().Contains("amount: " + Values.memoryCommonPowerUp[1] + " 1")));
	}

	[Fact]
	public void LocksPowerUpsBloodPointsAndEnergyAreAdded()
	{
		OpenStore();
		int powerUps = Sum(Me.m3CommonPowerUps, Me.m3ElitePowerUps, Me.memCommonPowerUps, Me.memElitePowerUps), memCommons = Sum(Me.memCommonPowerUps), locks = Me.locks;
		Buy(3, 1); // 3 locks for 15 gold
		// Gold starts at 50: 50 - 15 = 35.
		Assert.Equal((35, 3), (Me.gold, Me.locks - locks));
		Assert.Contains("lockPanelText: 3", Show());
		Buy(3, 2); // 4 power-ups for 300 silver; the 3 commons alternate between memory and match-3, memory first
		// 1000 - 300 = 700 silver; the commons go memory, match-3, memory, so memory gains 2.
		Assert.Equal((700, 4, 2), (Me.silver, Sum(Me.m3CommonPowerUps, Me.m3ElitePowerUps, Me.memCommonPowerUps, Me.memElitePowerUps) - powerUps, Sum(Me.memCommonPowerUps) - memCommons));
		// Each "amount: " line ends in a count after its last space, and the counts shown must add
		// up to the 4 power-ups.
		Assert.Equal(4, Show().Where(l => l.StartsWith("amount: ")).Sum(l => int.Parse(l.Substring(l.LastIndexOf(' ')))));
		Tap("Store_Canvas", "OnButtonPressClaim");

		// Blood points are lowered first, because a full bar is refused (see the refusal test
		// below).
		Me.bloodPoints_current = 1;
		Buy(3, 3); // the refills cost the 5 gold their tiles say
		Assert.Contains("descText: would you like to spend 5 gold to refill your <color=#C32D06> blood points </color>", Show());
		Tap("PurchaseMessage", "OnButtonYes");
		// 35 - 5 = 30 gold, with the bar at its maximum.
		Assert.Equal((30, Me.bloodPoints_max), (Me.gold, Me.bloodPoints_current));
		Me.energy_current = 2;
		Buy(3, 4);
		Tap("PurchaseMessage", "OnButtonYes");
		Assert.Equal((25, Me.energy_max), (Me.gold, Me.energy_current));
		Assert.Contains("goldText: 25", Show());
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "gold") == 25 && N(r, "locks") == locks + 3 && N(r, "energyCurrent") == Me.energy_max));
	}

	/// <summary>
	/// 10 rounds of 300 silver and 15 gold spend exactly the 3000 silver and 150 gold set here, so
	/// the loop ends at zero of both.
	/// </summary>
	[Fact]
	public void EachPurchaseLeavesTheServerWithWhatTheGameShows()
	{
		(Me.gold, Me.silver) = (150, 3000);
		OpenStore();
		for (int i = 0; i < 10; i++)
		{
			Buy(3, 2); // the power-up bundle saves the player twice: its power-ups, then its price
			// The last save must carry both changes, so the server row matches Me after each
			// purchase.
			Assert.True(Saved("player", Me.playerObjectId, r => N(r, "silver") == Me.silver && N(r, "gold") == Me.gold), "silver " + Me.silver);
			Tap("Store_Canvas", "OnButtonPressClaim");
			Buy(3, 1); // so do locks: their price, then the locks
			Assert.True(Saved("player", Me.playerObjectId, r => N(r, "gold") == Me.gold && N(r, "locks") == Me.locks), "locks " + Me.locks);
		}
	}

	[Fact]
	public void RealMoneyPurchaseReachesBillingAndIsReportedAsNotMade()
	{
		OpenStore();
		Buy(1, 1); // 100 gold for $1.99
		Assert.Contains("messageText: purchase failed. please try again", Show());
		// A failed payment leaves the 50 gold and the paid flag untouched.
		Assert.Equal((50, false), (Me.gold, Me.paidUser));
		Assert.True(RunUntil(() => History("gold_100").Any()));
		// Exactly one history row is written, and it records the sale as unsuccessful.
		Assert.Equal(new object[] { false }, History("gold_100").Select(r => r["saleSuccess"]));
		Buy(2, 2); // Silver Exchange: a real-money pack too
		Assert.Contains("saleText: $1.49 USD", Show());
		// Silver stays at 1000 because the unpaid purchase adds nothing.
		Assert.True(RunUntil(() => History("silver_1500").Any()) && Me.silver == 1000);

		Billing.Store.Paid = true;
		Buy(2, 1); // 1000 silver for $0.99
		// 1000 + 1000 = 2000 silver, with the bought 1000 also counted in purchasedSilver.
		Assert.Equal((2000, 1000, true), (Me.silver, Me.purchasedSilver, Me.paidUser));
		Assert.True(RunUntil(() => History("silver_1000").Any(r => (bool)r["saleSuccess"])));
	}

	List<Dictionary<string, object>> History(string packId)
	{
		// A null packId returns all rows; a store without a purchaseHistory table gives an empty
		// list.
		lock (Server.Store) return Server.Store.TryGetValue("purchaseHistory", out var rows) ? rows.Where(r => packId == null || (string)r["packId"] == packId).ToList() : new List<Dictionary<string, object>>();
	}

	[Fact]
	public void FeaturedStarterPackOpensItsRewardPanelOnlyWhenPaid()
	{
		LoadScene("HomeScreen");
		Assert.True(RunUntil(() => GameObject.Find("Feature 3") != null));
		Assert.Equal("store_offer", GameObject.Find("Feature 3").GetComponent<FeaturedCard>().featuredPackId);
		Press("Feature 3");
		Assert.Contains("messageText: purchase failed. please try again", Show());
		// No reward panel opens for a failed payment.
		Assert.Null(Find<CardPackPanel>());

		Billing.Store.Paid = true;
		int cards = MyCardMetaIds().Count;
		Press("Feature 3");
		Assert.True(RunUntil(() => Find<CardPackPanel>() != null), "reward panel not opened");
		// 50 + 200 = 250 gold, all 200 counted as purchased.
		Assert.Equal((250, 200), (Me.gold, Me.purchasedGold));
		Assert.Contains("store_offer", Me.starterPackBought);
		// The featured card's pack id is emptied once the starter pack is bought.
		Assert.Equal(string.Empty, GameObject.Find("Feature 3").GetComponent<FeaturedCard>().featuredPackId);
		Assert.True(RunUntil(() => MyCardMetaIds().Count == cards + 5));
		Tap("CardPackPanel", "RevealClaimButton");
		// The first tap reveals the cards and relabels the button; the second closes the panel.
		Assert.Equal("CLAIM", Find<CardPackPanel>().revealClaimText.text);
		Tap("CardPackPanel", "RevealClaimButton");
		Assert.Null(Find<CardPackPanel>());

		// A pack's power-up icon takes the sprite of its own slot: packs are opened until one lands past a list's first slot.
		StoreData offer = SD.store.storeData.First(s => s.objectId == "store_offer");
		offer.extraCardPackId = null;
		// With no extra pack and one common power-up, each opening adds exactly one common, so the
		// changed slot can be found by comparing counts.
		offer.commonPowerUps = 1;
		for (int i = 0, slot = 0; i < 30 && slot == 0; i++)
		{
			// Copies keep the counts from before the opening.
			List<int> mem = new List<int>(Me.memCommonPowerUps), m3 = new List<int>(Me.m3CommonPowerUps);
			SD.OpenCardPackReward(offer);
			Assert.True(RunUntil(() => Find<CardPackPanel>() != null));
			bool isMem = Sum(Me.memCommonPowerUps) > Sum(mem);
			List<int> was = isMem ? mem : m3, now = isMem ? Me.memCommonPowerUps : Me.m3CommonPowerUps;
			// The first slot whose count rose, in whichever list gained.
			slot = Enumerable.Range(0, now.Count).First(k => now[k] > was[k]);
			Assert.Same(Store_Canvas.PowerUpSprite(false, slot, isMem), GameObject.Find((isMem ? "memPowerUpObj" : "m3PowerUpObj") + "(Clone)").GetComponentInChildren<UnityEngine.UI.Image>().overrideSprite);
			Object.Destroy(Find<CardPackPanel>().gameObject);
			// Unity's Destroy takes effect at the end of the frame, so the wait keeps the next
			// opening from finding the old panel.
			Assert.True(RunUntil(() => Find<CardPackPanel>() == null));
		}
	}

	[Fact]
	public void PurchasesWithoutEnoughCurrencyAreRefused()
	{
		OpenStore();
		Buy(0, 3); // 60 gold, 50 owned
		Assert.Contains("text: you need more", Show());
		// The refused purchase leaves the gold at 50.
		Assert.Equal((50, 1), (Me.gold, Values.currStoreTab));
		Tap("StoreMessage", "OnButtonPressClose");
		Me.silver = 100;
		Buy(0, 2); // 500 silver
		Assert.Contains("text: you need more", Show());
		Assert.Equal((100, 2), (Me.silver, Values.currStoreTab));
		Tap("StoreMessage", "OnButtonPressClose");
		Assert.False(Canvas.rewardsPanels[0].activeSelf);

		// Refused before any cost is asked, because the blood points are at their maximum.
		Buy(3, 3); // blood points already full
		Assert.Contains("messageText: Your blood points are already full", Show());
		Me.energy_current = 0;
		Me.gold = 4;
		Buy(3, 4);
		// 4 gold is one short of the 5 the refill costs.
		Tap("PurchaseMessage", "OnButtonYes"); // refill costs 5 gold
		Assert.Contains("text: you need more", Show());
		Assert.Equal((4, 0), (Me.gold, Me.energy_current));
		// No refusal writes a purchase history row.
		Assert.Empty(History(null));
	}

	[Fact]
	public void StoreTutorialOffersOnlyTheStarterPackAndEndsAfterTheClaim()
	{
		Me.setTutorialState(Me.t_store);
		// Set before the scene opens, so the store starts in the tutorial state on the first tab.
		Values.currStoreTab = 0;
		OpenStore();
		// Opening the store moves the tutorial on to t_myCards.
		Assert.True(RunUntil(() => Me.getTutorialState() == Me.t_myCards));
		Transform content = Canvas.scrollRectPanels[0].transform.GetChild(0);
		Assert.Equal("cardComboStarter_07202015", content.GetChild(0).GetComponent<Store_Object>().storeData.packId);
		// Every item except the starter pack is dimmed to 0.3 alpha, and tab 1 is locked.
		Assert.Equal(0.3f, content.GetChild(1).GetComponent<CanvasGroup>().alpha);
		Assert.False(Canvas.tabButtons[1].interactable);
		Assert.Contains("welcome to the store. let's buy your first card pack", string.Join("|", Show()));

		Tap("Store_Object#1", "OnButtonPress");
		Tap("Store_Canvas", "MakePurchase");
		Assert.True(RewardsShown());
		// The tutorial hides the my-cards button once the pack's cards have loaded, after the reveal button shows.
		Assert.True(RunUntil(() => !Canvas.myCardButton.gameObject.activeSelf), "my cards button not hidden");
		Tap("Store_Canvas", "OnButtonPressClaim");
		Tap("Store_Canvas", "OnButtonPressClaim");
		Assert.Contains("you have learned the basics. now go explore the mysteries of the Demimonde", string.Join("|", Show()));
		// After the claim, the tab that was locked can be used again.
		Assert.True(Canvas.tabButtons[1].interactable);
	}

	[Fact]
	public void ClaimingOverTheCardLimitOpensTheFullInventoryWindow()
	{
		OpenStore();
		// Setting the slots to the current total makes any new card go over the limit.
		Me.inventorySlot = Me.GetCardTotal();
		Buy(0, 2);
		Assert.True(RewardsShown());
		Tap("Store_Canvas", "OnButtonPressClaim");
		Tap("Store_Canvas", "OnButtonPressClaim");
		Assert.Contains(Show(), l => l.Contains("Your card inventory is full"));
	}
}
