/*
 * Fills one collection row of a card-collection screen from a CollectionsMeta and its state. Init
 * counts which listed cards the player owns, sets up each card slot and the reward card through
 * CardInfo, and sets the lock, progress and claim-button visuals to match. Ownership is looked up
 * through GetCardData, first in the player's cards and then in the deck. For limited collections
 * with an expiry date, a TimerScript on the progress text counts down and calls
 * HandleExpiredCollections when the time runs out. While the object is enabled, CloseSubMenu
 * listens to the static tab-change event.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class CollectionDetail : MonoBehaviour {

	public Sprite claimSprite, notCompletedSprite;
	public CollectionState collectionState;
	public CardMeta cardMeta;
	public CardData cardData;
	public string collectionID;
	public Text collectionName;
	public Image[] cards;
	public Text[] cardCountText;

	public Image rewardCard;
	public Text rewardGoldText, rewardSilverText;

	public Image buttonImage;
	public Button claimButton;
	public int unlockLevel, unlockSeason;

	//The reward costs of the colection
	public int rewardXP;
	public int rewardGold;
	public int rewardSilver;

	public GameObject subMenuPanel;
	public List<Transform> subMenuPositions = new List<Transform>();
	public GameObject subMenu, lockPanel;

	private OpenCardDetail cardDetailCanvas;
	private CardCollectionsPanelManager cardCollectionManager;

	public Text levelReqText;
	public Text collectedText;
	public bool isVisible;
	private bool runOnce = true, runCheck = true;
	private ScrollRect parentScrollRect;
	public int childrenCount;
	public int collectionType;
	public int collIndex;
	public float posPerColl;
	public float collPos;
	public HorizontalLayoutGroup cardPanel;

	float screenRatio;
	float baseScreenRatio = 1.33f;
	float baseWidth = 88;
	float baseSpacing = 15f;

	// Use this for initialization
	void Start () {
		// Only children that are active when Start runs become submenu slots, so slots enabled
		// later are never cleaned up by CloseSubMenu.
		for (int i = 0; i < subMenuPanel.transform.childCount; i++) {
			if (subMenuPanel.transform.GetChild (i).gameObject.activeSelf) {
				subMenuPositions.Add (subMenuPanel.transform.GetChild (i).transform);
			}
		}

		// A scene object named "Script" must exist and carry both components, or these lookups
		// fail.
		cardCollectionManager = GameObject.Find ("Script").GetComponent<CardCollectionsPanelManager> ();
		cardDetailCanvas = GameObject.Find("Script").GetComponent<OpenCardDetail>();
		parentScrollRect = transform.parent.transform.GetComponentInParent<ScrollRect>();
		
				screenRatio = (float)Screen.width / (float)Screen.height;

						// Spacing grows by 1.8 for every 0.1 of aspect ratio above 1.33. At 16:9
						// the ratio is about 1.778, so 15 + (0.448 / 0.1 * 1.8) gives about 23.1.
						// At 4:3 it stays near 15.
						float calculatedSpacing = baseSpacing + ((screenRatio - baseScreenRatio) / 0.1f * 1.8f);
				cardPanel.spacing = calculatedSpacing;
	}

	//called when all the collections have been fetched from the server to initialiase the collection
	public void Init (CollectionsMeta collection, CollectionState state) {
		//this is the count of cards in each collection
		int totalCountInCollection = 0;
        int collectedCards = 0;

		gameObject.name = collection.name;
		collectionName.text = collection.name;

		collectionID = collection.objectID;
		collectionState = state;


		switch (state) {
		case CollectionState.LOCKED:
			collectedText.gameObject.SetActive(false);

			// If the player has already reached the unlock season, only the level is shown as
			// missing.
			if (ServerData.Instance.my_player.seasonIdx >= collection.unlockSeason) {
				levelReqText.text = "Required level <color=red>" + collection.unlockLevel + "</color> to unlock this collection";
			} else {
				levelReqText.text = "Required level <color=red>" + collection.unlockLevel + "</color> and season <color=red>" + collection.unlockSeason + "</color> to unlock this collection";
			}
			lockPanel.SetActive (true);
			break;
		default:
			collectedText.gameObject.SetActive (true);
			lockPanel.SetActive (false);
			break;
		}

		// The cards image array needs at least as many slots as collection.cards has entries. Null
		// entries blank their slot and are not counted.
		for (int i = 0; i < collection.cards.Length; i++) {
			if (collection.cards[i] != null) {
				totalCountInCollection++;
                // This static counter adds up across every collection that runs Init, and the
                // reward card adds one more.
                CardCollectionsManager.totalCardsAtBeginning++;

				CardMeta cardMeta = ServerData.Instance.cardsMetaList[collection.cards[i]];
				collectionType = cardMeta.type;
				CardData cardData = GetCardData(cardMeta);
				
				if (cardData != null) {
					collectedCards++;
				}

				cards[i].gameObject.GetComponent<CardInfo>().InitCard(cardMeta, cardData);
			} else {
				cards[i].gameObject.GetComponent<CardInfo>().InitCard(null, null);
			}
		}
        // The ratio is stored on the meta and read just below to lock the reward card. For
        // example, 3 of 4 owned gives 0.75, so the reward stays locked.
        collection.collectedPercentage = (float)collectedCards / (float)totalCountInCollection;

		//for the reward cards
		if (collection.rewardCard != null && ServerData.Instance.cardsMetaList.ContainsKey(collection.rewardCard)) {
			CardMeta cardMeta = ServerData.Instance.cardsMetaList[collection.rewardCard];
			CardData cardData = GetCardData(cardMeta);
			CardInfo cardInfo = rewardCard.gameObject.GetComponent<CardInfo>();
			cardInfo.InitCard(cardMeta, null);
            CardCollectionsManager.totalCardsAtBeginning++;

            if (collection.collectedPercentage < 1.0f)
            {
				cardInfo.lockedStateVisualizer.gameObject.SetActive(true);
			}

			rewardXP = collection.rewardXP; rewardGold = collection.rewardGold; rewardSilver = collection.rewardSilver;
			rewardGoldText.text = "+" + rewardGold;
			rewardSilverText.text = "+" + rewardSilver;
		} else {
			rewardCard.gameObject.GetComponent<CardInfo>().InitCard(null, null);
		}

		switch (state) {
		case CollectionState.AVAILABLE:
		case CollectionState.COMPLETED:
			// Claiming is offered only when the player now owns every card.
			if (collectedCards >= totalCountInCollection) {
				buttonImage.sprite = claimSprite;
				claimButton.interactable = true;
			} else {
				buttonImage.sprite = notCompletedSprite;
				claimButton.interactable = false;
			}

			break;
		}

		// Limited collections that can be claimed right now move to the top of the list.
		if (collection.isLimited && claimButton.interactable) {
			transform.SetAsFirstSibling();
		}


        if (state == CollectionState.CLAIMED)
        {
			claimButton.gameObject.SetActive (false);
		}
        
		if (state != CollectionState.LOCKED) {
			if(state == CollectionState.CLAIMED) {
				// A claimed collection always shows the full count, whatever the player owns now.
				collectedText.text = totalCountInCollection.ToString() + "/" + totalCountInCollection.ToString() + " collected";
			} else {
				collectedText.text = collectedCards.ToString() + "/" + totalCountInCollection.ToString() + " collected";
			}

			// The countdown only starts when the expiry year is later than 2014.
			if (collection.isLimited && collection.expiredAt.Year > 2014) {
				TimeSpan ts = collection.expiredAt.Subtract(ServerData.Instance.GetCurrentServerTime());
				float remainingTime = (float)ts.TotalSeconds;

				ActivateTimer(collection);
			}

		}
	}

	void OnEnable() {
		CardCollectionsManager.OnTabChange += CloseSubMenu;
        // Only the first three siblings are marked visible on enable.
        if (transform.GetSiblingIndex() <= 2) isVisible = true;
	}

	void OnDisable() {
		// Unsubscribing here keeps the static event from calling a disabled or destroyed detail.
		CardCollectionsManager.OnTabChange -= CloseSubMenu;
	}

	// Update is called once per frame
	void Update () {
	}

    public void CloseSubMenu()
    {
		if (subMenuPanel != null && subMenuPanel.activeInHierarchy) {
			for (int i = 0; i < subMenuPositions.Count; i++) {
				
				if (subMenuPositions [i].childCount > 0) {
					// Destroys the first child in each recorded slot before the panel is hidden.
					Destroy (subMenuPositions [i].GetChild (0).gameObject);
				}
			}
			subMenuPanel.SetActive (false);
		}
	}

	public void OpenLockedCard() {
		cardDetailCanvas.OpenCardDetailPanel(null, null);
	}

	public void UpdateCollectionState(CollectionState state) {
		switch (state)
        {
			case CollectionState.AVAILABLE:
				lockPanel.SetActive(false);
				break;
			default:
				lockPanel.gameObject.SetActive(true);
				buttonImage.gameObject.SetActive(true);
				levelReqText.text = "Required level <color=red>" + unlockLevel + "</color> and season <color=red>" + unlockSeason + "</color> to unlock this collection";
				break;
			case CollectionState.CLAIMED:
				buttonImage.gameObject.SetActive(false);
				break;
		}
	}

	/// <summary>
	/// Does a linear search for the first card whose cardMetaId matches. It checks myCards first
	/// and falls back to myDeck. It returns null if the card is in neither.
	/// </summary>
	CardData GetCardData (CardMeta cardMeta) {
		CardData cardData = null;
		foreach (KeyValuePair<string, CardData> pair in ServerData.Instance.my_player.myCards)
		{
			CardData card = pair.Value;
			if (card.cardMetaId == cardMeta.objectID) {
				cardData = card;
				break;
			}
		}

		if (cardData == null) {
			foreach (KeyValuePair<string, CardData> pair in ServerData.Instance.my_player.myDeck)
			{
				CardData card = pair.Value;
				if (card.cardMetaId == cardMeta.objectID) {
					cardData = card;
					break;
				}
			}
		}

		return cardData;
	}
    

    public void HandleExpiredCollections() {
		Debug.Log ("HANDLE EXPIRED COLLECTIONS");
		//in case it is completed and they are not yet claimed
		if (!claimButton.interactable) {
			collectedText.gameObject.SetActive(false);
			levelReqText.text = "<color=red>EXPIRED</color>";
			lockPanel.SetActive (true);
		} else {
			collectedText.text = "<color=red>expired. claim you reward now!</color>";
		}
	}

	public void ActivateTimer(CollectionsMeta collection){
		collectedText.GetComponent<TimerScript>().Init(collection,this);
	}
}
