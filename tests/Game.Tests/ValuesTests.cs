/*
 * Checks Values' gate checks on the booted game: when server init counts as complete, what blocks
 * a battle and which message explains it, how the tutorial battle fills the deck, and collection
 * membership by player level. Message reads and destroys the shown generic message so that each
 * check starts with none on screen. AmplitudeLevelTests needs no booted game and restores the
 * static level it changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ValuesTests : BootedTest
{
	static string Message()
	{
		// Returns null when no message is shown. Otherwise it takes the text, destroys the message
		// and steps one frame so the deferred destroy completes before the next Find.
		GameObject shown = GameObject.Find("GenericMessage(Clone)");
		if (shown == null) return null;
		var msg = shown.GetComponent<GenericMsgScr>();
		string text = msg.messageText.text;
		Object.Destroy(msg.gameObject);
		EngineHost.Step();
		return text;
	}

	static CardData DeckCard(string metaId, string id)
	{
		var c = new CardData();
		// Builds a deck card from a loaded meta id, gives it a fixed object id and adds it to the
		// player's deck.
		c.assignDataToDeck(ServerData.Instance.cardsMetaList[metaId], Me);
		c.cardDataObjectId = id;
		Me.myDeck.addCard(c);
		return c;
	}

	[Fact]
	public void ServerInitIsCompleteOnceLoadedOrWhenOffline()
	{
		Assert.True(Values.serverInitComplete());
		SD.allStartupDataLoaded = false;
		// Init counts as complete when loading has finished or the game is offline. Clearing the
		// load flag makes it false until internetConnected is cleared too.
		Assert.False(Values.serverInitComplete());
		SD.internetConnected = false;
		Assert.True(Values.serverInitComplete());
	}

	[Fact]
	public void BattleNeedsEnoughCardsCharactersAndAnAvatar()
	{
		Assert.Equal(0, Me.myDeck.Count);
		Assert.False(Values.IsReadyForBattle());
		Assert.Contains("at least " + Values.minimumCardAllowedInBattle + " cards", Message());

		DeckCard("card_hero1", "h1");
		DeckCard("card_beast1", "h2");
		for (int i = 0; i < Values.minimumCardAllowedInBattle - 2; i++) DeckCard("card_ability1", "a" + i);
		// The deck now has the minimum card count, so the next failure is the character card
		// check.
		Assert.False(Values.IsReadyForBattle());
		Assert.Contains("at least " + Values.minimumCharCard + " character cards", Message());

		CardData minion = DeckCard("card_minion1", "h3");
		// Adding the minion card moves the failure on to the avatar check. Making that card the
		// avatar then makes the deck ready.
		Assert.False(Values.IsReadyForBattle());
		Assert.Contains("avatar card", Message());

		Me.avatarCardID = minion.cardDataObjectId;
		Assert.True(Values.IsReadyForBattle());
		Assert.Null(Message());

		// The dialog's button takes the player to the deck builder.
		Me.myDeck.Clear();
		Assert.False(Values.IsReadyForBattle());
		// The message left by the failed check has a button that loads DeckBuilder.
		GameObject.Find("GenericMessage(Clone)").GetComponent<GenericMsgScr>().button.onClick.Invoke();
		Assert.True(RunUntil(() => Application.loadedLevelName == "DeckBuilder"));
	}

	[Fact]
	public void TutorialBattleFillsTheDeckAndPicksACharacterAvatar()
	{
		int owned = Me.myCards.Count;
		// In the t_pvpAttacked tutorial mode the check moves minimumCardAllowedInBattle owned
		// cards into the deck and picks a character-type avatar. It then saves the avatar and each
		// card's inDeck flag to the server.
		Me.tutorialMode = Me.t_pvpAttacked;
		Assert.True(Values.IsReadyForBattle());
		Assert.Null(Message());
		Assert.Equal(Values.minimumCardAllowedInBattle, Me.myDeck.Count);
		Assert.Equal(owned - Values.minimumCardAllowedInBattle, Me.myCards.Count);
		CardData avatar = Me.getAvatar();
		Assert.Contains(avatar.cardMeta.type, new[] { Values.c_character, Values.c_charCreature, Values.c_charMinions });
		Assert.True(Saved("player", Me.playerObjectId, r => r.ContainsKey("avatarCardId")));
		foreach (CardData c in Me.myDeck.Cards.Values.ToList())
			Assert.True(Saved("playerCards", c.cardDataObjectId, r => (bool)r["inDeck"]));
	}

	[Fact]
	public void CollectionMembershipFollowsTheCollectionsOpenAtThePlayersLevel()
	{
		var court = SD.all_collections.cardCollections.First(c => c.objectID == "coll_court");
		// card_hero4 counts only after coll_court unlocks, which happens once the player reaches
		// its unlockLevel. card_beast1 counts from the start and card_hero2 does not.
		Assert.False(Values.IsBelongingToCollections(new CardData { cardMetaId = "card_hero4" }));
		Assert.False(court.CheckUnlockStatus());
		Assert.True(Values.IsBelongingToCollections(new CardData { cardMetaId = "card_beast1" }));
		Assert.False(Values.IsBelongingToCollections(new CardData { cardMetaId = "card_hero2" }));
		Me.level = court.unlockLevel;
		Assert.True(court.CheckUnlockStatus());
		Assert.True(Values.IsBelongingToCollections(new CardData { cardMetaId = "card_hero4" }));
	}
}

public class AmplitudeLevelTests
{
	[Fact]
	public void EventsPassByTheirLevelTier()
	{
		// Keeps the static level so that the finally block can restore it for other tests.
		int level = Values.amplitudeLevel;
		Values.InitAmplitudeEvents();
		try
		{
			var sent = new List<bool>();
			foreach (int l in new[] { 0, 1, 2, 3 })
			{
				Values.amplitudeLevel = l;
				sent.Add(Values.IsAllowedToSendToAmplitude(Values.al_quest));
				sent.Add(Values.IsAllowedToSendToAmplitude(Values.al_evolve));
				sent.Add(Values.IsAllowedToSendToAmplitude(Values.al_goldSpent));
			}
			// Read the list in threes for levels 0 to 3: level 0 lets nothing through, quest
			// passes from level 1, goldSpent from level 2, and evolve only at level 3.
			Assert.Equal(new[] { false, false, false, true, false, false, true, true, false, true, true, true }, sent);
		}
		finally { Values.amplitudeLevel = level; }
	}
}
