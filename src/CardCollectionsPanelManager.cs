/*
 * Builds the card-collection screen once server data is ready and manages its tabs. Start launches
 * a coroutine that waits for Values.serverInitComplete. It then turns each collection in
 * ServerData.Instance.all_collections into an instance of the collectionPanel prefab and files it
 * under the available, locked or claimed tab. Each panel is filled with owned-card state, progress
 * text, claim-button state and rewards. When the loop ends the available tab is shown, the others
 * are hidden and doneLoading becomes true. Open scales the collections panel up, and TabChanging
 * raises the static OnTabChange event for its subscribers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class CardCollectionsPanelManager : MonoBehaviour
{
    public delegate void TabChange();
    /// <summary>
    /// Static, so one subscriber list is shared by every instance; it is raised from TabChanging
    /// and holds null while nothing is subscribed.
    /// </summary>
    public static TabChange OnTabChange;

	public GameObject availablePanel;
	public GameObject lockedPanel;
	public GameObject claimedPanel;
    public GameObject limitedPanel;
    public GameObject collectionPanel;
    public GameObject cardCollectionPanel;

	public Button availableButton;
	public Color orgColor;

	public GameObject cardDetailPanel;
    public GameObject stealPanel;

    private ServerData server;
	private int totalCollections;

	private ScrollRect panelScrollRect;
	/// <summary>
	/// Set to true only at the end of CreateCollectionsPanel, after every panel is built and the
	/// tabs are set, so other code can poll it to know the screen is ready.
	/// </summary>
	public bool doneLoading = false;

	// Use this for initialization
	private void Start ()
	{
        // StartCoroutine runs the coroutine up to its first yield at once, so if server data is
        // already ready the whole screen is built before the next line runs.
        StartCoroutine(CreateCollectionsPanel());
        panelScrollRect = availablePanel.transform.parent.GetComponent<ScrollRect>();
    }

	// Update is called once per frame
    private void Update()
    {
    }

	private IEnumerator CreateCollectionsPanel()
	{
		// Yields one frame at a time until server data is in; everything below reads
		// ServerData.Instance and would see incomplete data without this wait.
		while (!Values.serverInitComplete())
		{
			yield return null;
		}

        CollectionMetaList collectionMeta = ServerData.Instance.all_collections;
		PlayerData player = ServerData.Instance.my_player;
		int playerLevel = player.level;
        int playerSeason = player.seasonIdx;
		Dictionary<string, CardMeta> cardMetaInfo = ServerData.Instance.cardsMetaList;

		totalCollections = collectionMeta.Count ();

		int availableCount = 0;
		int lockedCount = 0;

		for (int i = 0; i < totalCollections; i++)
		{
            // A collection is skipped entirely, with no panel created, if any of its cards or its
            // reward card has metadata whose hasurl is false; card ids missing from cardMetaInfo
            // do not disqualify it.
            bool goodCollection = true;
			CollectionsMeta collection = collectionMeta.cardCollections[i];

            for (int j = 0; j < collection.cards.Length; j++)
            {
                if (collection.cards[j] != null)
                {
                    if (cardMetaInfo.ContainsKey(collection.cards[j]))
                    {
                        if (!cardMetaInfo[collection.cards[j]].hasurl)
                        {
                            goodCollection = false;
                            break;
                        }
                    }
                }
            }

            if (collection.rewardCard != null && cardMetaInfo.ContainsKey(collection.rewardCard))
            {
                if (!cardMetaInfo[collection.rewardCard].hasurl)
                {
                    goodCollection = false;
                }
            }

            if (goodCollection)
            {
                GameObject panel = Instantiate<GameObject>(collectionPanel);
                CollectionDetail detail = panel.GetComponent<CollectionDetail>();

                int collectionLevel = collection.unlockLevel;
                detail.unlockLevel = collectionLevel;

                int collectionSeason = collection.unlockSeason;
                detail.unlockSeason = collectionSeason;

                // Level is checked before season: a player at level 10 in season 2 sees a
                // collection with unlock level 8 and season 3 as locked, and one with unlock level
                // 12 as locked whatever its season.
                if ((collectionLevel <= playerLevel))
                {
                    if (collectionSeason <= playerSeason)
                    {
                        availableCount++;
                        detail.collectionState = CollectionState.AVAILABLE;
                        detail.UpdateCollectionState(detail.collectionState);
                        // Visibility uses i, the collection's position in the full list, so only
                        // collections at positions 0 to 3 are marked visible here, regardless of
                        // how many available ones come before them.
                        if (i <= 3)
                        {
                            detail.isVisible = true;
                        }
                        else
                        {
                            detail.isVisible = false;
                        }

                        PlaceCollections(panel, availablePanel);
                    }
                    else
                    {
                        lockedCount++;
                        detail.collectionState = CollectionState.LOCKED;

                        detail.UpdateCollectionState(detail.collectionState);
                        // lockedCount is shared by both locked branches, so only the first five
                        // locked collections in list order are marked visible.
                        if (lockedCount <= 5)
                        {
                            detail.isVisible = true;
                        }
                        else
                        {
                            detail.isVisible = false;
                        }

                        PlaceCollections(panel, lockedPanel);
                    }
                }
                else
                {
                    lockedCount++;
                    detail.collectionState = CollectionState.LOCKED;
                    detail.UpdateCollectionState(detail.collectionState);
                    detail.isVisible = false;
                    if (lockedCount <= 5)
                    {
                        detail.isVisible = true;
                    }
                    else
                    {
                        detail.isVisible = false;
                    }

                    PlaceCollections(panel, lockedPanel);
                }

                // A collection whose objectID is a key in the player's collectionsDict becomes
                // claimed whatever state was set above, and its panel moves from the available or
                // locked tab to the claimed tab; UpdateCollectionState for this state is applied
                // further down, after the card slots are filled.
                foreach (KeyValuePair<string, PlayerCollectionData> playerCollection in player.collectionsDict)
                {
                    string collectionID = playerCollection.Key;
                    if (collectionID == collection.objectID)
                    {
                        detail.collectionState = CollectionState.CLAIMED;
                        PlaceCollections(panel, claimedPanel);

                    }
                }

                //Track the count and total card in collections
                int count = 0;
                int totalCard = 0;

                // detail.cards is indexed in step with collection.cards, so the prefab needs at
                // least as many card images as the collection has entries; null entries count
                // toward nothing and leave a slot whose button cannot be pressed.
                for (int j = 0; j < collection.cards.Length; j++)
                {
                    if (collection.cards[j] != null)
                    {
                        totalCard++;

                        CardMeta card = null;
                        if (cardMetaInfo.ContainsKey(collection.cards[j]))
                        {
                            card = cardMetaInfo[collection.cards[j]];
                            detail.cards[j].gameObject.GetComponent<CardInfo>().InitCardMeta(card);
                        }
						
                        // A slot is raised to full alpha only when the player owns a card with
                        // this metadata id in myCards or myDeck; if both hold one, the myDeck
                        // match is applied last, so its data is what the slot keeps.
                        Color newColor = detail.cards[j].color;
                        newColor.a = 1;

                        foreach (KeyValuePair<string, CardData> cardData in player.myCards)
                        {
                            CardData cardDataInfo = cardData.Value;
                            if (cardDataInfo.cardMetaId == collection.cards[j])
                            {
                                detail.cards[j].color = newColor;
                                detail.cards[j].gameObject.GetComponent<CardInfo>().InitCardData(cardDataInfo);
                            }
                        }

                        foreach (KeyValuePair<string, CardData> cardData in player.myDeck)
                        {
                            CardData cardDataInfo = cardData.Value;
                            if (cardDataInfo.cardMetaId == collection.cards[j])
                            {
                                detail.cards[j].color = newColor;
                                detail.cards[j].gameObject.GetComponent<CardInfo>().InitCardData(cardDataInfo);
                            }
                        }
                    }
                    else
                    {
                        detail.cards[j].gameObject.GetComponent<Button>().interactable = false;
                    }
                }

                // Counts every slot image at full alpha; owned slots were raised to alpha 1 above,
                // and unowned slots keep the prefab colour, so they stay uncounted only when that
                // colour has alpha below 1.
                foreach (Image img in detail.cards)
                {
                    Color c = img.color;

                    if (c.a >= 1)
                    {
                        count++;
                    }
                }

                // Example: five non-null cards with three owned gives "3/5 Collected". Locked
                // collections show no progress text.
                if (detail.collectionState != CollectionState.LOCKED)
                {
                    detail.collectedText.text = count.ToString() + "/" + totalCard.ToString() + " Collected";
                }
                else
                {
                    detail.collectedText.text = string.Empty;
                }

                //Set the actiavte claimButton when all cards are collected
                if (count >= totalCard)
                {
                    // The claim button turns on once full-alpha slots reach the number of non-null
                    // cards; a collection with no non-null cards has a total of 0, so it is
                    // claimable at once.
                    detail.buttonImage.sprite = detail.claimSprite;
                    detail.claimButton.interactable = true;
                }
                else
                {
                    detail.buttonImage.sprite = detail.notCompletedSprite;
                    detail.claimButton.interactable = false;
                }

                if (detail.collectionState == CollectionState.CLAIMED)
                {
                    detail.UpdateCollectionState(detail.collectionState);
                }

                if (collection.rewardCard != null && cardMetaInfo.ContainsKey(collection.rewardCard))
                {

                    // A reward card id that is not in cardMetaInfo is not shown on the panel.
                    CardMeta rewardCardMeta = cardMetaInfo[collection.rewardCard];
                    CardData rewardCardData = null;
                    // Before a claim the reward slot gets only metadata; after a claim it also
                    // gets the player's own copy, searched first in myCards and then in myDeck,
                    // taking the first match.
                    if (detail.collectionState != CollectionState.CLAIMED)
                    {
                        detail.rewardCard.gameObject.GetComponent<CardInfo>().InitCardMeta(rewardCardMeta);
                    }

                    if (detail.collectionState == CollectionState.CLAIMED)
                    {
                        foreach (KeyValuePair<string, CardData> cardData in player.myCards)
                        {
                            CardData cardDataInfo = cardData.Value;
                            if (cardDataInfo.cardMetaId == rewardCardMeta.objectID)
                            {
                                rewardCardData = cardDataInfo;
                                break;
                            }
                        }

                        if (rewardCardData == null)
                        {
                            foreach (KeyValuePair<string, CardData> cardData in player.myDeck)
                            {
                                CardData cardDataInfo = cardData.Value;
                                if (cardDataInfo.cardMetaId == rewardCardMeta.objectID)
                                {
                                    rewardCardData = cardDataInfo;
                                    break;
                                }
                            }
                        }

                        detail.rewardCard.gameObject.GetComponent<CardInfo>().InitCardMeta(rewardCardMeta);
                        if (rewardCardData != null)
                        {
                            detail.rewardCard.gameObject.GetComponent<CardInfo>().InitCardData(rewardCardData);
                        }
                    }
                }

                // Reward amounts are copied onto the detail; the gold and silver labels get a plus
                // sign, so 50 gold reads "+50", while XP gets no label here.
                detail.rewardXP = collection.rewardXP;
                detail.rewardGold = collection.rewardGold;
                detail.rewardSilver = collection.rewardSilver;
                detail.rewardGoldText.text = "+" + detail.rewardGold.ToString();
                detail.rewardSilverText.text = "+" + detail.rewardSilver.ToString();

                detail.collectionName.text = collection.name;
                detail.collectionID = collection.objectID;
            }
        }

        // After the loop the available tab is the one shown: its scroll area is active and its
        // button is disabled with red text. The locked, claimed and limited tabs' scroll areas are
        // hidden.
        availablePanel.transform.parent.gameObject.SetActive (true);
		availableButton.interactable = false;
		availableButton.GetComponentInChildren<Text>().color = Color.red;

		lockedPanel.transform.parent.gameObject.SetActive (false);
		claimedPanel.transform.parent.gameObject.SetActive (false);
        limitedPanel.transform.parent.gameObject.SetActive(false);

		doneLoading = true;
    }

	public void PlaceCollections (GameObject obj, GameObject parent)
	{
		// worldPositionStays is false, so the panel keeps its local position, rotation and scale
		// under the new parent rather than being adjusted to hold its world placement; each call
		// re-parents, so the latest call decides the tab.
		obj.transform.SetParent (parent.transform, false);
	}

	public void SetFontColorToRed(Text text)
	{
		// Red is the same label colour given to the available tab's button when loading finishes.
		text.color = Color.red;
	}

	public void SetFontColorToGrey(Text text)
	{
		text.color = Color.grey;
	}

    public void OpenCardCollectionsPanel()
    {
        // Activates cardCollectionPanel and grows it from a tenth of its size to full size.
        StartCoroutine(Open());
    }

    IEnumerator Open()
    {
        cardCollectionPanel.SetActive(true);
        RectTransform cardCollectionPanelRect = cardCollectionPanel.GetComponent<RectTransform>();

        cardCollectionPanelRect.localScale = new Vector3(.1f, .1f, .1f);
        while (cardCollectionPanelRect.localScale.x < 1.0f)
        {
            // MoveTowards limits the step by the length of the whole vector, about 1.56 from 0.1
            // to 1 on all three axes, so at 5 units per second the open takes about 0.31 seconds;
            // it lands exactly on Vector3.one, which ends the loop.
            cardCollectionPanelRect.localScale = Vector3.MoveTowards(cardCollectionPanelRect.localScale, Vector3.one, 5 * Time.deltaTime);
            yield return null;
        }
    }

    public void TabChanging()
    {
        // Skipped when no handler is subscribed, because invoking a null delegate throws.
        if(OnTabChange != null)
        {
            OnTabChange();
        }
    }
}
