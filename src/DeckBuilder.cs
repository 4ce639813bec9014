using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The My Cards screen. Each tab has a deck panel (top) and an inventory panel (bottom, the ones
/// TabSelecting swaps in); a card is dragged from one to the other to move it in or out of the deck.
/// Also sells selected cards and buys inventory slots.
/// </summary>
public class DeckBuilder : MonoBehaviour {

	public static bool goToArtifactsTab;
	public static bool isRefillTutorialOn;
	public static bool isTutorialModeOn;
	// Counted up by CardMeta.loadImageToSprite as each image is done, so a batch can wait for it.
	public static int totalLoaded;

	public Transform characterDeckPanel, characterInventoryPanel;
	public Transform abilitiesDeckPanel, abilitiesInventoryPanel;
	public Transform artifactsDeckPanel, artifactsInventoryPanel;
	public GameObject cardPrefab;
	public Canvas canvas;
	public TopBar_Canvas topBar;
	public Text inventoryText;
	public GameObject sellPanel;

	public bool isInSellMode;
	public List<CardMover> listOfSelectedCards = new List<CardMover>();

	// Cards whose image is still to be loaded, per tab; a tab's images load when it is shown.
	List<CardMover> charactersToLoad = new List<CardMover>();
	List<CardMover> abilitiesToLoad = new List<CardMover>();
	List<CardMover> artifactsToLoad = new List<CardMover>();
	bool isLoading;

	PlayerData player;
	TabSelecting tabs;
	MyCardTutorial tutorial;
	CardEvolutionDisplay cardEvoDisplay;
	GameSound sounds;

	void Start () {
		tabs = GetComponent<TabSelecting>();
		tutorial = GetComponent<MyCardTutorial>();
		cardEvoDisplay = GetComponent<CardEvolutionDisplay>();
		sellPanel.SetActive(false);

		if (GameObject.Find("musicObj") != null) {
			GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.newMusic);
		}
		if (GameObject.Find("soundObj") != null) {
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
		StartCoroutine(InitData());
	}

	IEnumerator InitData () {
		while (!Values.serverInitComplete()) {
			yield return null;
		}
		player = ServerData.Instance.my_player;
		isTutorialModeOn = player.getTutorialState() == player.t_myCards;
		isRefillTutorialOn = false;
		tutorial.enabled = false;

		// Evolving cards sit in CardEvolutionDisplay's strip instead, until they are collected.
		foreach (CardData card in player.myDeck.Cards.Values) {
			CreateCard(card);
		}
		foreach (CardData card in player.myCards.Cards.Values) {
			if (!card.isEvolving) {
				CreateCard(card);
			}
		}
		UpdateInventoryText();

		if (goToArtifactsTab) {
			goToArtifactsTab = false;
			tabs.ArtifactsTab();
			if (!player.refillTutDone && FindEmptyArtifact() != null) {
				isRefillTutorialOn = true;
				tutorial.enabled = true;
				tutorial.ShowArtifactTabTutorial();
			}
		} else {
			if (isTutorialModeOn) {
				tutorial.enabled = true;
				tutorial.ShowCharacterTabTutorial();
			}
			LoadCharactersImages();
		}
	}

	/// <summary>
	/// Adds a tile for the card to its tab's deck or inventory panel and queues its image.
	/// </summary>
	void CreateCard (CardData card) {
		GameObject cardObj = Instantiate(cardPrefab) as GameObject;
		cardObj.transform.SetParent(card.inDeck ? DeckPanel(card) : InventoryPanel(card), false);
		CardMover mover = cardObj.GetComponent<CardMover>();
		mover.InitCard(card);

		TabList(card).Add(mover);
	}

	/// <summary>
	/// A card that joins the screen later (a collected evolution) loads its image at once.
	/// </summary>
	public void AddCard (CardData card) {
		CreateCard(card);
		StartCoroutine(LoadImages(TabList(card)));
	}

	Transform DeckPanel (CardData card) {
		int type = card.cardMeta.type;
		return type == 2 ? abilitiesDeckPanel : type == 3 ? artifactsDeckPanel : characterDeckPanel;
	}

	Transform InventoryPanel (CardData card) {
		int type = card.cardMeta.type;
		return type == 2 ? abilitiesInventoryPanel : type == 3 ? artifactsInventoryPanel : characterInventoryPanel;
	}

	List<CardMover> TabList (CardData card) {
		int type = card.cardMeta.type;
		return type == 2 ? abilitiesToLoad : type == 3 ? artifactsToLoad : charactersToLoad;
	}

	public void LoadCharactersImages () {
		StartCoroutine(LoadImages(charactersToLoad));
	}

	public void LoadAbilitiesImages () {
		StartCoroutine(LoadImages(abilitiesToLoad));
	}

	public void LoadArtifactImages () {
		StartCoroutine(LoadImages(artifactsToLoad));
	}

	/// <summary>
	/// Loads the queued images five at a time, waiting for each batch to report back through
	/// totalLoaded. Only one pass runs at once; a tab pressed meanwhile waits its turn.
	/// </summary>
	IEnumerator LoadImages (List<CardMover> cards) {
		while (isLoading) {
			yield return null;
		}
		isLoading = true;
		while (cards.Count > 0) {
			int amount = Mathf.Min(cards.Count, 5);
			totalLoaded = 0;
			for (int i = 0; i < amount; i++) {
				CardMover card = cards[0];
				cards.RemoveAt(0);
				card.cardData.cardMeta.loadImageToSprite(null, card.GetComponent<Image>(), card.cardData.stage - 1);
			}
			while (totalLoaded < amount) {
				yield return null;
			}
		}
		isLoading = false;
	}

	/// <summary>
	/// Drops a card whose tile is about to go (sold) from every image queue.
	/// </summary>
	public void RemoveAllImagesToLoad (string cardDataObjectId) {
		charactersToLoad.RemoveAll(c => c.cardData.cardDataObjectId == cardDataObjectId);
		abilitiesToLoad.RemoveAll(c => c.cardData.cardDataObjectId == cardDataObjectId);
		artifactsToLoad.RemoveAll(c => c.cardData.cardDataObjectId == cardDataObjectId);
	}

	/// <summary>
	/// Called by a dragged card for what it was dropped on; true when that is the deck or the
	/// inventory panel of the card's tab (or a card inside one).
	/// </summary>
	public bool DropCard (CardMover card, Transform target) {
		for (; target != null; target = target.parent) {
			if (target == DeckPanel(card.cardData)) {
				MoveToDeck(card);
				return true;
			}
			if (target == InventoryPanel(card.cardData)) {
				MoveToInventory(card);
				return true;
			}
		}
		return false;
	}

	public void MoveToDeck (CardMover card) {
		CardData data = card.cardData;
		if (data.inDeck) {
			return;
		}
		data.addToDeck("Deck 1");
		player.myCards.RemoveCardFromDeck(data);
		player.myDeck.addCard(data);
		data.saveToServerObject(player.myDeck);
		Util.LogEvents(Values.al_cardIntoDeck);
		card.transform.SetParent(DeckPanel(data), false);
		if (sounds) { sounds.PlayButtonSound(); }
	}

	/// <summary>
	/// The avatar card has to stay in the deck: battles look for it there.
	/// </summary>
	public void MoveToInventory (CardMover card) {
		CardData data = card.cardData;
		if (!data.inDeck) {
			return;
		}
		if (data.cardDataObjectId == player.avatarCardID) {
			cardEvoDisplay.OpenNotification("Your avatar card has to stay in your deck");
			return;
		}
		card.RemoveCardFromDeck(data);
		card.transform.SetParent(InventoryPanel(data), false);
		if (sounds) { sounds.PlayButtonSound(); }
	}

	/// <summary>
	/// A tapped card: its details open, or in sell mode it is selected.
	/// </summary>
	public void OpenCard (CardMover card) {
		if (isInSellMode) {
			SelectCard(card);
			return;
		}
		// Opening a new card marks it as seen.
		CardData data = card.cardData;
		if (data.isNew) {
			data.isNew = false;
			data.saveToServerObject();
			player.newCards.Remove(data);
		}
		OpenCardDetail.cardMetaObjectID = data.cardMetaId;
		OpenCardDetail.cardDataObjectID = data.cardDataObjectId;
		GetComponent<OpenCardDetail>().OpenCardDetailPanel(card, null);
	}

	public CardMover FindEmptyArtifact () {
		foreach (Transform panel in new Transform[] { artifactsDeckPanel, artifactsInventoryPanel }) {
			foreach (CardMover card in panel.GetComponentsInChildren<CardMover>(true)) {
				if (card.cardData.numConsumable <= 0) {
					return card;
				}
			}
		}
		return null;
	}

	public void UpdateInventoryText () {
		inventoryText.text = player.GetCardTotal() + "/" + player.inventorySlot;
	}

	#region SELL
	/// <summary>
	/// In sell mode a tap on a card selects it instead of opening its details.
	/// </summary>
	public void ToggleSellMode () {
		if (sounds) { sounds.PlayButtonSound(); }
		isInSellMode = !isInSellMode;
		sellPanel.SetActive(isInSellMode);
		if (!isInSellMode) {
			foreach (CardMover card in listOfSelectedCards) {
				card.SetSelected(false);
			}
			listOfSelectedCards.Clear();
		}
	}

	public void SelectCard (CardMover card) {
		if (!isInSellMode) {
			return;
		}
		if (listOfSelectedCards.Contains(card)) {
			listOfSelectedCards.Remove(card);
			card.SetSelected(false);
		} else if (card.cardData.cardDataObjectId == player.avatarCardID) {
			cardEvoDisplay.OpenNotification("You cannot sell your avatar card!");
		} else {
			listOfSelectedCards.Add(card);
			card.SetSelected(true);
		}
	}

	public void ShowSellConfirmation () {
		if (listOfSelectedCards.Count == 0 || !ServerData.Instance.CheckInternetConnected(true, null)) {
			return;
		}
		int total = 0;
		string message = "Are you sure you want to sell " + listOfSelectedCards.Count + " card(s)?";
		foreach (CardMover card in listOfSelectedCards) {
			total += Util.GetSilverValue(card.cardData.cardMeta.rarity);
			if (Values.IsBelongingToCollections(card.cardData)) {
				message = "<color=red>" + card.cardData.cardMeta.name + "</color> belongs to a collection. Do you still want to sell the selected card(s)?";
			}
		}
		NewConfirmation().Init(message, SellSelected, "silver", total);
	}

	/// <summary>
	/// Sells every selected card the way GetCard.SellACard sells one: deleted from the deck or the
	/// inventory, its silver value added and the player saved.
	/// </summary>
	public void SellSelected () {
		if (listOfSelectedCards.Count == 0 || !ServerData.Instance.CheckInternetConnected(true, null)) {
			return;
		}
		int total = 0;
		foreach (CardMover card in listOfSelectedCards) {
			CardData data = card.cardData;
			Dictionary<string, object> sold = new Dictionary<string, object>();
			sold.Add("cardID", data.cardMetaId);
			Util.LogEvents(Values.al_sellACard, sold);

			if (player.myCards.Cards.ContainsKey(data.cardDataObjectId)) {
				player.myCards.deleteCard(data);
			} else if (player.myDeck.Cards.ContainsKey(data.cardDataObjectId)) {
				player.myDeck.deleteCard(data);
			}
			total += Util.GetSilverValue(data.cardMeta.rarity);
			RemoveAllImagesToLoad(data.cardDataObjectId);
			Destroy(card.gameObject);
		}
		listOfSelectedCards.Clear();

		player.silver = player.silver + total;
		player.savePlayer();
		Dictionary<string, object> earned = new Dictionary<string, object>();
		earned.Add("location", "Sell Card");
		earned.Add("amount", total);
		Util.LogEvents(Values.al_silverEarned, earned);

		topBar.ChangeSilver();
		UpdateInventoryText();
		ToggleSellMode();
	}
	#endregion

	#region INVENTORY
	public void ShowExpandConfirmation () {
		if (player.gold < Values.slotCost) {
			NewConfirmation().Init(string.Empty, null, "gold", Values.slotCost);
		} else {
			NewConfirmation().Init("Do you want to add " + Values.additionalSlot + " slots to your inventory?", ExpandInventory, "gold", Values.slotCost);
		}
	}

	/// <summary>
	/// Buys Values.additionalSlot more inventory slots for Values.slotCost gold, up to
	/// Values.maximumAllowedInventory when that is set.
	/// </summary>
	public void ExpandInventory () {
		if (player.gold < Values.slotCost) {
			// With no action the panel says "You don't have enough gold. Go to Store to purchase".
			NewConfirmation().Init(string.Empty, null, "gold", Values.slotCost);
			return;
		}
		if (Values.maximumAllowedInventory > 0 && player.inventorySlot + Values.additionalSlot > Values.maximumAllowedInventory) {
			cardEvoDisplay.OpenNotification("Your inventory cannot get any bigger");
			return;
		}
		player.inventorySlot += Values.additionalSlot;
		player.SubtractGold(Values.slotCost);
		topBar.ChangeGold();
		Util.LogEvents(Values.al_expandInventory);
		Dictionary<string, object> spent = new Dictionary<string, object>();
		spent.Add("location", Values.al_expandInventory);
		spent.Add("amount", Values.slotCost);
		Util.LogEvents(Values.al_goldSpent, spent);
		UpdateInventoryText();
	}
	#endregion

	ConfirmationManager NewConfirmation () {
		GameObject confPanel = Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel")) as GameObject;
		confPanel.transform.SetParent(canvas.transform, false);
		return confPanel.GetComponent<ConfirmationManager>();
	}
}
