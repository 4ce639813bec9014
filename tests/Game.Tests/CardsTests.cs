/*
 * Plays the card screens end to end as the seeded player p_rowan against an in-process server,
 * starting in the DeckBuilder scene. Each test presses handlers with Tap, which names an object, a
 * method and sometimes an argument. It reads visible labels as "name: text" lines from Show() and
 * waits with RunUntil, asserting that each wait succeeded. Saved rows are checked in Server.Store,
 * read under its lock, and client state is read through ServerData.Instance.my_player. Several
 * tests change that client state directly and reload a scene so the screens are rebuilt from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// My Cards, card detail, evolve, enhance and collections, played as the returning seed player Rowan.
public class CardsTests : GameTest
{
	public CardsTests() : base("DeckBuilder", "p_rowan")
	{
		// The base class loads DeckBuilder for p_rowan. The constructor waits for startup and for
		// the three deck characters, so every test begins with My Cards built.
		Assert.True(StartupLoaded());
		Assert.True(RunUntil(() => Deck != null && Deck.characterDeckPanel.childCount == 3));
	}

	static PlayerData Player { get { return ServerData.Instance.my_player; } }
	static DeckBuilder Deck { get { return Find<DeckBuilder>(); } }
	/// <summary>
	/// FindObjectOfType gives null when no such object is active, and several waits use this to
	/// detect a screen closing.
	/// </summary>
	static T Find<T>() where T : Component { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }
	/// <summary>
	/// A Transform enumerates its children in sibling order, so this gives the on-screen order that
	/// the sorting checks compare.
	/// </summary>
	static string[] Names(Transform panel) { return panel.Cast<Transform>().Select(t => t.name).ToArray(); }
	static CardMover Tile(string cardId)
	{
		var panels = new[] { Deck.characterDeckPanel, Deck.characterInventoryPanel, Deck.abilitiesDeckPanel, Deck.abilitiesInventoryPanel, Deck.artifactsDeckPanel, Deck.artifactsInventoryPanel };
		// All six deck and inventory panels are searched, inactive ones included, because the tabs
		// hide some of them. First throws if no tile carries the id.
		return panels.SelectMany(p => p.GetComponentsInChildren<CardMover>(true)).First(m => m.cardData.cardDataObjectId == cardId);
	}

	Dictionary<string, object> Row(string className, string id)
	{
		// FirstOrDefault gives null once the row is deleted, and the sale and sacrifice checks
		// wait for that.
		lock (Server.Store) return Server.Store[className].FirstOrDefault(r => (string)r["objectId"] == id);
	}
	bool Saved(string className, string id, Func<Dictionary<string, object>, bool> check)
	{
		// Waits until the row exists and passes check, taking the store's lock on every poll.
		return RunUntil(() => { lock (Server.Store) { var r = Server.Store[className].FirstOrDefault(x => (string)x["objectId"] == id); return r != null && check(r); } });
	}
	/// <summary>
	/// Convert.ToInt64 accepts any boxed numeric type a row may hold.
	/// </summary>
	static long N(object v) { return Convert.ToInt64(v); }
	/// <summary>
	/// A pointer field is a dictionary carrying objectId. Any other value gives null.
	/// </summary>
	static string Ptr(object v) { return v is Dictionary<string, object> d ? (string)d["objectId"] : null; }

	void OpenDetail(string cardId)
	{
		Deck.OpenCard(Tile(cardId));
		// Waiting for cardDataInfo as well as GetCard makes sure the detail is filled in before
		// any of its buttons is pressed.
		Assert.True(RunUntil(() => Find<GetCard>() != null && Find<GetCard>().cardDataInfo != null));
	}

	[Fact]
	public void MyCardsListsByTabMovesSavesAndSorts()
	{
		Assert.Equal(new[] { "Ada Thornwick", "Fog Hound", "Lamplighter Ghoul" }, Names(Deck.characterDeckPanel));
		Assert.Equal(new[] { "Fog Hound" }, Names(Deck.characterInventoryPanel));
		Assert.Equal(new[] { "Silver Locket" }, Names(Deck.artifactsDeckPanel));
		// 7 counts the three deck characters, the inventory Fog Hound, Silver Locket and the two
		// abilities moved below, against 55 slots.
		Assert.Contains("inventoryText: 7/55", Show());

		Tap("TabSelecting", "AbilitesTab");
		Assert.True(Deck.abilitiesDeckPanel.gameObject.activeInHierarchy);
		Assert.False(Deck.characterDeckPanel.gameObject.activeInHierarchy);
		Tap("DeckBuilder", "MoveToInventory", "Iron Resolve");
		Tap("DeckBuilder", "MoveToInventory", "Mending Salts");
		Assert.Equal(new[] { "Iron Resolve", "Mending Salts" }, Names(Deck.abilitiesInventoryPanel));
		// pc_rowan_6 is Mending Salts, and its move is saved with inDeck false.
		Assert.True(Saved("playerCards", "pc_rowan_6", r => !(bool)r["inDeck"]));
		Tap("DeckSorting", "FilterByButton"); // by attack: 5 before 0
		Assert.Equal(new[] { "Iron Resolve", "Mending Salts" }, Names(Deck.abilitiesInventoryPanel));
		Tap("DeckSorting", "FilterByButton"); // by health: 8 before 0
		Assert.Equal(new[] { "Mending Salts", "Iron Resolve" }, Names(Deck.abilitiesInventoryPanel));

		// Moving the card back into the deck saves inDeck true with the deck name and also updates
		// the client's myDeck.
		Tap("DeckBuilder", "MoveToDeck", "Mending Salts");
		Assert.True(Saved("playerCards", "pc_rowan_6", r => (bool)r["inDeck"] && (string)r["deckName"] == "Deck 1"));
		Assert.True(Player.myDeck.Cards.ContainsKey("pc_rowan_6"));

		Tap("TabSelecting", "CharacterTab");
		// The avatar is refused with a notification and stays in the deck.
		Tap("DeckBuilder", "MoveToInventory", "Ada Thornwick");
		Assert.Contains("notificationText: Your avatar card has to stay in your deck", Show());
		Assert.Contains("Ada Thornwick", Names(Deck.characterDeckPanel));
	}

	[Fact]
	public void SellingSelectedCardsAndBuyingSlotsWithGold()
	{
		Tap("DeckBuilder", "ToggleSellMode");
		Tap("DeckBuilder", "SelectCard", "Ada Thornwick");
		Assert.Contains("notificationText: You cannot sell your avatar card!", Show());
		// Once the avatar is refused, Lamplighter Ghoul (pc_rowan_5) is sold. Silver rises from
		// 3000 by GetSilverValue(10), and the card's row is deleted.
		Tap("DeckBuilder", "SelectCard", "Lamplighter Ghoul");
		Tap("DeckBuilder", "SellSelected");
		Assert.True(Saved("player", "p_rowan", r => N(r["silver"]) == 3000 + Util.GetSilverValue(10)));
		Assert.True(RunUntil(() => Row("playerCards", "pc_rowan_5") == null));
		Assert.DoesNotContain("Lamplighter Ghoul", Names(Deck.characterDeckPanel));

		// The expansion spends slotCost of the 120 gold and adds additionalSlot, so after the sale
		// the label reads 6 of 60. A second attempt lacks gold and leaves 60 slots.
		Tap("DeckBuilder", "ExpandInventory");
		Assert.True(Saved("player", "p_rowan", r => N(r["gold"]) == 120 - Values.slotCost && N(r["inventorySlot"]) == 55 + Values.additionalSlot));
		Assert.Contains("inventoryText: 6/60", Show());
		Tap("DeckBuilder", "ExpandInventory");
		Assert.Contains("mainMessage: You don't have enough gold. Go to Store to purchase", Show());
		Assert.Equal(60, Player.inventorySlot);
	}

	[Fact]
	public void CardDetailFromMyCardsOpensTheEvolveScreenForThatCard()
	{
		OpenDetail("pc_rowan_2");
		Assert.Contains("cardName: Card Name: <color=red>Fog Hound</color>", Show());
		// No CollectionDetail exists, which shows the detail was opened from My Cards rather than
		// from a collection.
		Assert.Null(Find<CollectionDetail>());
		Tap("GetCard", "LoadEvolveScreen");
		Assert.True(RunUntil(() => Find<EvolutionManager>() != null && Find<EvolutionManager>().cardData != null));
		// The chosen card id reaches the evolve screen through PlayerPrefs under CardDataID.
		Assert.Equal("pc_rowan_2", PlayerPrefs.GetString("CardDataID"));
		Assert.Equal("pc_rowan_2", Find<EvolutionManager>().cardData.cardDataObjectId);
	}

	[Fact]
	public void SettingAnAvatarPutsItInTheDeckAndTheOldOneInTheInventory()
	{
		// Lamplighter Ghoul is moved out first, so setting it as avatar can be seen to bring it
		// back into the deck.
		Tap("DeckBuilder", "MoveToInventory", "Lamplighter Ghoul");
		OpenDetail("pc_rowan_5");
		Tap("GetCard", "SetAvatar");
		Assert.True(Saved("player", "p_rowan", r => Ptr(r["avatarCardId"]) == "pc_rowan_5" && Ptr(r["avatarCardMetaId"]) == "card_minion1"));
		// The old avatar, pc_rowan_1, is saved out of the deck with rarity 10.
		Assert.True(Saved("playerCards", "pc_rowan_1", r => !(bool)r["inDeck"] && N(r["rarity"]) == 10));
		Assert.True(Saved("playerCards", "pc_rowan_5", r => (bool)r["inDeck"]));
		Assert.Contains("mainMessage: This card has been set as your avatar card", Show());
		Tap("OpenCardDetail", "CloseButton");
		// Closing returns to a rebuilt My Cards, with Ada in the inventory and Lamplighter Ghoul
		// in the deck.
		Assert.True(RunUntil(() => Find<GetCard>() == null && Deck != null && Names(Deck.characterInventoryPanel).Contains("Ada Thornwick")));
		Assert.Contains("Lamplighter Ghoul", Names(Deck.characterDeckPanel));
	}

	[Fact]
	public void SellingFromTheDetailWarnsOfCollectionsAndRefusesTheAvatar()
	{
		OpenDetail("pc_rowan_1");
		Tap("GetCard", "ShowSellConfirmation");
		Assert.Contains("mainMessage: You cannot sell your avatar card!", Show());
		Tap("OpenCardDetail", "CloseButton");
		Assert.True(RunUntil(() => Find<GetCard>() == null));

		Tap("TabSelecting", "AbilitesTab");
		OpenDetail("pc_rowan_6");
		Tap("GetCard", "ShowSellConfirmation");
		// Mending Salts belongs to a collection, so the sale asks first. Selling it for 50 deletes
		// the row, brings silver to 3050 and lowers the count to 6.
		Assert.Contains("mainMessage: <color=red>Mending Salts</color> belongs to a collection. Do you still want to sell it for 50 silver?", Show());
		Tap("GetCard", "SellACard", "50");
		Assert.True(RunUntil(() => Row("playerCards", "pc_rowan_6") == null));
		Assert.True(Saved("player", "p_rowan", r => N(r["silver"]) == 3050));
		Assert.Contains("inventoryText: 6/55", Show());
	}

	[Fact]
	public void AFinishedEvolutionIsCollectedFromTheStrip()
	{
		// The card is marked as evolving from two hours before server time, and the scene is
		// reloaded so the evolve strip is built from this client state.
		CardData card = Player.myCards.Cards["pc_rowan_7"];
		card.isEvolving = true;
		card.evolveDate = Player.serverDateTime.AddHours(-2);
		LoadScene("DeckBuilder");
		Assert.True(RunUntil(() => Find<EvolvableCardInfo>() != null && Find<CardEvolutionDisplay>().evolveDeckPanel.transform.childCount == 1));
		// While a card is evolving, it is kept off the inventory panel.
		Assert.DoesNotContain("Fog Hound", Names(Find<DeckBuilder>().characterInventoryPanel));
		Assert.True(RunUntil(() => Find<CardEvolutionDisplay>().evolveDeckPanel.GetComponentInChildren<EvolvableCardInfo>().evolvedTextPanel.activeSelf));

		// Opening a finished evolution saves isEvolving false, returns the card to the inventory
		// and shows a notification.
		Tap("EvolvableCardInfo", "OpenDetail");
		Assert.True(Saved("playerCards", "pc_rowan_7", r => !(bool)r["isEvolving"]));
		Assert.True(RunUntil(() => Names(Find<DeckBuilder>().characterInventoryPanel).Contains("Fog Hound")));
		Assert.Contains("notificationText: Card is ready to use", Show());
	}

	void OpenEvolve(string cardId)
	{
		OpenDetail(cardId);
		Tap("GetCard", "LoadEvolveScreen");
		// Waits until the evolve screen has listed at least one candidate.
		Assert.True(RunUntil(() => Find<EvolutionManager>() != null && Find<EvolutionManager>().evolveCardPanel.childCount > 0));
	}

	[Fact]
	public void EvolvingMergesTheDuplicateForSilverAndGoldFinishesIt()
	{
		OpenEvolve("pc_rowan_2");
		// Choosing this candidate shows the stage the card would reach, which is 2 here.
		Tap("EvolveCardInfo#3", "OnCardTapped");
		Assert.Contains("stageText: stage: <color=red>2</color>", Show());
		Tap("EvolutionManager", "ShowEvolveConfirmation");
		Assert.Contains("mainMessage: Do you want to evolve this card?", Show());
		Tap("EvolutionManager", "EvolveButton");
		Tap("ConfirmationManager", "DestroyPanel");

		// Evolving costs evolveCost silver and deletes the duplicate pc_rowan_7. pc_rowan_2 is
		// saved at stage 2, evolving and out of the deck, with its attack of 11 raised by the
		// truncated 11 * charEvolveRate.
		int cost = Values.evolveCost;
		Assert.True(Saved("player", "p_rowan", r => N(r["silver"]) == 3000 - cost));
		Assert.True(RunUntil(() => Row("playerCards", "pc_rowan_7") == null));
		Assert.True(Saved("playerCards", "pc_rowan_2", r => N(r["stage"]) == 2 && (bool)r["isEvolving"] && !(bool)r["inDeck"]
			&& N(r["attack"]) == 11 + (int)(11 * Values.charEvolveRate)));
		// About an hour is left: between 3590 and 3600, allowing ten seconds of slack.
		Assert.InRange(EvolutionManager.GetRemainingTime(Player.myCards.Cards["pc_rowan_2"], Player), 3590, 3600);

		Assert.True(RunUntil(() => Find<AnimatingCard>() != null));
		// Simulates the animated card touching the feeder card. The animation controller must then
		// be gone within RunUntil's limit of 10.
		Tap("AnimatingCard", "OnCollisionEnter2D", "feederCard");
		Assert.True(RunUntil(() => Find<EvolveAnimationController>() == null, 10));
		Assert.Contains("SelectACardText: <color=red>MERGED</color>", Show());

		// Finishing now costs evolveSpeedUpCosts[1] gold, clears isEvolving and removes the
		// countdown line.
		Tap("EvolutionManager", "EvolveNow");
		Assert.True(Saved("player", "p_rowan", r => N(r["gold"]) == 120 - Values.evolveSpeedUpCosts[1]));
		Assert.True(Saved("playerCards", "pc_rowan_2", r => !(bool)r["isEvolving"]));
		Assert.Contains("checkStatusText: Your Card Has Been Successfully Evolved   and Ready To Use", Show());
		Assert.DoesNotContain(Show(), l => l.StartsWith("hour:"));
	}

	[Fact]
	public void AnEvolutionThatRunsOutOnTheEvolveScreenIsFinished()
	{
		CardData card = Player.myDeck.Cards["pc_rowan_2"];
		card.isEvolving = true;
		// The evolution is dated runningTime seconds after server time, so it is still running
		// when the screen opens and the speed-up button shows.
		card.evolveDate = Player.serverDateTime.AddSeconds(ServerData.Instance.runningTime);
		OpenDetail("pc_rowan_2");
		Tap("GetCard", "LoadEvolveScreen");
		Assert.True(RunUntil(() => Find<EvolutionManager>() != null && Find<EvolutionManager>().cardData != null));
		Assert.True(Find<EvolutionManager>().speedUpButton.gameObject.activeSelf);
		// Jumping the clock one second past GetTimer lets the screen find the evolution over,
		// finish it and hide the speed-up button.
		EngineHost.FastForward(EvolutionManager.GetTimer(card) + 1);
		Assert.True(RunUntil(() => !card.isEvolving && !Find<EvolutionManager>().speedUpButton.gameObject.activeSelf));
	}

	[Fact]
	public void EvolvingIsRefusedWithoutADuplicateOrEnoughSilver()
	{
		OpenDetail("pc_rowan_5");
		Tap("GetCard", "LoadEvolveScreen");
		// pc_rowan_5 has no partner of the same type and stage, so the screen offers a spin, and
		// the wheel receives the card's meta id.
		Assert.True(RunUntil(() => Show().Contains("checkStatusText: You don't have any card of the same type or same stage. Spin for a chance to get an evolvable card")));
		Tap("EvolutionManager", "SpinButton");
		Assert.True(RunUntil(() => Application.loadedLevelName == "WheelOfFortune"));
		Assert.Equal("card_minion1", Player.wheelCardSelectedId);

		LoadScene("DeckBuilder");
		Assert.True(RunUntil(() => Find<DeckBuilder>().characterDeckPanel.childCount == 3));
		OpenEvolve("pc_rowan_2");
		// With silver one short of evolveCost, the confirmation is refused with a message. No
		// ConfirmationManager appears, and the duplicate pc_rowan_7 remains.
		Player.silver = Values.evolveCost - 1;
		Tap("EvolveCardInfo#3", "OnCardTapped");
		Tap("EvolutionManager", "ShowEvolveConfirmation");
		Assert.Contains("text: you need more", Show());
		Assert.Null(Find<ConfirmationManager>());
		Assert.True(Player.myCards.Cards.ContainsKey("pc_rowan_7"));
	}

	EnhancementManager OpenEnhance(string cardId)
	{
		OpenDetail(cardId);
		Tap("GetCard", "LoadEnhanceScreen");
		// Waits for three candidates, then runs 0.3 s more before the screen is used.
		Assert.True(RunUntil(() => Find<EnhancementManager>() != null && Find<EnhancementManager>().enhanceCardPanel.childCount == 3));
		EngineHost.RunFor(0.3f);
		return Find<EnhancementManager>();
	}

	static void Choose(EnhancementManager m, string cardId)
	{
		// Taps the candidate with this id. First throws if it is not listed.
		m.enhanceCardPanel.GetComponentsInChildren<EnhanceCardInfo>().First(c => c.cardData.cardDataObjectId == cardId).OnCardTapped();
	}

	[Fact]
	public void EnhancingSacrificesCardsForSilverAndRaisesTheLevelAndGoldSpeedsItUp()
	{
		EnhancementManager m = OpenEnhance("pc_rowan_5");
		Tap("EnhancementManager", "OnRightButtonClicked");
		// One press of the right button moves the candidate list to a third of its horizontal
		// scroll.
		Assert.Equal(1f / 3, m.enhanceCardPanel.parent.GetComponent<ScrollRect>().normalizedPosition.x, 3);
		Choose(m, "pc_rowan_7");
		Choose(m, "pc_rowan_2");
		// The cost is one enhanceCost per sacrificed card plus enhanceCostDelta times 2 and times
		// 3. The same total is shown and then spent.
		int cost = Values.enhanceCost + Values.enhanceCostDelta * 2 + Values.enhanceCost + Values.enhanceCostDelta * 3;
		Assert.Contains("enhanceCostText: " + cost, Show());
		Tap("EnhancementManager", "ShowEnhanceConfirmation");
		Tap("EnhancementManager", "EnhanceButton");
		Assert.True(Saved("player", "p_rowan", r => N(r["silver"]) == 3000 - cost));
		// The target reaches level 5, and each of the two sacrificed cards adds 1 attack and 2
		// defense. Both sacrificed cards are deleted.
		Assert.True(Saved("playerCards", "pc_rowan_5", r => N(r["level"]) == 5 && N(r["attack"]) == 8 + 1 + 1 && N(r["defense"]) == 18 + 2 + 2));
		Assert.True(RunUntil(() => Row("playerCards", "pc_rowan_7") == null && Row("playerCards", "pc_rowan_2") == null));
		Assert.True(RunUntil(() => Show().Contains("SelectACardText: <color=red>SACRIFICED</color>")));
		Assert.Contains(Show(), l => l.StartsWith("hour: 00:09:")); // the enhancement runs for Values.enhanceTimer (10 minutes)
		// The card keeps its start time: back on the screen, the timer runs on and no second enhancement is offered.
		Assert.True(Saved("playerCards", "pc_rowan_5", r => r["enhanceDate"] is Dictionary<string, object> d && DateTime.Parse((string)d["iso"]).ToUniversalTime() > DateTime.UtcNow.AddMinutes(-1)));
		LoadScene("DeckBuilder");
		// pc_rowan_2 was sacrificed from the deck, so only two characters remain.
		Assert.True(RunUntil(() => Deck != null && Deck.characterDeckPanel.childCount == 2));
		OpenDetail("pc_rowan_5");
		Tap("GetCard", "LoadEnhanceScreen");
		Assert.True(RunUntil(() => Show().Any(l => l.StartsWith("hour: 00:09:"))));
		// Back on the screen, the timer resumes near nine minutes and the candidate panel stays
		// hidden. Finishing now costs 50 gold.
		Assert.False(Find<EnhancementManager>().enhanceCardPanel.gameObject.activeSelf);
		Tap("EnhancementManager", "EnhanceNow");
		Assert.True(Saved("player", "p_rowan", r => N(r["gold"]) == 120 - 50));
		Assert.DoesNotContain(Show(), l => l.StartsWith("hour:"));
	}

	[Fact]
	public void EnhancingIsRefusedPastTheLevelCapOrWithoutSilver()
	{
		// One level below the cap of GetMaxCardLevel(1) allows a single choice. Tapping one card
		// more than the limit still leaves the count at the limit.
		Player.myDeck.Cards["pc_rowan_5"].level = Util.GetMaxCardLevel(1) - 1;
		EnhancementManager m = OpenEnhance("pc_rowan_5");
		Assert.Equal(1, m.chosenCardLimit);
		foreach (EnhanceCardInfo c in m.enhanceCardPanel.GetComponentsInChildren<EnhanceCardInfo>().Take(m.chosenCardLimit + 1)) c.OnCardTapped();
		Assert.Equal(m.chosenCardLimit, m.chosenCards.Count);

		// With 10 silver the confirmation is refused and the level stays unchanged.
		Player.silver = 10;
		Tap("EnhancementManager", "ShowEnhanceConfirmation");
		Assert.Contains("text: you need more", Show());
		Assert.Null(Find<ConfirmationManager>());
		Assert.Equal(Util.GetMaxCardLevel(1) - 1, Player.myDeck.Cards["pc_rowan_5"].level);
	}

	CardCollectionsManager OpenCollections()
	{
		LoadScene("CardCollections");
		Assert.True(RunUntil(() => Find<CardCollectionsManager>() != null && Find<CardCollectionsManager>().availablePanel.transform.childCount > 3));
		return Find<CardCollectionsManager>();
	}

	static string[] Collections(GameObject panel) { return panel.GetComponentsInChildren<CollectionDetail>(true).Select(c => c.name).ToArray(); }

	[Fact]
	public void CollectionsAreListedAsAvailableLockedClaimedAndLimited()
	{
		// Console output is captured while the screen builds and is restored in finally even if
		// the build fails. Any logged exception then fails the assertion.
		var log = new System.IO.StringWriter();
		System.IO.TextWriter was = Console.Out;
		Console.SetOut(log);
		CardCollectionsManager m;
		try { m = OpenCollections(); } finally { Console.SetOut(was); }
		Assert.DoesNotContain("Exception", log.ToString());
		// Three collections are available and a "2/4 collected" label shows. The Midnight Court is
		// locked by level 10 and season 2, Harvest Moon is limited with a countdown, and nothing
		// is claimed yet.
		Assert.Equal(new[] { "Elemental Arts", "Creatures of the Night", "Hunter's Kit" }, Collections(m.availablePanel));
		Assert.Contains("collectedText: 2/4 collected", Show());
		Tap("CardCollectionsManager", "GoToLocked");
		Assert.Equal(new[] { "The Midnight Court" }, Collections(m.lockedPanel));
		Assert.Contains("levelReqText: Required level <color=red>10</color> and season <color=red>2</color> to unlock this collection", Show());
		Tap("CardCollectionsManager", "GoToLimited");
		Assert.Equal(new[] { "Harvest Moon" }, Collections(m.limitedPanel));
		Assert.Contains(Show(), l => l.StartsWith("collectedText: expires in: 33"));
		Tap("CardCollectionsManager", "GoToClaimed");
		Assert.Empty(Collections(m.claimedPanel));
		// Switching to the claimed tab hides the limited panel.
		Assert.False(m.limitedPanel.activeInHierarchy);
	}

	[Fact]
	public void OnlyACompleteCollectionCanBeClaimed()
	{
		CardCollectionsManager m = OpenCollections();
		Tap("CardCollectionsManager", "GoToLimited");
		// After the tab switch the available panel is hidden, so it is searched with
		// includeInactive. Creatures of the Night is incomplete and cannot be claimed, while
		// Harvest Moon can.
		Assert.False(m.availablePanel.GetComponentsInChildren<CollectionDetail>(true).First(c => c.name == "Creatures of the Night").claimButton.interactable);
		Assert.True(m.limitedPanel.GetComponentsInChildren<CollectionDetail>(true).First(c => c.name == "Harvest Moon").claimButton.interactable);
	}

	[Fact]
	public void ACompletedCollectionIsClaimedForItsReward()
	{
		CardCollectionsManager m = OpenCollections();
		Tap("CardCollectionsManager", "GoToLimited");
		Tap("ClaimCollectionReward", "ClaimButton");
		// Claiming saves a playerCollections row linking coll_harvest to p_rowan and adds 500 to
		// the 3000 silver. It also grants a card_hero5 card and moves Harvest Moon to the claimed
		// tab with its button hidden.
		Assert.True(RunUntil(() => { lock (Server.Store) return Server.Store.ContainsKey("playerCollections") && Server.Store["playerCollections"].Any(r => Ptr(r["card_collectionId"]) == "coll_harvest" && Ptr(r["playerId"]) == "p_rowan"); }));
		Assert.True(Saved("player", "p_rowan", r => N(r["silver"]) == 3500));
		Assert.True(RunUntil(() => { lock (Server.Store) return Server.Store["playerCards"].Any(r => Ptr(r["playerId"]) == "p_rowan" && Ptr(r["cardsId"]) == "card_hero5"); }));
		Assert.Equal(new[] { "Harvest Moon" }, Collections(m.claimedPanel));
		Assert.False(m.claimedPanel.GetComponentsInChildren<CollectionDetail>(true).Single().claimButton.gameObject.activeSelf);
	}

	CardCollectionSubMenu OpenMissingCard(string cardMetaId)
	{
		EngineHost.RunFor(0.3f);
		// Only active CardInfo tiles are searched, so the available tab must be showing. 0.3 s is
		// run before the tap and again after the sub-menu appears.
		Find<CardCollectionsManager>().availablePanel.GetComponentsInChildren<CardInfo>().First(c => c.cardMetaID == cardMetaId).OpenCard();
		Assert.True(RunUntil(() => Find<CardCollectionSubMenu>() != null));
		EngineHost.RunFor(0.3f);
		return Find<CardCollectionSubMenu>();
	}

	[Fact]
	public void AMissingCardIsFoughtForInABattleForCards()
	{
		OpenCollections();
		OpenMissingCard("card_ability3");
		Tap("CardCollectionSubMenu", "OpenBattleForCards");
		// Opening the battle picks a victim holding the missing card and shows the yes button.
		// Validating it must load the Battle scene within RunUntil's limit of 20.
		Assert.True(RunUntil(() => Find<BattleForCardsPanel>() != null && Player.chosenVictim != null && Find<BattleForCardsPanel>().yesButton.gameObject.activeSelf));
		string victim = Player.chosenVictim.victimID;
		Assert.Equal("card_ability3", Player.chosenVictim.chosenCardMetaID);
		Find<BattleForCardsPanel>().ValidateBattle(Player.chosenVictim);
		Assert.True(RunUntil(() => Application.loadedLevelName == "Battle", 20));
		// One blood point spent (of five, refilled since the seed's four), the victim shielded.
		Assert.Equal(4, Player.bloodPoints_current);
		Assert.True(Saved("player", "p_rowan", r => N(r["bloodPointsCurrent"]) == 4));
		// The victim's row gains ShieldedUntil and becomes the PVP target, and a PVPHistory row
		// records the fight.
		Assert.True(Saved("player", victim, r => r.ContainsKey("ShieldedUntil")));
		Assert.Equal(victim, ServerData.Instance.pvpServerData.pvpOpponentData.targetObjectId);
		lock (Server.Store) Assert.Contains(Server.Store["PVPHistory"], r => Ptr(r["enemyId"]) == victim && Ptr(r["userId"]) == "p_rowan");
	}

	[Fact]
	public void AMissingCardIsViewedAndSpunForOnTheWheel()
	{
		OpenCollections();
		OpenMissingCard("card_beast2");
		Tap("CardCollectionSubMenu", "ViewDetailButton");
		// Viewing a card the player does not own shows its name but leaves cardDataInfo null.
		Assert.True(RunUntil(() => Show().Contains("cardName: Card Name: <color=red>Bone Raven</color>")));
		Assert.Null(Find<GetCard>().cardDataInfo);
		Tap("OpenCardDetail", "CloseButton");
		OpenMissingCard("card_beast2");
		// Spinning loads the wheel with this card's meta id selected.
		Tap("CardCollectionSubMenu", "SpinButton");
		Assert.True(RunUntil(() => Application.loadedLevelName == "WheelOfFortune"));
		Assert.Equal("card_beast2", Player.wheelCardSelectedId);
	}
}
