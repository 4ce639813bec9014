using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

public class EvolutionManager : MonoBehaviour {

	public static GameObject selectedFirstCard;
	public static CardData selectedSecondCardData;
	public static GameObject selectedSecondCard;
	public static GameObject selectedCard;
	public static CardData selectedCardData;
	public static bool isDraggingCard;

	public static string cardDataID;

	public CardData cardData;
	public CardMeta cardMeta;

	public GameObject eCard;
	public List<CardData> evolvableCards = new List<CardData>();
	public Transform evolveCardPanel;
	public Canvas canvas;
	public Camera mainCamera;

	public Image cardImage;

	public Text cardNameText;
	public Text attackText;
	public Text levelText;
	public Text defenseText;
	public Text stageText;
	public Text rarityText;
	public Text remainingText;
	public Text selectCardText;
	public Text checkStatusText;
	public Text goldCostText;
	public Text evolveCostText;

	public Button evolveButton;
	public Button speedUpButton;
	public Button spinButton;

	public GameObject timePanel;
	public Text hour;
	public Text timerText;
    
    public Image layoverScreen;

    public EvolveCardInfo evolveCardInfo;
	public EvolveCardInfo evolvingCardInfo;

	public GameObject SelectACardText;
	public GameObject card2Panel;
	public GameObject card1Panel;

	public TopBar_Canvas topBar;

	public RectTransform notEnoughPanel;

	public LayoutElement card1LE;
	public LayoutElement card2LE;
	public LayoutElement selectCardLE;

	public bool isTutorialModeOn;

	private PlayerData player;
	private bool doneLoading = false;
	private bool runOnce = true;	

	private Dictionary<string, CardMeta> cardsMetaList = new Dictionary<string, CardMeta>();

	private int orgAttack, orgDefense, orgStage;

	private float screenRatio;
	private float baseRatio = 1.33f;
	private float baseWidth = 180.0f;
	private float baseHeight = 220.0f;

	private EvolutionTutorial tutorial;

	private CardData strongestCard;
	private CardData pickedCard;
	private int evolveCost;

	public static CardData selectedFirstCardData = null;

	void Start()
	{
        // this code block will help persist the evolve status of the chosen card.
		if(PlayerPrefs.HasKey("CardDataID"))
		{
			// A stored but empty id falls back to a fixed card id.
			if(PlayerPrefs.GetString("CardDataID") !=  string.Empty)
			{
				cardDataID = PlayerPrefs.GetString("CardDataID");
			}
			else
			{
				cardDataID = "buud2ZvvHH";
			}
		}
		else
		{
			// With no stored key at all, a different fixed id is used.
			cardDataID = "Gz0kYNGfMq";
		}

		screenRatio = (float)Screen.width / (float)Screen.height;

		// Card slots shrink 11 units for each 0.10 the aspect ratio rises above 1.33. At 16:9
		// (about 1.78) the height is 220 - 4.5 * 11 = 170.5 and the width is 0.75 * 170.5 = about
		// 127.9. Ratios below 1.33 make the slots larger than 220.
		float adjHeight = baseHeight - (((screenRatio - baseRatio) / 0.10f) * 11);
		float adjWidth = 0.75f * adjHeight;

		card1LE.minHeight = adjHeight;
		card1LE.minWidth = adjWidth;
		card1LE.preferredWidth = adjWidth;
		card1LE.preferredHeight = adjHeight;

		card2LE.minHeight = adjHeight;
		card2LE.minWidth = adjWidth;
		card2LE.preferredWidth = adjWidth;
		card2LE.preferredHeight = adjHeight;

		selectCardLE.minHeight = adjHeight;
		selectCardLE.minWidth = adjWidth;
		selectCardLE.preferredWidth = adjWidth;
		selectCardLE.preferredHeight = adjHeight;

		speedUpButton.gameObject.SetActive(false);

		tutorial = gameObject.GetComponent<EvolutionTutorial>();
		tutorial.enabled = false;

		if(GameObject.Find("musicObj") != null)
		{
			GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.newMusic);
		}

		StartCoroutine( InitData());
	}

	void Update()
	{
		if(doneLoading)
		{
			if(selectedCard == null)
			{
				evolveButton.interactable = false;
			}
			else
			{
				evolveButton.interactable = true;
			}

			// check if the card you are viewing is really evolving
			if(cardData != null)
			{
				if(cardData.isEvolving)
				{
					speedUpButton.gameObject.SetActive(true);
					speedUpButton.interactable = true;

					// Update runs every frame, and runOnce makes sure only one PureCountDown is
					// started for the evolving card.
					if(runOnce)
					{
						runOnce = false;
						timerText.gameObject.transform.parent.gameObject.SetActive(true);
						StartCoroutine(PureCountDown(GetRemainingTime(cardData, ServerData.Instance.my_player),timerText));
						checkStatusText.gameObject.SetActive(false);
						SelectACardText.GetComponent<Text>().text = "<color=red>MERGED</color>";
					}
				}
				else
				{
					speedUpButton.gameObject.SetActive(false);
					speedUpButton.interactable = false;
					timerText.gameObject.transform.parent.gameObject.SetActive(false);
				}
			}
		}
	}

	IEnumerator InitData()
	{
		// Waits one frame at a time until the server data is ready. Everything below reads
		// ServerData.
		while(!Values.serverInitComplete())
		{
			yield return null;
		}

		// store data into memory
		player = ServerData.Instance.my_player;
		cardsMetaList = ServerData.Instance.cardsMetaList;

		// Update reads doneLoading but also checks cardData for null, because the card lookup
		// below happens after this flag is set.
		doneLoading = true;

		GetCardData();
		GetCardMeta();
		FillInCardDetail();

		evolvableCards = GetEvolvableCards();
		GenerateEvolvableCards(evolvableCards);

		// A card that is already evolving shows only the timer. The list of merge candidates is
		// hidden.
		if(cardData.isEvolving)
		{
			timePanel.SetActive(true);
			StartCoroutine(CountDown(GetRemainingTime(cardData, ServerData.Instance.my_player), hour, cardData, player));

			evolveCardPanel.gameObject.SetActive(false);
		}
		else
		{
			// With no candidates, the spin button offers a way to get a matching card.
			if(evolvableCards.Count < 1)
			{
				evolveCardPanel.gameObject.SetActive(false);
				checkStatusText.gameObject.SetActive(true);
				checkStatusText.text = "You don't have any card of the same type or same stage. Spin for a chance to get an evolvable card";
				spinButton.gameObject.SetActive(true);
			}
			else
			{
				evolveCardPanel.gameObject.SetActive(true);
			}
		}

		SetSpeedUpCost(cardData.stage);
		evolveCost = GetEvolveCost(cardData.stage);
		evolveCostText.text = evolveCost.ToString();

		// The tutorial only starts when there is at least one candidate to merge with.
		if(player.evolveTutDone == false && evolvableCards.Count > 0)
		{
			tutorial.enabled = true;
		}

		// While the tutorial runs, the canvas renders through the camera. Otherwise it uses
		// overlay.
		if(tutorial.enabled == true)
		{
			isTutorialModeOn = true;
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
		}
		else
		{
			isTutorialModeOn = false;
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}

		if(isTutorialModeOn)
		{
			if(!cardData.isEvolving)
			{
				tutorial.ShowBeginningTutorial();
			}
			else
			{
				tutorial.ShowSpeedUpTutorial();
			}
		}
	}

	void GetCardData()
	{
		// The cabinet is searched first. The deck is only searched when the card is not found
		// there.
		foreach(KeyValuePair<string,CardData> pair in player.myCards)
		{
			CardData c = pair.Value;

			// if the card object id is the same with the chosen card
			if(c.cardDataObjectId == cardDataID)
			{
				cardData = c;
				break;
			}
		}

		// if chosen card is in the memory,..
		if(cardData != null)
		{
			// ..do nothing
		}
		else
		{
			// if chosen card is not in the memory,..
			// .. look for the card in the chosen deck
			foreach(KeyValuePair<string, CardData> pair in player.myDeck)
			{
				CardData c = pair.Value;

				if(c.cardDataObjectId == cardDataID)
				{
					cardData = c;
					break;
				}
			}
		}

	}

	// get the card meta data of the object
	void GetCardMeta()
	{
		// if the card is in the memory,..
		if(cardData != null)
		{
			// ..make the card meta data the object's card meta 
			cardMeta = cardData.cardMeta;
		}
	}

	/* fill in the fields in the card of the object:
	   attack
	   level
	   defense
	   stage
	   rarity
	   name
	   artifact remaining uses
	*/
	void FillInCardDetail()
	{
		int stage = 0;

		if(cardData != null)
		{
			// Card stages start at 1, but the image index starts at 0.
			stage = cardData.stage - 1;
		}

		cardMeta.loadImageToSprite(null,
				evolvingCardInfo.gameObject.GetComponent<Image>(),
				stage);

		evolvingCardInfo.InitCard(cardData, cardMeta);

		cardNameText.text = "card name: <color=red>" + cardMeta.name + "</color>";

		// if the card is of ability type,.. 
		// .. display the ability name under the card name
		if(cardMeta.type == 2)
		{
			string name;

			// check if ability type is known or not
			if(cardMeta.abilityType >0 && cardMeta.abilityType <Values.totalAbilities)
			{
				name = Values.abilityNames[cardMeta.abilityType - 1];
			}
			else
			{
				name = "unknown";
			}

			cardNameText.text = cardNameText.text + "\n(" + name +")";
		}

		attackText.text = "attack: <color=red>" + cardData.attack + "</color>";
		levelText.text = "level: <color=red>" + cardData.level + "</color>";
		defenseText.text = "defense: <color=red>" + cardData.defense + "</color>";
		stageText.text = "stage: <color=red>" + cardData.stage + "</color>";

		// check rarity of card
		switch(cardMeta.rarity)
		{
			case 10:
				rarityText.text = "rarity: <color=black>common</color>";
				break;
			case 20:
				rarityText.text = "rarity: <color=blue>uncommon</color>";
				break;
			case 30:
				rarityText.text = "rarity: <color=purple>rare</color>";
				break;
			case 40:
				rarityText.text = "rarity: <color=yellow>legendary</color>";
				break;
			default:
				rarityText.text = "rarity:<color=black>common</color>";
				break;
		}

		// artifacts have a limited usage, so we want to show how much
		// the player has left
		if(cardMeta.type == 3)
		{
			remainingText.gameObject.SetActive(true);
			remainingText.text = "remaining: <color=red>" + cardData.numConsumable + "</color>";
		}
	}

	// this function gets cards that the player has which the object
	// can be evolved with
	List<CardData> GetEvolvableCards()
	{
		List<CardData> tempCards = new List<CardData>();

		// iterate through all the cards that the player has
		foreach(KeyValuePair<string, CardData> pair in player.myCards)
		{
			CardData c = pair.Value;

			// if the object is on the character type,...
			if(cardMeta.type != 2)
			{
				// ...then the card can evolve with the object if..
				if(c.cardMetaId == cardMeta.objectID 	// .. it is the same exact card type as the object
				   && c.stage == cardData.stage					// .. it is the same evolved stage as the object
				   	&& c.isEvolving == false						// .. if it isn't already evolving
				   		&& c.cardDataObjectId != cardDataID)			// ... and it is not the exact same card as the object
				{
					// only then we add it to the list of evolvable cards
					tempCards.Add(c);
				} 
			} 
			else // if the card is of an ability type,
			{
				// we check first whether the card has the same
				// ability effect as the object
				if(c.cardMeta.type == 2 
					&& c.cardMeta.abilityType == cardMeta.abilityType)
				{
					// then it checks if all the other conditions are true
					if(c.stage == cardData.stage	
						&& c.isEvolving == false
							&& c.cardDataObjectId != cardDataID)
					{
						// and adds to the list if true
						tempCards.Add(c);
					}
				}
			}
		}

		// this execute the exact same processes, only this time it is iterating
		// through the cards in the deck
		foreach(KeyValuePair<string, CardData> pair in player.myDeck)
		{
			CardData c = pair.Value;

			if(cardMeta.type != 2)
			{
				if(c.cardMetaId == cardMeta.objectID 
				   && c.stage == cardData.stage
				   && c.isEvolving == false
				   && c.cardDataObjectId != cardDataID)
				{
					tempCards.Add(c);
				} // if 
			} 
			else // if the card is of an ability type,
			{
				// we check first whether the card has the same
				// ability effect as the object
				if(c.cardMeta.type == 2 
					&& c.cardMeta.abilityType == cardMeta.abilityType)
				{
					// then it checks if all the other conditions are true
					if(c.stage == cardData.stage	
						&& c.isEvolving == false
						&& c.cardDataObjectId != cardDataID)
					{
						// and add to the list if true
						tempCards.Add(c);
					}
				}
			} // else
		} // foreach

		return tempCards;
	} // getevolvablecard

	// this function generates the cards that were collected from previous
	// function. this will populate the list of cards the player can select
	// to evolve the object with
	void GenerateEvolvableCards(List<CardData> listOfCards)
	{
		// if there are indeed cards the player can choose from
		if(listOfCards.Count > 0)
		{
			// iterate through all the cards and add them to the ScrollView
			for(int i = 0; i<listOfCards.Count; i ++)
			{
				GameObject newECard = Instantiate(eCard) as GameObject;
				newECard.transform.SetParent(evolveCardPanel, false);

				Image newCardImage = newECard.GetComponent<Image>();

				// The indexer throws KeyNotFoundException when a candidate's meta id is missing
				// from the meta list.
				CardMeta newECardMeta = cardsMetaList[listOfCards[i].cardMetaId];

				newECard.GetComponent<EvolveCardInfo>().InitCard(listOfCards[i], newECardMeta);

				newECardMeta.loadImageToSprite(null,
					newCardImage,
					listOfCards[i].stage - 1);
			}
		}
		else
		{
			// With nothing to merge, the tutorial is turned off, because its steps need a
			// candidate card.
			if(tutorial.enabled)
			{
				tutorial.enabled = false;
				isTutorialModeOn = false;
			}

			// this means that the player has no card which he could evolve this card with
			Debug.Log("You don't have any card to evolve");
		}
	}

	// this function starts the animation and initiates the evolve
	// procedure, along with recording the necessary data to the server.
	public void EvolveButton()
	{
		bool isConnected = ServerData.Instance.CheckInternetConnected(true);

		if(isConnected)
		{
			// These stats are captured before EvolveCard changes them, so the animation can show
			// the old values beside the new ones.
			orgAttack = cardData.attack;
			orgDefense = cardData.defense;
			orgStage = cardData.stage;

			canvas.renderMode = RenderMode.ScreenSpaceCamera;

			pickedCard = evolveCardInfo.cardData;

			// start the animation
			StartCoroutine( PlayEvolveAnimation());

			card2Panel.SetActive(false);

			// set evolving card data properties
			cardData.isEvolving = true;

			// starts the timer
			float runningTime = ServerData.Instance.runningTime;

			// The current time is the server time taken at load plus the app's running seconds.
			// GetRemainingTime builds "now" the same way, so the saved evolveDate and later checks
			// use one clock.
			System.DateTime e = player.serverDateTime.AddSeconds((double)runningTime);

			cardData.evolveDate = e;
			cardData.updatedAt = e;

			// if the card is in the deck, we move it back to the cabinet
			if(cardData.inDeck == true)
			{
				cardData.inDeck = false;

				// The card is removed from the deck before it is added to the cabinet, so its id
				// sits in only one collection. Dictionary.Add throws if the key is already
				// present.
				player.myDeck.Cards.Remove(cardData.cardDataObjectId);
				player.myCards.Cards.Add(cardData.cardDataObjectId, cardData);
			}

			timePanel.SetActive(true);

			// the player has to pay for the operation 
			int cost = evolveCost;
			player.silver -= cost;
			Dictionary<string, object >silverSpent = new Dictionary<string, object>();
			silverSpent.Add("location", "Evolve Cost");
			silverSpent.Add("amount", cost);
			Util.LogEvents(Values.al_silverSpent, silverSpent);

            // if this is the avatar card..
            if (player.avatarCardID == cardData.cardDataObjectId
                || player.avatarCardID == selectedCardData.cardDataObjectId)
			{
				// ..find the next strongest card in overall and turn
				// it into the new avatar, if it equals to null,
				// then the player's avatar is the ultimate card
				if(strongestCard != null)
				{
					player.avatarCardID = strongestCard.cardDataObjectId;
					player.avatarCardMetaID = strongestCard.cardMetaId;

					if(!strongestCard.inDeck)
					{
						strongestCard.addToDeck("Deck 1");
						player.myCards.Cards.Remove(strongestCard.cardDataObjectId);
						player.myDeck.Cards.Add(strongestCard.cardDataObjectId, strongestCard);
						strongestCard.saveToServerObject(player.myDeck);
					}
				} 
				else
				{
					player.avatarCardID = null;
					player.avatarCardMetaID = null;
				}
			}

            // save the player
			player.savePlayer();

			topBar.ChangeSilver();	
			
			// edit the card stats, and save the changes
			EvolveCard(cardData, selectedCardData, player, null, null, null, false);

			evolvingCardInfo.InitCard(cardData, cardMeta);

			// This runs after EvolveCard, so the gold price is looked up for the new stage.
			SetSpeedUpCost(cardData.stage);

			// begin the timer
			StartCoroutine(CountDown(GetTimer(cardData), hour, cardData, player));

            // if the selected card is not equals to null..
            if (selectedCard != null && selectedCardData != null)
			{
                // ..check if it is in the list of cards or in the deck,..
                if (player.myCards.Cards.ContainsKey(selectedCardData.cardDataObjectId))
				{
                    // ..and remove them from their corresponding lists
                    player.myCards.deleteCard(selectedCardData);
				}
				else if(player.myDeck.Cards.ContainsKey(selectedCardData.cardDataObjectId))
				{
					player.myDeck.deleteCard(selectedCardData);
				}
			}

			// clear the variables
			selectedCard = null;
			selectedCardData = null;

			// move the evolvable list of cards to somewhere offscreen
			evolveCardPanel.gameObject.SetActive(false);

			// display the speed up option
			speedUpButton.gameObject.SetActive(true);
			speedUpButton.interactable = true;
		}
	}

	public IEnumerator PlayEvolveAnimation()
	{
		// activate the effect screens
		layoverScreen.gameObject.SetActive(true);

		// fade in the effect screens
		Color screenColor = layoverScreen.color;
		screenColor.a = 0;
		layoverScreen.color = screenColor;

		// The fade is frame-based. At 0.02 per frame it takes about 41 frames to pass 0.8, so its
		// length depends on the frame rate.
		while(layoverScreen.color.a <= 0.8f)
		{
			screenColor.a += 0.02f;
			layoverScreen.color = screenColor;
			yield return null;
		}

		evolvingCardInfo.gameObject.SetActive(false);

		// load the animation camera. inside the camera is the script that
		// controls the light effects and particle emitters
		GameObject evolveAnimObj = Instantiate(Resources.Load("Prefabs/EvolveScreen/EvolveAnimationCamera"),
			new Vector3(0,0,-9.88f),
			Quaternion.identity) as GameObject;
		
		// pass the script as an object
		EvolveAnimationController evolveAnim = evolveAnimObj.GetComponent<EvolveAnimationController>();

		// pass the data needed, this includes the cards involved in the evolution process
		evolveAnim.InitCard(cardData, pickedCard, cardMeta, orgAttack, orgDefense, orgStage);

		// wait for all processes to finish
		while(!evolveAnim.doneAnimation)
		{
			yield return null;
		}

		// swap the image of the evolving card to its next form
		evolvingCardInfo.gameObject.SetActive(true);

		// cardData.stage is already increased here, so the image shows the next form.
		cardData.cardMeta.loadImageToSprite(null,
			evolvingCardInfo.GetComponent<Image>(),
			cardData.stage - 1);

		// switch on the card that is being evolved and switch off the card
		// being used as material fro evolution
		card2Panel.gameObject.SetActive(true);

		Color newColor = evolveCardInfo.gameObject.GetComponent<Image>().color;
		newColor.a = 0.3f;
		evolveCardInfo.gameObject.GetComponent<Image>().color = newColor;

		// This depends on the prefab's child order. Child index 2 must be the overlay for a used
		// material card.
		evolveCardInfo.gameObject.transform.GetChild(2).gameObject.SetActive(true);

		// since the card is not used for the evolution anymore, we
		// switch off the script
		evolveCardInfo.enabled = false;

		// The fade out starts from 0.8 and drops 0.01 per frame, so it takes about 81 frames.
		screenColor.a = 0.8f;
		// fade out the effect screens
		while(layoverScreen.color.a >= 0f)
		{
			screenColor.a -= 0.01f;
			layoverScreen.color = screenColor;
			yield return null;
		}

		layoverScreen.gameObject.SetActive(false);

		if(isTutorialModeOn)
		{
			tutorial.ShowSpeedUpTutorial();
		}
	}

	// asks the player to confirm the evolution, warning him when an
	// avatar card or a card from a collection would be used up
	public void ShowEvolveConfirmation()
	{
		bool isConnected = ServerData.Instance.CheckInternetConnected(true);

		if(isConnected)
		{
			int cost = evolveCost;

			// if the player has enough silver..
			if(player.silver >= cost)
			{
				// ..prepare the confirmation panel's title and cost
				GameObject yesNo = Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel")) as GameObject;
				yesNo.transform.SetParent(canvas.gameObject.transform, false);

				ConfirmationManager yesNoManager = yesNo.GetComponent<ConfirmationManager>();

				string title = "Do you want to evolve this card?";

				// if one of the cards is the avatar, find the card that will replace it
				if(cardData.cardDataObjectId == player.avatarCardID
					|| selectedCardData.cardDataObjectId == player.avatarCardID)
				{
					strongestCard = player.FindStrongestCard(cardData, selectedCardData, null);

					if(strongestCard != null)
					{
						title = "You are trying to evolve an avatar card. <color=red>" + strongestCard.name + "</color> will be your new avatar.";
					}
				}
				else
				{
					// warn the player when the sacrificed ability card belongs to a collection
					if(selectedCardData.cardMeta.type == 2
						&& Values.IsBelongingToCollections(selectedCardData))
					{
						title = "<color=red>" + selectedCardData.cardMeta.name + "</color> belongs to a collection. Do you still want to sacrifice it?";
					}
				}

				yesNoManager.Init(title,
					delegate{ EvolveButton(); },
					"silver",
					cost);

				// In the tutorial the close button is hidden, so the player must confirm to go on.
				if(isTutorialModeOn)
				{
					tutorial.NextTutorial();
					yesNoManager.closeButton.gameObject.SetActive(false);
					Util.ResetPhysicalBackButton();
				}
			}
			else // else redirect him to the store
			{
				// Store tab 2 is used for silver and tab 1 for gold.
				Values.currStoreTab = 2;
				topBar.LoadStoreMessage(storePackType.silver);
			}
		}
	}

	/* this function changes the evolveState back to false, e.g.
	   it is no longer being evolved */
	public static void ChangeEvolveStatus(CardData evolvingCard,PlayerData playerData) 
	{
		// set the variable that determines if it is being evolved to false
		evolvingCard.isEvolving = false;
		
		// save the card to the server
		evolvingCard.saveToServerObject(playerData.myCards);
	}

	/* the logic for the evolution of the card is here ->
		1. calculate new attack of the card based on the material and the card itself
		2. calculate the new defense in the same manner as the previous attack
		3. the new stage should be just one higher than the card before the evolution
		4. logic on how to edit the status bars and texts related to it.
	 */
	public static void EvolveCard(CardData evolvingCard, CardData card2, PlayerData playerData,
	                              Text attack,
	                              Text defense,
	                              Text stage,
	                              bool isUpdatingCardUI)
	{
		// Attack and defense are computed before the stage changes. The rate is chosen by card
		// type, not by stage.
		evolvingCard.attack = CalculateNewAttack(evolvingCard, card2);
		evolvingCard.defense = CalculateNewDefense(evolvingCard, card2);
		evolvingCard.stage = CalculateNewStage(evolvingCard.stage);
		evolvingCard.isNew = false;

		if(ServerData.Instance.my_player.newCards.Contains(evolvingCard))
		{
			ServerData.Instance.my_player.newCards.Remove(evolvingCard);
		}

		// Only type 3 cards merge their remaining uses.
		if(evolvingCard.cardMeta.type == 3)
		{
			evolvingCard.numConsumable = CalculateNewNumConsumables(evolvingCard.numConsumable, card2.numConsumable);
		}
		playerData.CheckAndUpdateDailyQuest(Values.dq_evolve, 1);

		// The card is saved to whichever collection it is in now. EvolveButton has already moved
		// it out of the deck by this point.
		if(evolvingCard.inDeck == true)
		{
			evolvingCard.saveToServerObject(playerData.myDeck);
		}
		else
		{
			evolvingCard.saveToServerObject(playerData.myCards);
		}

		if(attack != null)
		{	
			if(isUpdatingCardUI)
			{
				attack.text = evolvingCard.attack.ToString();
			}
			else
			{
				attack.text = "attack: <color=red>" + evolvingCard.attack + "</color>";
			}
		}

		if(defense != null)
		{
			if(isUpdatingCardUI)
			{
				defense.text = evolvingCard.defense.ToString();
			}
			else
			{
				defense.text = "defense: <color=red>" + evolvingCard.defense + "</color>";
			}
		}

		if(stage != null)
		{
			if(isUpdatingCardUI)
			{
				stage.text = evolvingCard.stage.ToString();
			}
			else
			{
				stage.text = "stage: <color=red>" + evolvingCard.stage + "</color>";
			}
		}

		Dictionary<string, object> analytics = new Dictionary<string, object>();
		analytics.Add("mainCard", evolvingCard.cardMetaId);
		analytics.Add("secondCard", card2.cardMetaId);
		Util.LogEvents(Values.al_evolve, analytics);

		int evolveCount = 0;
		// The first evolve stores 1 without reading a value. The achievement is reported only when
		// the count reaches exactly 5.
		if(!PlayerPrefs.HasKey(Values.evolveCount))
		{
			PlayerPrefs.SetInt(Values.evolveCount, 1);
		}
		else
		{
			evolveCount = PlayerPrefs.GetInt(Values.evolveCount);
			evolveCount ++;
			PlayerPrefs.SetInt(Values.evolveCount, evolveCount);

			if(evolveCount == 5)
			{
				GameCenterUtil.ReportAchievement(Values.ach_evolveAndroid,100);
			}
		}
	}

	// apply the logic for calculation the new attack of the card
	public static int CalculateNewAttack(CardData mainCard, CardData mergedCard)
	{
		int amount = 0;

		// ability and artifact cards use their own rates,
		// all other card types are calculated the same way
		switch(mainCard.cardMeta.type)
		{
			case 2:
				// Example with a rate of 0.5: a main attack of 100 and a merged attack of 50 give
				// 100 + 25 = 125. The cast truncates the fractional part.
				amount = mainCard.attack + (int)(mergedCard.attack * Values.abilitiesEvolveRate);
				break;
			case 3:
				amount = mainCard.attack + (int)(mergedCard.attack * Values.artifactEvolveRate);
				break;
			default:
				amount = mainCard.attack + (int)(mergedCard.attack * Values.charEvolveRate);
				break;
		}
		return amount;
	}

	// apply the logic for calculating the new defense of the card
	public static int CalculateNewDefense(CardData mainCard, CardData mergedCard)
	{
		int amount = 0;

		// ability and artifact cards use their own rates,
		// all other card types are calculated the same way
		switch(mainCard.cardMeta.type)
		{
			case 2:
				amount = mainCard.defense + (int)(mergedCard.defense * Values.abilitiesEvolveRate);
				break;
			case 3:
				amount = mainCard.defense + (int)(mergedCard.defense * Values.artifactEvolveRate);
				break;
			default:
				amount = mainCard.defense + (int)(mergedCard.defense * Values.charEvolveRate);
				break;
		}
		return amount;
	}
	
	// apply the logic for calculating the increasing the stage
	public static int CalculateNewStage(int amount)
	{
		int newAmount = 0;

		newAmount = amount + 1;

		return newAmount;
	}

	// apply the logic for calculating artifact uses
	public static int CalculateNewNumConsumables(int amount1, int amount2)
	{
		int newAmount = 0;

		newAmount = amount1 + amount2;

		return newAmount;
	}

	// this function finishes the evolution instantly by contributing gold
	// to the evolution cost
	public void EvolveNow()
	{
		bool isConnected = ServerData.Instance.CheckInternetConnected(true);

		if(isConnected)
		{
			// get the amount to be used
			int cost = int.Parse(goldCostText.text);
			
			// if the player has enough gold..
			if(player.gold >= cost)
			{
				// ..remove the gold left behind,..
				player.gold -= cost;
				Dictionary<string, object>goldSpent = new Dictionary<string, object>();
				goldSpent.Add("location", "Evolve Speed Up");
				goldSpent.Add("amount", cost);
				Util.LogEvents(Values.al_goldSpent, goldSpent);
				
				// ..save the player,..
				player.savePlayer();
				topBar.ChangeGold();
				
				// ..stop the timer,..
				StopCoroutine("CountDown");

				// ..stop the evolve,..
				ChangeEvolveStatus(cardData,player);
				
				// ..and set the card to finish evolving
				cardData.justEvolved = true;

				timePanel.SetActive(false);

				checkStatusText.gameObject.SetActive(true);

				// we tell the user that the card has successfully evolved,..
				checkStatusText.text = "Your Card Has Been Successfully Evolved \n and Ready To Use";
				
				// ..since the timer is not running anymore, we also
				// cancel the local notification of finishing the evolve,..
				LocalNotificationUtil.CancelLocalNotification(Values.ln_evolve);

				Util.LogEvents(Values.al_speedUpEvolve, null);

				if(isTutorialModeOn)
				{
					tutorial.ShowTutorialDone();
				}
			}
		}
	}

	public static void DestroyYesNoPanel(GameObject gO)
	{
		Destroy(gO);
	}

	public void ShowEvolveNowConfirmation()
	{
		// The same label-based price as EvolveNow, parsed the same way.
		int cost = int.Parse(goldCostText.text);
		
		// if the player has enough gold..
		if(player.gold >= cost) 
		{
			// ..prepare the confirmation panel's title and cost
			GameObject yesNo = Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel")) as GameObject;
			yesNo.transform.SetParent(canvas.gameObject.transform, false);

			ConfirmationManager yesNoManager = yesNo.GetComponent<ConfirmationManager>();
			
			string title;
			
			title = "Do you want to Finish the Evolution of this Card Now?";

			yesNoManager.Init(title,
				delegate{ EvolveNow(); },
				"gold",
				cost);

			if(isTutorialModeOn)
			{
				tutorial.NextTutorial();
				yesNoManager.closeButton.gameObject.SetActive(false);
			}
		}
		else // else redirect him to the store
		{
			Values.currStoreTab = 1;
			topBar.LoadStoreMessage(storePackType.gold);
		}
	}

	public void UpdateStats()
	{
		int tempAttack = cardData.attack;
		int tempDefense = cardData.defense;
		int tempStage = cardData.stage;
		int tempAmount = cardData.numConsumable;

		// if there is indeed a card selected to evolve..
		if(selectedCard != null)
		{
			// ..we recalculate the card object's attack...
			int resultAttack  = CalculateNewAttack(cardData, selectedCardData);
			
			// .. its defense...
			int resultDefense = CalculateNewDefense(cardData, selectedCardData);
			
			// .. its stage...
			int resultStage   = CalculateNewStage(tempStage);
			// This is computed for every card type, but it is only shown when the remaining label
			// is active, which happens for type 3 cards.
			int resultAmount  = CalculateNewNumConsumables(cardData.numConsumable, selectedCardData.numConsumable);
			
			// .. then update the card UI with the preview
			// of the new stats
			attackText.text = "attack: <color=red>" + resultAttack + "</color>";
			defenseText.text = "defense: <color=red>" + resultDefense + "</color>";
			stageText.text = "stage: <color=red>" + resultStage + "</color>";
			
			if(remainingText.gameObject.activeInHierarchy)
			{
				remainingText.text = "remaining: <color=red>" + resultAmount + "</color>";
			}
		}

		// if no card is selected, we show the original
		// stats in the card
		if(selectedCard == null)
		{
			attackText.text = "attack: <color=red>" + tempAttack + "</color>";
			defenseText.text = "defense: <color=red>" + tempDefense + "</color>";
			stageText.text = "stage: <color=red>" + tempStage + "</color>";
			
			if(remainingText.gameObject.activeInHierarchy)
			{
				remainingText.text = "remaining: <color=red>" + tempAmount + "</color>";
			}
		}
	}

	/// <summary>
	/// Unlike PureCountDown, this coroutine hides the timer's parent and cancels the evolve
	/// notification when it finishes.
	/// </summary>
	public static IEnumerator CountDown(float timer, 
		Text timerText, 
		CardData evolvingCard,
		PlayerData playerData)
	{
		while(timer > 0)
		{
			// Dividing by timeScale turns scaled frame time back into real seconds, so the
			// countdown keeps pace with the wall clock even when the game is slowed or sped up.
			if(Time.timeScale > 0f)
			{
				timer -= Time.deltaTime / Time.timeScale;
			}

			if(timerText != null)
			{
				// Worked split of 3725 seconds: hour 1, minute (3725 % 3600) / 60 = 2, second 125
				// % 60 = 5, shown as "01:02:05".
				int hour = (int)timer / 3600;
				int minute = (int)(timer % 3600) / 60;
				int seconds = ((int)(timer % 3600) % 60);
				
				timerText.text = hour.ToString("00") 
					+":"+ minute.ToString("00")
					+":"+ seconds.ToString("00");
			}
			
			yield return null;
		}

		if(timerText != null)
		{
			timerText.gameObject.transform.parent.gameObject.SetActive(false);
		}

		ChangeEvolveStatus(evolvingCard, playerData);

		LocalNotificationUtil.CancelLocalNotification(Values.ln_evolve);
		Debug.Log("Done Evolving Card");
	}
	
	/// <summary>
	/// This only updates the label. It does not hide the label or cancel the notification when it
	/// reaches zero.
	/// </summary>
	public static IEnumerator PureCountDown(float timer, 
		Text timerText)
	{
		while(timer > 0)
		{
			if(Time.timeScale > 0f)
			{
				timer -= Time.deltaTime / Time.timeScale;
			}
			
			if(timerText != null)
			{
				int hour = (int)timer / 3600;
				int minute = (int)(timer % 3600) / 60;
				int seconds = ((int)(timer % 3600) % 60);
				
				timerText.text = hour.ToString("00") 
					+":"+ minute.ToString("00")
					+":"+ seconds.ToString("00");
			}
			
			yield return null;
		}
	}

	// this is the base timer for all evolutions
	public static int GetTimer(CardData evolvingCard)
	{
		// get the rarity and stage of the card
		int itemRarity = evolvingCard.cardMeta.rarity;
		
		int timeStamp;

		switch(evolvingCard.stage)
		{
			// Stages 1 and 2 share the base time. Stage 5 and anything unlisted get the longest
			// wait.
			case 1:
				timeStamp = Values.evolveRarityBase; 
				break;
			case 2:
				timeStamp = Values.evolveRarityBase;
				break;
			case 3:
				timeStamp = 14400;
				break;
			case 4:
				timeStamp = 28800;
				break;
			default:
				timeStamp = 57600; 
				break;
		}

		// make rarer cards have a longer waiting time to evolve
		if(itemRarity == 30)
		{
			// Rarity 30 applies the modifier once and rarity 40 applies it twice. Other rarities
			// keep the base time. The cast truncates fractional seconds.
			timeStamp = (int)(timeStamp * Values.evolveRarityModifier);
		}
		else if(itemRarity == 40)
		{
			timeStamp = (int)(timeStamp * Values.evolveRarityModifier * Values.evolveRarityModifier);
		}
		
		return timeStamp;
	}

	// this converts hours, minutes and seconds into seconds
	private int ConvertToSecond( int hour, int minute,int second)
	{
		int conv = 0;
		conv = (3600* hour) + (60*minute) + (second);
		return conv;
	}

	// logic for the spinButton. this redirects the player
	// to another scene where he can get a new card to
	// evolve his card with.
	public void SpinButton()
	{
		player.wheelCardSelectedId = cardMeta.objectID;
		Util.loadScene(Values.scenes[Values.scn_wheelOfFortune]);
	}

	// display a panel to tell the player that he has no 
	// card to evolve the card with
	public void OpenNotification()
	{
		StartCoroutine(Open());
	} 

	// hide the panel
	public void CloseNotification()
	{
		StartCoroutine(Close());
	}

	// the animation for displaying the panel
	public IEnumerator Open()
	{

		notEnoughPanel.gameObject.SetActive(true);
		notEnoughPanel.localScale = new Vector3(0.5f,0.5f,0.5f);
		
		// Scaling up at 3 units per second from 0.5 to 1 takes about 0.17 seconds.
		while(notEnoughPanel.localScale.x < 1.0f)
		{
			notEnoughPanel.localScale = Vector3.MoveTowards(notEnoughPanel.localScale, 
			                                                Vector3.one,
			                                                3 * Time.deltaTime);
			yield return null;
		}
	}

	// the animation for hiding the panel
	public IEnumerator Close()
	{
		// The panel shrinks back to half size before it is deactivated, so the next Open starts
		// from the same scale.
		while(notEnoughPanel.localScale.x > 0.5f)
		{
			notEnoughPanel.localScale = Vector3.MoveTowards(notEnoughPanel.localScale, 
			                                                new Vector3(0.5f,0.5f,0.5f),
			                                                3 * Time.deltaTime);
			yield return null;
		}
		
		notEnoughPanel.gameObject.SetActive(false);
	}

	// debugging functions
	public void ActivateTutorial()
	{
		// Clears the stored flag and resets evolveTutDone, so the tutorial runs again the next
		// time the scene loads with a candidate card.
		if(PlayerPrefs.HasKey("ActivateEvolveTutorial"))
		{
			PlayerPrefs.DeleteKey("ActivateEvolveTutorial");
		}
		
		player.evolveTutDone = false;
		player.savePlayer();
	}

	// get the time left for the card to be evolved 
	// ie: when timer is 3 mins(180sec) and was 150 seconds since life
	// the timestampleft is 180secs -150 secs = 30 seconds left
	public static int GetRemainingTime(CardData evolvingCard, 
		PlayerData myPlayer)
	{
		int remainingTime;
		int timeStamp;

		System.DateTime evolveDate;
		System.DateTime currDate;
		
		float runningTime = 0f;
		
		// get Max time available
		timeStamp = GetTimer(evolvingCard);
		
		// get the current running seconds of the app
		runningTime = ServerData.Instance.runningTime;


		// use the rime started variable as the starting time
		// and then add the running time to get the current time
		currDate = myPlayer.serverDateTime.AddSeconds((double)runningTime);
		evolveDate = evolvingCard.evolveDate;
		
		Debug.Log("CURRENT DATE: " + RestObject.CreateDate(currDate).ToString());
		Debug.Log("EVOLVE DATE: " + RestObject.CreateDate(evolveDate).ToString());
		
		System.TimeSpan ts =  currDate.Subtract(evolveDate);
		Debug.Log("MAX TIMER: "+timeStamp+" SECONDS REMAINING: "+ts.TotalSeconds);
		
		// Remaining time is the full duration for the current stage minus the time since
		// evolveDate. With a 180 s timer and 150 s elapsed, 30 s are left.
		remainingTime = timeStamp - ((int)ts.TotalSeconds);
		
		// An evolution that finished while the app was closed gives a negative value. It is
		// clamped so the countdown loops end at once.
		if(remainingTime < 0)
		{
			remainingTime = 0;
		}
		return remainingTime;
	}

	private int GetEvolveCost(int stage)
	{
		// The cost grows geometrically with stage. Stage 1 pays evolveCost * modifier^0 =
		// evolveCost, and stage 3 pays evolveCost * modifier^2, truncated to an int.
		return (int)((float)Values.evolveCost * 
			Mathf.Pow((float)Values.evolveCostModifier,(float)(stage - 1)));
	}

	private void SetSpeedUpCost(int stage)
	{
		switch(stage)
		{
		case 1:
			goldCostText.text = Values.evolveSpeedUpCosts[0].ToString();
			break;
		case 2:
			goldCostText.text = Values.evolveSpeedUpCosts[1].ToString();
			break;
		case 3:
			goldCostText.text = Values.evolveSpeedUpCosts[2].ToString();
			break;
		case 4:
			goldCostText.text = Values.evolveSpeedUpCosts[3].ToString();
			break;
		case 5:
		// Stage 5 and above reuse the fourth price, so evolveSpeedUpCosts needs at least four
		// entries. Stage 0 or a negative stage also lands here.
		default:
			goldCostText.text = Values.evolveSpeedUpCosts[3].ToString();
			break;
		}
	}
}
