/*
 * Drives one card slot inside a collection panel. InitCard, or InitCardMeta and InitCardData,
 * store the slot's card metadata and the player's copy. InitCard also registers the slot's image
 * and frame data in lists on the CardCollectionsManager found on the object named "Script". Start
 * looks up that manager, the card-detail opener and the parent CollectionDetail's submenu prefab
 * and positions. On tap, OpenCard either opens a submenu for a slot whose locked visualizer is
 * showing, or passes the card ids through static fields of OpenCardDetail, clears the card's new
 * flag and opens the detail panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CardInfo : MonoBehaviour
{
	public CardData cardData;
	public CardMeta cardMeta;
    public string cardMetaID;
    public string cardDataID;

	public GameObject subMenuPanel;

    public Image border;
    public Image pentagram;
    public Image lockedStateVisualizer;

	private Image cardImage;
	private GameObject subMenu;

	private OpenCardDetail cardDetailCanvas;
	
	private CollectionDetail collectionDetail;

	private List<Transform> subMenuPos = new List<Transform>();

    private CardCollectionsManager cCManager;

	private bool runOnce = true;

    private GameSound sounds;

    public void InitCardMeta(CardMeta cardMeta)
    {
        this.cardMeta = cardMeta;
        cardMetaID = this.cardMeta.objectID;
    }

    /// <summary>
    /// A null cardData leaves any earlier data and id in place.
    /// </summary>
    public void InitCardData (CardData cardData)
    {
        if (cardData != null)
        {
            this.cardData = cardData;
            cardDataID = this.cardData.cardDataObjectId;
        }
    }

	// Use this for initialization
	private void Start ()
	{
		// cardImage is set only here, so SetAlpha works only after Start has run.
		cardImage = GetComponent<Image>();

		cardDetailCanvas = GameObject.Find("Script").GetComponent<OpenCardDetail>();
        cCManager = GameObject.Find("Script").GetComponent<CardCollectionsManager>();

		// The search starts at the slot's parent and goes upward, so the CollectionDetail must be
		// on the parent or one of its ancestors.
		collectionDetail = transform.parent.GetComponentInParent<CollectionDetail>();
		subMenu = collectionDetail.subMenu;
		subMenuPos = collectionDetail.subMenuPositions;

        if (GameObject.Find("soundObj") != null)
        {
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        }
    }

	public void InitCard(CardMeta cardMeta, CardData cardData)
	{
		Image thisImage = GetComponent<Image>();

        // The manager is looked up here as well as in Start, so this method does not depend on
        // Start having run first.
        cCManager = GameObject.Find("Script").GetComponent<CardCollectionsManager>();
        cCManager.availImages.Add(thisImage);

        CollectionDetail detail = transform.parent.GetComponentInParent<CollectionDetail>();

        if (cardMeta != null)
        {
            this.cardMeta = cardMeta;
            cardMetaID = cardMeta.objectID;
            cCManager.availCardMetas.Add(cardMeta);
        
            // Frame index is stage minus one, floored at 0: stage 3 gives 2, stage 0 gives 0, and
            // no player copy gives 0.
            int frameIndex = 0;

            if(cardData != null)
            {
                frameIndex = cardData.stage - 1;

                if (frameIndex < 0)
                {
                    frameIndex = 0;
                }
            }

            CollectionImages colImg = new CollectionImages();

            colImg.cardMeta = cardMeta;
            colImg.image = thisImage;
            colImg.frameType = frameIndex;
            colImg.border = border;
            colImg.pentagram = pentagram;

            cCManager.availCollImages.Add(colImg);
        }
        else
        {
            // A slot with no metadata is hidden and is not added to the manager's lists.
            gameObject.SetActive(false);
        }
        
        if (cardData != null) {
			this.cardData = cardData;
			cardDataID = this.cardData.cardDataObjectId;

            // Show new card alert
            if (detail.collectionState == CollectionState.AVAILABLE)
            {
                // Child index 3 is the new-card marker; it is shown only in available collections
                // and hidden again in OpenCard, so the child order of the slot prefab matters.
                if (ServerData.Instance.my_player.newCards.Contains(cardData))
                {
                    gameObject.transform.GetChild(3).gameObject.SetActive(true);
                }
            }

			if (cardData.cardMeta.type == 2 && !cardData.IsStealable()) {
				ShowLock();
			}

            lockedStateVisualizer.gameObject.SetActive(false);
		} else {
			gameObject.GetComponent<Button>().interactable = false;

			// Without player data the button stays off for half a second; Invoke names the method
			// by string, so renaming EnableCardButton would not cause a compile error.
			Invoke("EnableCardButton", 0.5f);
		}

        // Claimed collections never show the locked visualizer, even for unowned cards.
        if (detail.collectionState == CollectionState.CLAIMED)
        {
            lockedStateVisualizer.gameObject.SetActive(false);
        }
    }

	// Update is called once per frame
	void Update ()
    {
    }

	public void OpenCard ()
	{
        if (sounds)
        {
            sounds.PlayCardDetailSound();
        }

        // The submenu path needs both a visible locked visualizer and a submenu panel; clearing
        // cardDataObjectID makes the detail view work from metadata only.
        if (lockedStateVisualizer.gameObject.activeSelf && subMenuPanel != null)
        {
            OpenCardDetail.cardMetaObjectID = cardMetaID;
            OpenCardDetail.cardDataObjectID = string.Empty;

            // The submenu position used is the sibling index of the slot's parent, so the slot
            // order under the collection must match the order of subMenuPositions.
            int index = transform.parent.transform.GetSiblingIndex();
            OpenSubMenu(index, cardMetaID);

            if (cCManager.tutorial.enabled == true)
            {
                cCManager.tutorial.NextTutorial();
            }
        }
        else
        {
            if (cardMetaID != string.Empty || cardDataID != string.Empty)
            {
                OpenCardDetail.cardMetaObjectID = cardMetaID;
                OpenCardDetail.cardDataObjectID = cardDataID;

                if (cardData != null)
                {
                    if (cardData.isNew)
                    {
                        if (gameObject.transform.GetChild(3).gameObject.activeInHierarchy)
                        {
                            gameObject.transform.GetChild(3).gameObject.SetActive(false);
                        }

                        cardData.isNew = false;
                        cardData.saveToServerObject();

                        // Matching entries are gathered first and removed in a second pass, since
                        // removing from newCards while looping over it by index would skip
                        // entries. All new entries sharing this card's metadata id are cleared,
                        // but only when this exact cardData is in the list.
                        List<CardData> allNewCards = ServerData.Instance.my_player.newCards;
                        List<CardData> cardsToRemoveFromAllNewCards = new List<CardData>();

                        if (allNewCards.Contains(cardData))
                        {
                            for (int i = 0; i < allNewCards.Count; i++)
                            {
                                if (allNewCards[i].cardMetaId == cardData.cardMetaId)
                                {
                                    cardsToRemoveFromAllNewCards.Add(allNewCards[i]);
                                }
                            }
                        }

                        for (int i = 0; i < cardsToRemoveFromAllNewCards.Count; i++)
                        {
                            if (ServerData.Instance.my_player.newCards.Contains(cardsToRemoveFromAllNewCards[i]))
                            {
                                ServerData.Instance.my_player.newCards.Remove(cardsToRemoveFromAllNewCards[i]);
                            }
                        }
                    }

                    cCManager.openedCard = this;
                }

                cCManager.TabChanging();

                // During the lock tutorial the button component is disabled for half a second
                // after the tutorial advances, so a second tap in that time does nothing.
                if (CardCollectionsManager.lockTut)
                {
                    CardCollectionTutorial cardCollTutorial = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;

                    if (cardCollTutorial)
                    {
                        cardCollTutorial.NextTutorial();

                        GetComponent<Button>().enabled = false;

                        Invoke("EnableButton", 0.5f);
                    }
                }

                cardDetailCanvas.OpenCardDetailPanel(null, this);
            }
        }
	}

    public void OpenLockedCard()
    {
        // Claimed collections and slots without a metadata id open nothing.
        if (collectionDetail.collectionState != CollectionState.CLAIMED && cardMetaID != string.Empty)
        {
            OpenCardDetail.cardMetaObjectID = cardMetaID;
            OpenCardDetail.cardDataObjectID = string.Empty;
            cardDetailCanvas.OpenCardDetailPanel(null, null);
        }
    }

	//Opens a submenu prefab that passes its cardMeta info and instantiates it based from its sibling index, it also disables the submenu positions that aren't being used
	private void OpenSubMenu (int index, string cardID)
	{
        // Raises the static event of CardCollectionsManager, not the one in
        // CardCollectionsPanelManager, before the new submenu is created.
        if (CardCollectionsManager.OnTabChange != null)
        {
            CardCollectionsManager.OnTabChange();
        }

        subMenuPanel.SetActive (true);

		GameObject submenu_go = Instantiate<GameObject>(subMenu);

		submenu_go.transform.SetParent(subMenuPos[index], false);

		submenu_go.GetComponent<CardCollectionSubMenu>().cardMetaID = cardID;
        StartCoroutine(Open());

        // Only the chosen position is visible and takes input; every other position gets alpha 0
        // and stops blocking raycasts. Each position needs a CanvasGroup, and index must be below
        // the number of positions.
        for (int i = 0; i < subMenuPos.Count; i++)
        {
            var manipulatedAlpha = subMenuPos[i].gameObject.GetComponent<CanvasGroup>();

            if (i == index)
            {
                manipulatedAlpha.alpha = 1;
                manipulatedAlpha.blocksRaycasts = true;
            }
            else
            {
                manipulatedAlpha.alpha = 0;
                manipulatedAlpha.blocksRaycasts = false;
            }
        }
    }

    IEnumerator Open()
    {
        RectTransform subMenuPanelRect = subMenuPanel.GetComponent<RectTransform>();

        subMenuPanelRect.localScale = new Vector3(1, .1f, 1);
        while (subMenuPanelRect.localScale.y < 1.0f)
        {
            // Only y differs from the target, so the distance is 0.9 and at 3 units per second the
            // panel unfolds in about 0.3 seconds.
            subMenuPanelRect.localScale = Vector3.MoveTowards(subMenuPanelRect.localScale, Vector3.one, Time.deltaTime*3);
            yield return null;
        }
    }

    private void EnableCardButton ()
    {
		gameObject.GetComponent<Button>().interactable = true;
	}

    //Re-enable button after opening cards
    private void EnableButton()
    {
        GetComponent<Button>().enabled = true;
    }
    
    public void ShowLock ()
	{
		// Child index 4 of the slot is the lock overlay.
		gameObject.transform.GetChild(4).gameObject.SetActive (true);
	}

    public void SetAlpha(float value)
    {
        cardImage.color = new Color(1, 1, 1, value);
    }
}
