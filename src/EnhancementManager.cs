/*
 * Runs a card enhancement screen where one target card gains attack, defense and levels by
 * sacrificing other cards for silver, then waits out a timer. Start sizes the card slots from the
 * screen aspect ratio and launches InitData, which waits for server data, resolves the target card
 * from the static cardDataID, and lists and spawns the cards that may be sacrificed. Every frame,
 * Update syncs buttons and status text with chosenCards and the card's isEnhancing flag.
 * UpdateStats previews stats and cost as cards are chosen. EnhanceButton charges silver, applies
 * the boost, starts the countdown and overlay animation, and deletes the sacrificed cards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class EnhancementManager : MonoBehaviour
{
    /// <summary>
    /// Lets the enhancing-state setup in Update run only on its first pass, so that block starts
    /// only one countdown coroutine per manager.
    /// </summary>
    private bool runOnce = true;
    public CardData cardData;
    public CardMeta cardMeta;
    public Transform enhanceCardPanel;
    public GameObject enhanceLoadingCard;
    public Canvas canvas;
    public Camera mainCamera;

    private PlayerData player;

    public Button leftArrowButton;
    public Button rightArrowButton;

    public Text cardNameText;
    public Text attackText;
    public Text levelText;
    public Text defenseText;
    public Text stageText;
    public Text rarityText;
    public Text selectCardText;
    public Text checkStatusText;
    public Text goldCostText;
    public Button enhanceButton;
    public Button speedUpButton;
    public Button spinButton;

    public GameObject timePanel;
    public Text hour;
    public Text timerText;
    public Image layoverScreen;
    public EnhanceCardInfo enhanceCardInfo;
    public EnhanceCardInfo enhancingCardInfo;
    public GameObject SelectACardText;

    public GameObject card2Panel;
    public GameObject card1Panel;
	public TopBar_Canvas topBar;

    /// <summary>
    /// Static selection state for the screen, cleared at the end of PlayEnhanceAnimation.
    /// </summary>
    public static CardData selectedCardData;
    public static bool isDraggingCard;
    /// <summary>
    /// PlayEnhanceAnimation polls this until it becomes true, then resets it to false so the next
    /// enhancement waits again.
    /// </summary>
    public static bool doneAnimating;

    /// <summary>
    /// Keeps Update idle until InitData has copied the player and metadata from ServerData.
    /// </summary>
    private bool doneLoading;
    public List<CardData> enhanceableCards = new List<CardData>();
    Dictionary<string, CardMeta> cardsMetaList = new Dictionary<string, CardMeta>();
    /// <summary>
    /// Id of the target card, set in Start from PlayerPrefs; GetEnhanceableCards compares against
    /// it so the target never lists itself as a sacrifice.
    /// </summary>
    public static string cardDataID;

    private int orgAttack;
    private int orgDefense;
    private int orgStage;

    public RectTransform notEnoughPanel;
    public GameObject enhanceAnimation;

    /// <summary>
    /// Reference values for Start's slot sizing: the height shrinks by 11 units for every 0.1 of
    /// aspect ratio above baseRatio.
    /// </summary>
    private float screenRatio;
    private float baseRatio = 1.33f;
    private float baseWidth = 180;
    private float baseHeight = 220;
    /// <summary>
    /// Stats captured in EnhanceButton before EnhanceCard overwrites them.
    /// </summary>
    public int oldAttack;
    public int oldDefense;
    public LayoutElement card1LE;
    public LayoutElement card2LE;
    public LayoutElement selectCardLE;

    public bool isTutorialModeOn = false;

    /// <summary>
    /// Set in ShowEnhanceConfirmation when an avatar card is among the sacrifices; EnhanceButton
    /// makes it the new avatar.
    /// </summary>
    private CardData strongestCard;

    public EnhancementTutorial tutorial;
    
    public static GameObject selectedCard = null;

    /// <summary>
    /// The cards picked for sacrifice. They drive the stat preview, the cost, the enhance button
    /// state and the quest count, and are cleared when the animation finishes.
    /// </summary>
    public List<GameObject> chosenCardObjs = new List<GameObject>();
    public List<CardData> chosenCards = new List<CardData>();
    private int enhanceCost;
    public Text enhanceCostText;
    public Text totalSelectedCardsText;
    /// <summary>
    /// Set in InitData to the stage's max level minus the current level. Each chosen card adds one
    /// level, so this bounds how many cards fit.
    /// </summary>
    public int chosenCardLimit;

    public List<EnhanceCardInfo> stackOfCards;

    /// <summary>
    /// True when a chosen card is the player's avatar. ShowEnhanceConfirmation recomputes it each
    /// time, and EnhanceButton reads it.
    /// </summary>
    private bool isAvatar;

    private void Start()
    {
        // A saved id is used when present and non-empty. Otherwise one of two fixed ids is used,
        // depending on whether the key exists.
        if (PlayerPrefs.HasKey("CardDataID"))
        {
            if (PlayerPrefs.GetString("CardDataID") != string.Empty)
                cardDataID = PlayerPrefs.GetString("CardDataID");
            else
                cardDataID = "buud2ZvvHH";
        }
        else
            cardDataID = "Gz0kYNGfMq";

        // Example: 1920x1080 gives a ratio of about 1.778, so height is 220 - (0.448 / 0.1 * 11) ≈
        // 170.7 and width is 0.75 of that ≈ 128. At a ratio of exactly 1.33 the height stays 220.
        // Narrower screens make the slots taller.
        screenRatio = (float)Screen.width / (float)Screen.height;

        float height = (baseHeight - ((screenRatio - baseRatio) / 0.1f * 11f));
        float width = 0.75f * height;

        card1LE.minHeight = height;
        card1LE.minWidth = width;
        card1LE.preferredWidth = width;
        card1LE.preferredHeight = height;

        card2LE.minHeight = height;
        card2LE.minWidth = width;
        card2LE.preferredWidth = width;
        card2LE.preferredHeight = height;

        // Every slot in the stack gets the same size as the two main card slots, so they line up.
        foreach(EnhanceCardInfo card in stackOfCards)
        {
            card.GetComponent<LayoutElement>().minHeight = height;
            card.GetComponent<LayoutElement>().minWidth = width;
            card.GetComponent<LayoutElement>().preferredHeight = height;
            card.GetComponent<LayoutElement>().preferredWidth = width;
        }

        selectCardLE.minHeight = height;
        selectCardLE.minWidth = width;
        selectCardLE.preferredWidth = width;
        selectCardLE.preferredHeight = height;

        // Hidden until Update sees an enhancing card whose hour text is visible.
        speedUpButton.gameObject.SetActive(false);

        // The tutorial starts disabled; InitData re-enables it only for players who haven't
        // finished it and who have something to sacrifice.
        tutorial = gameObject.GetComponent<EnhancementTutorial>();
        tutorial.enabled = false;

		if (GameObject.Find ("musicObj") != null) 
		{
            GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.newMusic);
		}

        // The data setup is a coroutine because it must wait for server initialisation.
        StartCoroutine(InitData());
    }

    private void Update()
    {
        // Nothing runs until InitData finishes, because player and cardData are unset before then.
        if (doneLoading)
        {
            // Enhancing needs at least one sacrifice, so zero chosen cards disables the button.
            if (chosenCards.Count <= 0)
                enhanceButton.interactable = false;
            else
                enhanceButton.interactable = true;

            if (cardData != null)
            {
                // While the card is enhancing, the speed-up button shows only while the hour
                // countdown is visible. Once that text is hidden, the success message appears
                // unless the fade overlay is still up.
                if (cardData.isEnhancing)
                {
                    if (hour.gameObject.activeInHierarchy)
                    {
                        speedUpButton.gameObject.SetActive(true);
                        speedUpButton.interactable = true;
                        checkStatusText.gameObject.SetActive(false);
                    }
                    else
                    {
                        speedUpButton.gameObject.SetActive(false);
                        speedUpButton.interactable = false;

                        if (!layoverScreen.gameObject.activeInHierarchy)
                        {
                            checkStatusText.gameObject.SetActive(true);
                            checkStatusText.text = "Your Card is successfully enhanced\n and ready to use";
                        }
                        else
                        {
                            checkStatusText.gameObject.SetActive(false);
                        }
                    }

                    // On the first enhancing frame, a second countdown starts on timerText from
                    // the server-based remaining time, and the sacrifice slot is labelled as
                    // sacrificed.
                    if (runOnce)
                    {
                        runOnce = false;
                        selectCardText.gameObject.SetActive(false);
                        timerText.gameObject.transform.parent.gameObject.SetActive(true);
                        StartCoroutine(EnhanceCountDown(EnhancementManager.GetRemainingTime (cardData, ServerData.Instance.my_player), timerText, cardData));
                        checkStatusText.gameObject.SetActive(false);

                        SelectACardText.GetComponent<Text>().text = "<color=red>SACRIFICED</color>";
                        enhanceButton.interactable = false;
                    }
                }
                else
                {
                    speedUpButton.gameObject.SetActive(false);
                    speedUpButton.interactable = false;
                    timerText.gameObject.transform.parent.gameObject.SetActive(false);
                    selectCardText.gameObject.SetActive(false);
                }
            }
        }
    }

    private IEnumerator InitData()
    {
        // Yields a frame at a time until the server data is ready; player and cardsMetaList are
        // read only after this.
        while (!Values.serverInitComplete())
        {
            yield return null;
        }

        this.player = ServerData.Instance.my_player;
        this.cardsMetaList = ServerData.Instance.cardsMetaList;
        this.doneLoading = true;

        // The order matters: the metadata lookup needs cardData, the detail fill needs both, and
        // the candidate list needs cardMeta.type. Every later step assumes cardDataID matched a
        // card.
        GetCardData();
        GetCardMeta();
        FillInCardDetail();
        enhanceableCards = GetEnhanceableCards();
        GenerateEnhanceableCards(enhanceableCards);
        // Starting cost is one card's cost at the current level; UpdateStats replaces it once
        // cards are chosen.
        enhanceCost = GetEnhanceCost(cardData.level);
        enhanceCostText.text = enhanceCost.ToString();
        // Example: if Util.GetMaxCardLevel returns 10 for the card's stage and the card is level
        // 7, the limit is 3.
        chosenCardLimit = Util.GetMaxCardLevel(cardData.stage) - cardData.level;

        // A card already enhancing resumes its countdown on the hour text from the remaining
        // server time, and the picker stays hidden.
        if (cardData.isEnhancing)
        {
            timePanel.SetActive(true);
            StartCoroutine(EnhanceCountDown(EnhancementManager.GetRemainingTime (cardData, player), hour, cardData));
            enhanceCardPanel.gameObject.SetActive(false);
        }
        else
        {
            // With no candidates, the picker is hidden and the status text and spin button point
            // the player to getting more cards.
            if (enhanceableCards.Count <= 0)
            {
                enhanceCardPanel.gameObject.SetActive(false);
                selectCardText.text = "No Evolvable Card!";
                checkStatusText.gameObject.SetActive(true);
                checkStatusText.text = "You don't have any card to enhance. Buy more in store";
                spinButton.gameObject.SetActive(true);
            }
            else
            {
                enhanceCardPanel.gameObject.SetActive(true);
                selectCardText.text = "Select A Card To Evolve";
            }
        }

        if(!ServerData.Instance.my_player.enhanceTutDone && enhanceableCards.Count > 0)
        {
            tutorial.enabled = true;
        }

        // The tutorial runs with the canvas in camera space; without it the canvas renders as an
        // overlay.
        if (tutorial.enabled)
        {
            isTutorialModeOn = true;

            canvas.renderMode = RenderMode.ScreenSpaceCamera;
        }
        else
        {
            isTutorialModeOn = false;

            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        }

        canvas.sortingOrder = 0;

        if (tutorial.enabled)
        {
            tutorial.ShowBeginTutorial();
        }

        leftArrowButton.gameObject.SetActive(false);
        // childCount here covers only what exists so far: the loading placeholder and any cards
        // already spawned, since the spawning coroutine adds one card every 0.05 s.
        rightArrowButton.gameObject.SetActive(enhanceCardPanel.childCount > 6 ? true : false);
    }

    /// <summary>
    /// Searches the player's collection first and then the deck, taking the first card whose object
    /// id equals cardDataID. If neither holds it, cardData keeps whatever value it had.
    /// </summary>
    private void GetCardData()
    {
        foreach (KeyValuePair<string, CardData> o in player.myCards)
        {
            CardData c = o.Value;
            if (c.cardDataObjectId == cardDataID)
            {
                this.cardData = c;
                break;
            }
        }

        if (this.cardData == null)
        {
            foreach (KeyValuePair<string, CardData> o in player.myDeck)
            {
                CardData c = o.Value;
                if (c.cardDataObjectId == cardDataID)
                {
                    this.cardData = c;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Finds the metadata for cardData by scanning for a matching objectID; nothing is assigned
    /// when cardData is null or no entry matches.
    /// </summary>
    private void GetCardMeta()
    {
        if (this.cardData != null)
        {
            foreach (KeyValuePair<string, CardMeta> o in this.cardsMetaList)
            {
                CardMeta c = o.Value;
                if (this.cardData.cardMetaId == c.objectID)
                {
                    this.cardMeta = c;
                    break;
                }
            }
        }
    }

    private void FillInCardDetail()
    {
        // The sprite loaded for the enhancing slot depends on the card's stage.
        this.cardMeta.loadImageToSprite(null, enhancingCardInfo.gameObject.GetComponent<Image>(), this.cardData.stage - 1, null, true);
        this.enhancingCardInfo.InitCard(cardData, cardMeta);

        this.cardNameText.text = "card name: <color=red>" + this.cardMeta.name + "</color>";
        this.attackText.text = "attack: <color=red>" + this.cardData.attack + "</color>";
        this.levelText.text = "level: <color=red>" + this.cardData.level + "</color>";
        this.defenseText.text = "defense: <color=red>" + this.cardData.defense + "</color>";
        this.stageText.text = "stage: <color=red>" + this.cardData.stage + "</color>";

        // Rarity 10 and any unlisted value both display as common.
        switch (this.cardMeta.rarity)
        {
            case 10:
            default:
                this.rarityText.text = "rarity: <color=black>common</color>";
                break;
            case 20:
                this.rarityText.text = "rarity: <color=blue>uncommon</color>";
                break;
            case 30:
                this.rarityText.text = "rarity: <color=purple>rare</color>";
                break;
            case 40:
                this.rarityText.text = "rarity: <color=yellow>legendary</color>";
                break;
        }
    }

    /// <summary>
    /// Builds the sacrifice candidates from the collection and the deck alike. Evolving cards and
    /// the target itself are always excluded. Each card is looked up in ServerData's metadata by
    /// its cardMetaId, which throws if an owned card's meta id is not a key there.
    /// </summary>
    private List<CardData> GetEnhanceableCards()
    {
        List<CardData> enhanceableCards = new List<CardData>();

        int CardType = this.cardMeta.type;
        switch (CardType)
        {
            // For type 1 and any unlisted type, types 1, 4 and 5 qualify. A copy of the same card
            // qualifies only at or above Values.maxStage.
            case 1:
            default:
                foreach (KeyValuePair<string, CardData> o in this.player.myCards)
                {
                    CardData c = o.Value;
                    if (ServerData.Instance.cardsMetaList[c.cardMetaId].type == 1 || ServerData.Instance.cardsMetaList[c.cardMetaId].type == 4 || ServerData.Instance.cardsMetaList[c.cardMetaId].type == 5)
                    {
                        if (c.cardDataObjectId != EnhancementManager.cardDataID)
                        {
                            if (c.cardMetaId != this.cardData.cardMetaId || (c.cardMetaId == this.cardData.cardMetaId && c.stage >= Values.maxStage))
                            {
                                if(!c.isEvolving)
                                    enhanceableCards.Add(c);  
                            }
                        }
                    }
                }

                foreach (KeyValuePair<string, CardData> o in this.player.myDeck)
                {
                    CardData c = o.Value;
                    if (ServerData.Instance.cardsMetaList[c.cardMetaId].type == 1 || ServerData.Instance.cardsMetaList[c.cardMetaId].type == 4 || ServerData.Instance.cardsMetaList[c.cardMetaId].type == 5)
                    {
                        if (c.cardDataObjectId != EnhancementManager.cardDataID)
                        {
                            if (c.cardMetaId != this.cardData.cardMetaId || (c.cardMetaId == this.cardData.cardMetaId && c.stage >= Values.maxStage))
                            {
                                if (!c.isEvolving)
                                    enhanceableCards.Add(c);  
                            }
                        }
                    }
                }

                break;
            // A type 2 target accepts only other type 2 cards, and never a copy of itself at any
            // stage.
            case 2:
                foreach (KeyValuePair<string, CardData> o in this.player.myCards)
                {
                    CardData c = o.Value;
                    if (ServerData.Instance.cardsMetaList[c.cardMetaId].type == CardType)
                    {
                        if (c.cardDataObjectId != EnhancementManager.cardDataID)
                        {
                            if (c.cardMetaId != this.cardData.cardMetaId)
                            {
                                if (!c.isEvolving)
                                    enhanceableCards.Add(c);
                            }
                        }
                    }
                }

                foreach (KeyValuePair<string, CardData> o in this.player.myDeck)
                {
                    CardData c = o.Value;
                    if (ServerData.Instance.cardsMetaList[c.cardMetaId].type == CardType)
                    {
                        if (c.cardDataObjectId != EnhancementManager.cardDataID)
                        {
                            if (c.cardMetaId != this.cardData.cardMetaId)
                            {
                                if (!c.isEvolving)
                                    enhanceableCards.Add(c);
                            }
                        }
                    }
                }
                break;
        }

        return enhanceableCards;
    }

    private void GenerateEnhanceableCards(List<CardData> cards)
    {
		StartCoroutine (GenerateEnhanceableCardsHelper(cards));
    }

    /// <summary>
    /// Spawns one prefab per card and waits 0.05 s between them; 20 cards take about one second.
    /// The loading placeholder is moved to the end after each spawn so it always trails the cards,
    /// and it is hidden once all are placed.
    /// </summary>
    IEnumerator GenerateEnhanceableCardsHelper(List<CardData> cards)
    {
		if (cards.Count > 0)
		{
            enhanceLoadingCard.gameObject.SetActive(true);
			for(int i = 0; i < cards.Count; i++)
			{
				GameObject cardObj = Instantiate (Resources.Load ("Prefabs/EnhanceScreen/Enhanceable Card (New)")) as GameObject;
				// Passing false keeps the prefab's local layout values instead of preserving its
				// world position under the new parent.
				cardObj.transform.SetParent(enhanceCardPanel, false);
				cardObj.GetComponent<EnhanceCardInfo> ().InitCard (cards [i], ServerData.Instance.cardsMetaList [cards [i].cardMetaId]);

                enhanceLoadingCard.transform.SetAsLastSibling();
                yield return new WaitForSeconds(0.05f);
			}
            enhanceLoadingCard.gameObject.SetActive(false);
		}
		else
		{
			Debug.Log ("You don't have any cards to enhance");
		}
    }

    /// <summary>
    /// Compares the player's silver against enhanceCost, the total UpdateStats computed, and opens
    /// a confirmation whose confirm action is EnhanceButton. Without enough silver, it opens the
    /// silver tab of the store instead.
    /// </summary>
    public void ShowEnhanceConfirmation()
    {
        int goldCost = enhanceCost;
        isAvatar = false;

        if (player.silver >= goldCost)
        {
            GameObject yesNoPanel = Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel")) as GameObject;
            yesNoPanel.transform.SetParent(canvas.gameObject.transform, false);

            ConfirmationManager confirmPanel = yesNoPanel.GetComponent<ConfirmationManager>();
            string message = "Do you want to Enhance Card 1 By Sacrificing Card 2?";

            // The avatar warning takes priority. The collection warning is checked only when no
            // avatar is chosen, and it names the first chosen card found in a collection.
            foreach(CardData cd in chosenCards)
            {
                if (cd.cardDataObjectId == player.avatarCardID)
                {
                    isAvatar = true;
                    break;
                }
            }

            if (isAvatar)
            {
                // Stored so EnhanceButton can promote this card once the avatar is sacrificed. The
                // warning names it only outside the tutorial.
                this.strongestCard = player.FindStrongestCard(null, null, this.chosenCards);

                if (!tutorial.enabled && this.strongestCard != null)
                    message = "You are trying to sacrifice an avatar card. <color=red>" + this.strongestCard.name + "</color> will be your new avatar.";
            }
            else
            {
                message = "Do you want to Enhance Card 1 By Sacrificing Card 2?";

                bool cardBelongsToCollection = false;

                if (!tutorial.enabled)
                {
                    foreach (CardData card in chosenCards)
                    {
                        cardBelongsToCollection = Values.IsBelongingToCollections(card);
                        if (cardBelongsToCollection)
                        {
                            message = "<color=red>" + card.cardMeta.name + "</color> belongs to a collection. Do you still want to sacrifice it?";
                            break;
                        }
                    }
                }
            }

            confirmPanel.Init(message, delegate { this.EnhanceButton(); }, "silver", goldCost, string.Empty);

            // During the tutorial, the step advances and the panel's close button is removed while
            // it runs.
            if (tutorial.enabled)
            {
                tutorial.NextTutorial();
                confirmPanel.closeButton.gameObject.SetActive(false);
                Util.ResetPhysicalBackButton();
            }
        }
        else
        {
			Values.currStoreTab = 2;
			topBar.LoadStoreMessage(storePackType.silver);
        }
    }

    /// <summary>
    /// Reads the speed-up cost back from the displayed gold text; int.Parse throws if that text is
    /// not an integer.
    /// </summary>
    public void ShowSpeedUpConfirmation()
    {
        int goldCost = int.Parse(goldCostText.text);
        if (player.gold >= goldCost)
        {
            GameObject yesNoPanel = Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel")) as GameObject;
            yesNoPanel.transform.SetParent(canvas.gameObject.transform, false);
            ConfirmationManager confirmPanel = yesNoPanel.GetComponent<ConfirmationManager>();
            confirmPanel.Init("Do you want to Finish the Enhancement of this card Now?", delegate { this.EnhanceNow(); }, "gold", goldCost, string.Empty);
        }
        else
        {
			Values.currStoreTab = 1;
			topBar.LoadStoreMessage(storePackType.gold);
        }
    }

    /// <summary>
    /// Rechecks gold before charging because the balance may have changed after the confirmation
    /// opened. It then deducts and saves, ends the enhancement through ChangeEnhanceStatus, and
    /// marks the card ready.
    /// </summary>
    public void EnhanceNow()
    {
        int goldCost = int.Parse(goldCostText.text);

        if (player.gold >= goldCost)
        {
            player.gold = player.gold - goldCost;
            player.savePlayer();
            topBar.ChangeGold();

            StopCoroutine("EnhanceCountDown");

            EnhancementManager.ChangeEnhanceStatus(this.cardData, this.player);
            this.cardData.justEnhanced = true;
            timePanel.SetActive(false);
            selectCardText.gameObject.SetActive(false);
            checkStatusText.gameObject.SetActive(true);
            checkStatusText.text = "Your Card Has Been Successfully Enhanced \n and Ready To Use";
        }
    }

    /// <summary>
    /// Runs only with a connection. The animation starts before the silver check, and everything
    /// below it happens only when the player can pay.
    /// </summary>
    public void EnhanceButton()
    {
		bool isConnected = ServerData.Instance.CheckInternetConnected( true);

		if (isConnected) {
			enhanceButton.interactable = false;

			this.oldAttack = this.cardData.attack;
			this.oldDefense = this.cardData.defense;

			// PlayEnhanceAnimation clears chosenCards only after both fades, so the enhancement
			// steps below still see the chosen cards this frame.
			StartCoroutine(PlayEnhanceAnimation());

			int silverCost = this.enhanceCost;

			if (this.player.silver >= silverCost) {
				this.player.silver = this.player.silver - silverCost;

				Dictionary<string, object> properties1 = new Dictionary<string, object>();
				properties1.Add("location", "Enhance Cost");
				properties1.Add("amount", silverCost);
				Util.LogEvents (Values.al_silverSpent, properties1);

				// A sacrificed avatar is replaced by strongestCard, or the avatar fields are
				// cleared if none was found.
				foreach (CardData cd in chosenCards) {
					if (cd.cardDataObjectId == player.avatarCardID) {
						if (this.strongestCard != null) {
							player.avatarCardID = this.strongestCard.cardDataObjectId;
							player.avatarCardMetaID = this.strongestCard.cardMetaId;
						} else {
							player.avatarCardID = null;
							player.avatarCardMetaID = null;
						}

						break;
					}
				}

				this.player.savePlayer ();
				topBar.ChangeSilver ();
				card2Panel.SetActive (false);

				// Estimates the current server time as the last server timestamp plus runningTime;
				// GetRemainingTime uses the same formula, so elapsed time is measured
				// consistently.
				float runningTime = ServerData.Instance.runningTime;
				DateTime currentTime = player.serverDateTime.AddSeconds ((double)runningTime);

				this.cardData.enhanceDate = currentTime;
				this.cardData.updatedAt = currentTime;
				this.cardData.isEnhancing = true;
				// EnhanceCard reads chosenCards for the boost, so it must run before the
				// sacrificed cards are deleted below.
				this.EnhanceCard (this.cardData);

				timePanel.SetActive (true);
			
				// The countdown starts from the full timer, as the enhancement starts now.
				StartCoroutine (EnhanceCountDown (EnhancementManager.GetEnhanceTimer (cardData), hour, cardData));
			
				enhancingCardInfo.InitCard (this.cardData, this.cardMeta);

				// The new avatar must be in the deck: if not, it is added to Deck 1 and moved from
				// the collection dictionary to the deck dictionary, then saved with the deck.
				if (isAvatar && strongestCard != null) {
					player.avatarCardID = strongestCard.cardDataObjectId;
					player.avatarCardMetaID = strongestCard.cardMetaId;
					player.savePlayer ();
				
					if (!strongestCard.inDeck) {
						strongestCard.addToDeck ("Deck 1");

						player.myCards.Cards.Remove (strongestCard.cardDataObjectId);
						player.myDeck.Cards.Add (strongestCard.cardDataObjectId, strongestCard);

						strongestCard.saveToServerObject (player.myDeck);
					}
				}

                // Daily quest progress counts one per sacrificed card.
                player.CheckAndUpdateDailyQuest(Values.dq_enhance, this.chosenCards.Count);

				// Each sacrificed card is deleted from whichever collection holds it; a card in
				// neither is skipped.
				foreach (CardData sacrificeCard in chosenCards) {
					if (player.myCards.Cards.ContainsKey (sacrificeCard.cardDataObjectId))
						player.myCards.deleteCard (sacrificeCard);
					else if (player.myDeck.Cards.ContainsKey (sacrificeCard.cardDataObjectId))
						player.myDeck.deleteCard (sacrificeCard);
				}

				enhanceCardPanel.gameObject.SetActive (false);

			}
		}
    }

    /// <summary>
    /// Moves the main canvas to camera space at sorting order -5 so the top bar, at order 0, draws
    /// above it. Fading is per frame, not per second: at 60 fps the fade-in (0.02 per frame up to
    /// 0.8) takes about 0.7 s and the fade-out (0.01 per frame) about 1.35 s.
    /// </summary>
    IEnumerator PlayEnhanceAnimation()
	{
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.sortingOrder = -5;

		topBar.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
		topBar.GetComponent<Canvas>().sortingOrder = 0;

        layoverScreen.gameObject.SetActive(true);
        card1Panel.SetActive(false);
        Color screenColor = layoverScreen.color;
        screenColor.a = 0f;
        layoverScreen.color = screenColor;

        while (layoverScreen.color.a <= 0.8f)
        {
            screenColor.a = screenColor.a + 0.02f;
            layoverScreen.color = screenColor;
            yield return null;
        }
        enhanceAnimation.SetActive(true);

        // Waits for the doneAnimating flag before revealing the result.
        while (!doneAnimating)
        {
            yield return null;
        }
        enhanceAnimation.SetActive(false);
        card1Panel.gameObject.SetActive(true);
        card2Panel.SetActive(true);

        // The sacrifice slot is dimmed to 30% alpha, its third child is shown, and its component
        // is disabled so it can't be used again.
        Color newColor = enhanceCardInfo.gameObject.GetComponent<Image>().color;
        newColor.a = 0.3f;
        enhanceCardInfo.gameObject.GetComponent<Image>().color = newColor;
        enhanceCardInfo.gameObject.transform.GetChild(2).gameObject.SetActive(true);
        enhanceCardInfo.enabled = false;

        foreach(EnhanceCardInfo card in stackOfCards )
        {
            card.transform.parent.gameObject.SetActive(false);
        }

        screenColor.a = 0.8f;
        while (layoverScreen.color.a >= 0)
        {
            screenColor.a = screenColor.a - 0.01f;
            layoverScreen.color = screenColor;
            yield return null;
        }

        layoverScreen.gameObject.SetActive(false);
        topBar.GetComponent<Canvas>().sortingOrder = 10;

        // Resetting the flag lets the next enhancement wait for its own animation.
        doneAnimating = false;

        topBar.GetComponent<Canvas>().sortingOrder = 11;

        selectedCard = null;
        selectedCardData = null;
        // Clearing the selection here re-disables the enhance button through Update.
        chosenCards.Clear();
      
        if (tutorial.enabled)
        {
            tutorial.ShowTutorialDone();
        }
    }

    /// <summary>
    /// Applies the boost from the current chosenCards and saves the card to the deck or the
    /// collection, matching inDeck. It also counts completed enhancements in PlayerPrefs.
    /// </summary>
    public void EnhanceCard(CardData enhancingCard)
    {
        enhancingCard.attack = EnhancedAttack(enhancingCard.attack);
        enhancingCard.defense = EnhancedDefense(enhancingCard.defense);
        enhancingCard.level = EnhancedLevel(enhancingCard.level);
        enhancingCard.isEnhancing = true;
        enhancingCard.isNew = false;

        if (ServerData.Instance.my_player.newCards.Contains(enhancingCard))
        {
            ServerData.Instance.my_player.newCards.Remove(enhancingCard);
        }

        if (enhancingCard.inDeck)
            enhancingCard.saveToServerObject(player.myDeck);
        else
            enhancingCard.saveToServerObject(player.myCards);

        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties.Add("mainCard", enhancingCard.cardMetaId);
        Util.LogEvents(Values.al_enhance, properties);

        int enhanceCount = 0;
        // The first enhancement stores 1 and later ones increment, so the achievement fires only
        // on the call that reaches exactly 5.
        if (!PlayerPrefs.HasKey(Values.enhanceCount))
        {
            PlayerPrefs.SetInt(Values.enhanceCount, 1);
        }
        else
        {
            enhanceCount = PlayerPrefs.GetInt(Values.enhanceCount);
            enhanceCount++;
            PlayerPrefs.SetInt(Values.enhanceCount, enhanceCount);

            if (enhanceCount == 5)
            {
                // report achievement for enhancing 5 cards
                GameCenterUtil.ReportAchievement(Values.ach_enhanceAndroid, 100);
            }
        }
    }

    public void DestroyYesNoPanel(GameObject gO)
    {
        Destroy(gO);
    }

    /// <summary>
    /// Previews the result without changing cardData. The cost charges each chosen card at a rising
    /// level: if the base were 100 and the delta 50, a level 3 card with two sacrifices would cost
    /// (100+100) + (100+150) = 450. With no cards chosen, the cost is 0.
    /// </summary>
    public void UpdateStats()
    {
        int attack1 = cardData.attack;
        int defense1 = cardData.defense;
        int level1 = cardData.level;

        int enhancedAttack = EnhancedAttack(attack1);
        int enhancedDefense = EnhancedDefense(defense1);
        int enhancedLevel = EnhancedLevel(level1);

        attackText.text = "attack: <color=red>" + enhancedAttack + "</color>";
        defenseText.text = "defense: <color=red>" + enhancedDefense + "</color>";
        levelText.text = "level: <color=red>" + enhancedLevel + "</color>";
        totalSelectedCardsText.text = "card(s) selected : " + this.chosenCards.Count;

        int totalGoldCost = 0;
        for (int i = 0; i < chosenCards.Count; i++)
        {
            totalGoldCost += GetEnhanceCost(cardData.level + i);
        }

        this.enhanceCost = totalGoldCost;
        enhanceCostText.text = enhanceCost.ToString();
    }

    /// <summary>
    /// Adds 10% of each sacrifice's attack, truncated per card. Example: a base of 100 with
    /// sacrifices of 55 and 120 gives 100 + 5 + 12 = 117; a sacrifice with 9 attack adds nothing.
    /// </summary>
    private int EnhancedAttack(int attack1)
    {
        int finalMutiplier = 0;
        int finalAttackValue = 0;

        foreach (CardData c in this.chosenCards)
        {
            finalAttackValue += ((c.attack * 10) / 100);
        }

        finalMutiplier = attack1 + finalAttackValue;
        return finalMutiplier;
    }

    /// <summary>
    /// Same rule as attack: 10% of each sacrifice's defense, truncated per card.
    /// </summary>
    private int EnhancedDefense(int defense1)
    {
        int finalMutiplier = 0;
        int finalDefenseValue = 0;

        foreach (CardData c in this.chosenCards)
        {
            finalDefenseValue += ((c.defense * 10) / 100);
        }

        finalMutiplier = defense1 + finalDefenseValue;
        return finalMutiplier;
    }

    /// <summary>
    /// One level per sacrificed card.
    /// </summary>
    private int EnhancedLevel(int level)
    {
        int finalMutiplier = 0;

        finalMutiplier = level + this.chosenCards.Count;
        return finalMutiplier;
    }

    /// <summary>
    /// Resetting enhanceDate to MinValue is the marker GetRemainingTime treats as no enhancement
    /// running.
    /// </summary>
    public static void ChangeEnhanceStatus(CardData card, PlayerData myPlayer)
    {
        card.enhanceDate = DateTime.MinValue;
        card.isEnhancing = false;
        card.saveToServerObject(myPlayer.myCards);
    }

    /// <summary>
    /// Example: with a 3600 s timer, an enhanceDate of 10:00:00 and an estimated server time of
    /// 10:20:00, the result is 3600 - 1200 = 2400. Overdue enhancements are clamped to 0.
    /// </summary>
    public static int GetRemainingTime(CardData enhancingCard, PlayerData myPlayer)
    {
        if (enhancingCard.enhanceDate != DateTime.MinValue)
        {
            DateTime enhanceDate = enhancingCard.enhanceDate;
            float runningTime = ServerData.Instance.runningTime;
            DateTime currentDate = myPlayer.serverDateTime.AddSeconds((double)runningTime);

            TimeSpan timeElasped = currentDate.Subtract(enhanceDate);

            int remainingTimer = GetEnhanceTimer(enhancingCard) - (int)timeElasped.TotalSeconds;

            if (remainingTimer < 0)
                remainingTimer = 0;

            return remainingTimer;
        }
        else
            return 0;
    }

    /// <summary>
    /// Every card gets Values.enhanceTimer seconds, whatever card is passed.
    /// </summary>
    public static int GetEnhanceTimer(CardData card)
    {
        return Values.enhanceTimer;
    }

    /// <summary>
    /// Dividing deltaTime by timeScale counts real seconds even when game time is scaled; at
    /// timeScale 0 the countdown pauses. Display example: 3725.4 s shows as 01:02:05. On finishing,
    /// the card is marked justEnhanced and the text's parent panel is hidden.
    /// </summary>
    public static IEnumerator EnhanceCountDown(float timer, Text timerText, CardData enhancingCard)
    {
        while (timer > 0)
        {
            if (Time.timeScale > 0f)
            {
                timer -= Time.deltaTime / Time.timeScale;
            }

            if (timerText != null)
            {
                int hour = (int)timer / 3600;
                int minute = (int)(timer % 3600) / 60;
                int seconds = (int)(timer % 3600) % 60;
                timerText.text = hour.ToString("00") + ":" + minute.ToString("00") + ":" + seconds.ToString("00");
            }

            yield return null;
        }

        enhancingCard.justEnhanced = true;
        if (timerText != null)
            timerText.gameObject.transform.parent.gameObject.SetActive(false);
        Debug.Log("Done Enhancing Card");
    }

    public void OpenNotification()
    {
        StartCoroutine(Open());
    }

    public void CloseNotification()
    {
        StartCoroutine(Close());
    }

    /// <summary>
    /// Grows the panel from half to full scale at 3 units per second, about 0.17 s.
    /// </summary>
    public IEnumerator Open()
    {
        notEnoughPanel.gameObject.SetActive(true);
        notEnoughPanel.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        while (notEnoughPanel.localScale.x < 1)
        {
            notEnoughPanel.localScale = Vector3.MoveTowards(notEnoughPanel.localScale, Vector3.one, 3f * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Shrinks the panel back to half scale before deactivating it, so a later Open starts from the
    /// same size.
    /// </summary>
    public IEnumerator Close()
    {
        while (notEnoughPanel.localScale.x > 0.5f)
        {
            notEnoughPanel.localScale = Vector3.MoveTowards(notEnoughPanel.localScale, new Vector3(0.5f, 0.5f, 0.5f), 3f * Time.deltaTime);
            yield return null;
        }

        notEnoughPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clears the completion flag and saves, so InitData enables the tutorial on the next visit
    /// when candidates exist.
    /// </summary>
    public void ActivateEnhanceTutorial()
    {
        if (PlayerPrefs.HasKey("ActivateEnhanceTutorial"))
            PlayerPrefs.DeleteKey("ActivateEnhanceTutorial");

        ServerData.Instance.my_player.enhanceTutDone = false;
        ServerData.Instance.my_player.savePlayer();
    }

    /// <summary>
    /// The cost rises linearly: level 1 costs Values.enhanceCost, and each further level adds
    /// Values.enhanceCostDelta.
    /// </summary>
    private int GetEnhanceCost(int level)
    {
        return Values.enhanceCost + (Values.enhanceCostDelta * (level - 1));
    }

    public void StoreButton()
    {
		Util.loadScene (Values.scenes[Values.scn_storeScreen]);
    }

    /// <summary>
    /// value is the normalised scroll position. Left shows when not at the left edge and right when
    /// not at the right edge, and both only when there are more than six children.
    /// </summary>
    public void OnEnhanceCardPanelScroll(Vector2 value)
    {
        this.leftArrowButton.gameObject.SetActive(enhanceCardPanel.childCount > 6 && value.x > 0);
        this.rightArrowButton.gameObject.SetActive(enhanceCardPanel.childCount > 6 && value.x < 1);
    }

    /// <summary>
    /// Each click scrolls by one child's share of the normalised range; with 10 children that is
    /// 0.1. The arrow states use the position computed here.
    /// </summary>
    public void OnLeftButtonClicked()
    {
        Vector2 pos = enhanceCardPanel.parent.GetComponent<ScrollRect>().normalizedPosition - new Vector2(1f / enhanceCardPanel.childCount, 0f);
        enhanceCardPanel.parent.GetComponent<ScrollRect>().normalizedPosition = pos;

        this.leftArrowButton.gameObject.SetActive(enhanceCardPanel.childCount > 6 && pos.x > 0);
        this.rightArrowButton.gameObject.SetActive(enhanceCardPanel.childCount > 6 && pos.x < 1);
    }

    /// <summary>
    /// The mirror of the left button: it steps forward by one child's share of the range.
    /// </summary>
    public void OnRightButtonClicked()
    {
        Vector2 pos = enhanceCardPanel.parent.GetComponent<ScrollRect>().normalizedPosition + new Vector2(1f / enhanceCardPanel.childCount, 0f);
        enhanceCardPanel.parent.GetComponent<ScrollRect>().normalizedPosition = pos;

        this.leftArrowButton.gameObject.SetActive(enhanceCardPanel.childCount > 6 && pos.x > 0);
        this.rightArrowButton.gameObject.SetActive(enhanceCardPanel.childCount > 6 && pos.x < 1);
    }
}
