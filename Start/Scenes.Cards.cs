// The start's scene table: the scenes of My Cards, evolve, enhance and collections.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Cards = new Dictionary<string, Obj[]>
	{
		{"DeckBuilder", new[]{ O("Script", typeof(DeckBuilder), typeof(TabSelecting), typeof(MyCardTutorial), typeof(OpenCardDetail), typeof(CardEvolutionDisplay), typeof(EnhanceStatusDisplay), typeof(DeckSorting))
			.Ref("characterPanels", "Character PanelDeck", "Character Scroll Panel").Ref("abilitiesPanels", "Abilities PanelDeck", "Abilities Scroll Panel").Ref("artifactsPanels", "Artifacts PanelDeck", "Artifacts Scroll Panel")
			.Ref("characterDeckPanel", "Character PanelDeck").Ref("characterInventoryPanel", "Character Scroll Panel").Ref("abilitiesDeckPanel", "Abilities PanelDeck")
			.Ref("abilitiesInventoryPanel", "Abilities Scroll Panel").Ref("artifactsDeckPanel", "Artifacts PanelDeck").Ref("artifactsInventoryPanel", "Artifacts Scroll Panel").Ref("evolveDeckPanel", "Evolving Deck Panel"),
			// The tile templates stay in an inactive holder.
			O("Canvas", new[]{ O("templates", new[]{ O("cardPrefab", new[]{ O("attack", typeof(Text)), O("health", typeof(Text)), O("selectedMark") }, typeof(Image), typeof(Button), typeof(CardMover)),
			// An evolving card: the countdown sits in a panel that hides when it ends, which shows the "evolved" panel.
			O("evolvableCardPrefab", new[]{ O("timer", new[]{ O("hourText", typeof(Text)) }), O("evolvedTextPanel").Off(), O("attack", new[]{ O("value", typeof(Text)) }),
				O("health", new[]{ O("value", typeof(Text)) }), O("symbol", typeof(Image)) }, typeof(Image), typeof(EvolvableCardInfo)) }).Off(), O("topScrollPanel", new[]{ O("Character PanelDeck"), O("Abilities PanelDeck").Off(), O("Artifacts PanelDeck").Off() }, typeof(ScrollRect)),
				O("botScrollPanel", new[]{ O("Character Scroll Panel"), O("Abilities Scroll Panel").Off(), O("Artifacts Scroll Panel").Off() }, typeof(ScrollRect)), O("Evolving Deck Panel"), O("heartIcon"), O("notificationPanel", new[]{ O("notificationText", typeof(Text)) }).Off(), O("attackIcon").Off(), Help("Canvas") }, typeof(Canvas)), TopBar() }},
		{"CardCollections", new[]{ O("Script", typeof(CardCollectionsManager), typeof(CardCollectionTutorial), typeof(OpenCardDetail)).Ref("openedCard"),
			O("Canvas", new[]{ O("Background"), Tab("availablePanel"), Tab("lockedPanel"), Tab("claimedPanel"), Tab("limitedPanel") }, typeof(Canvas)), TopBar() }},
		{"EvolveScreen", new[]{ O("Script", CardSlots("evolveCardInfo", "evolvingCardInfo", typeof(EvolveCardInfo)), typeof(EvolutionManager), typeof(EvolutionTutorial)), TopBar() }},
		// The tutorial starts first, as it finds its manager in Start and the manager then disables it.
		// The speed-up button's label holds its gold price; the arrows scroll the card row's ScrollRect.
		{"EnhanceScreen", new[]{ O("Script", CardSlots("enhanceCardInfo", "enhancingCardInfo", typeof(EnhanceCardInfo)).Concat(new[]{ O("enhanceAnimation", typeof(EnhanceAnimationController)).List("stackOfCards", 2).Off(),
			O("speedUpButton", new[]{ O("goldCostText", typeof(Text)).Says("50") }, typeof(Image), typeof(Button)), O("enhanceScroll", new[]{ O("enhanceCardPanel") }, typeof(ScrollRect)) }).ToArray(),
			typeof(EnhancementTutorial), typeof(EnhancementManager)), TopBar() }},
	};

	// Prefab contents for these scenes (see Prefabs).
	static readonly Dictionary<string, Obj> CardPrefabs = new Dictionary<string, Obj>
	{
		// The evolve animation: two cards pushed into each other; with no physics the collision is a typed tap of AnimatingCard.OnCollisionEnter2D.
		{"Prefabs/EvolveScreen/EvolveAnimationCamera", O("EvolveAnimationCamera", new[]{ AnimCard("mainCard"), AnimCard("feederCard") }, typeof(EvolveAnimationController)).Ref("mainCardImg", "mainCard").Ref("feederImg", "feederCard")},
		// A collection: five card slots (a card's slot index picks its submenu position), the reward card inside the claim button (whose image shows claimable or not).
		{"Prefabs/CardCollections/Collection Panel (New)", O("Collection Panel (New)", new[]{ O("cardPanel", Slots("slot", i => new[]{ O("card", typeof(Image), typeof(Button), typeof(CardInfo)).Ref("subMenuPanel", "subMenuPanel") }), typeof(HorizontalLayoutGroup)),
			O("subMenuPanel", Slots("position", i => new Obj[0], typeof(CanvasGroup))), O("claimButton", new[]{ O("rewardCard", typeof(Image), typeof(Button), typeof(CardInfo)) }, typeof(Image), typeof(Button), typeof(ClaimCollectionReward)) }, typeof(CollectionDetail))
			.Ref("cardPanel", "cardPanel").Ref("subMenuPanel", "subMenuPanel").Ref("claimButton", "claimButton").Ref("buttonImage", "claimButton").Ref("rewardCard", "claimButton/rewardCard")
			.Ref("cards", Enumerable.Range(0, 5).Select(i => "cardPanel/slot" + i + "/card").ToArray())},
		// A card offered for sacrifice; its texts are filled before it wakes (the row is hidden while an enhancement runs).
		{"Prefabs/EnhanceScreen/Enhanceable Card (New)", O("Enhanceable Card (New)", new[]{ O("attackText", typeof(Text)), O("defenseText", typeof(Text)), O("levelText", typeof(Text)) },
			typeof(Image), typeof(Button), typeof(EnhanceCardInfo)).Ref("attackText", "attackText").Ref("defenseText", "defenseText").Ref("levelText", "levelText")},
	};

	static Obj AnimCard(string name) { return O(name, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(AnimatingCard)); }
	static Obj[] Slots(string name, Func<int, Obj[]> inside, params Type[] types) { return Enumerable.Range(0, 5).Select(i => O(name + i, inside(i), types)).ToArray(); }
	// A collections tab: its panel (with the Load More row) inside its own scroll view.
	static Obj Tab(string panel) { return O(panel + "Scroll", new[]{ O(panel, new[]{ O("Load More Panel", new[]{ O("loadMoreButton", typeof(Button)) }) }) }, typeof(ScrollRect)); }
}
