/*
 * Runs the store screen: it builds one scrolling list per tab from the server's store data, runs
 * purchases of card packs, locks and power-ups, and shows the rewards. Work moves between frames
 * through flags that Update polls. PurchaseCardPack sets makePurchase, and once the server reports
 * card-pack rewards, Update charges the currency and starts InitCardPackRewards. Power-up
 * purchases set the static powerUpsPurchased flag instead, and the next frame opens the power-up
 * results. The static members carry purchase results and the Facebook payment flow, which works
 * without an instance: it pays, validates the receipt with a cloud function, then credits gold or
 * silver.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Facebook.MiniJSON;
using UnityEngine.UI;
using System;

/// <summary>
/// Besides the store tabs, the component runs a one-time store tutorial, active when the player's
/// tutorial state equals t_store at Start.
/// </summary>
public class Store_Canvas : MonoBehaviour
{
    public bool isTutorialModeOn;
    /// <summary>
    /// Cached in Start before the first tab is built, because building a tab reads srvr.store.
    /// </summary>
    ServerData srvr;
    public GameObject topBar;
    public GameObject backBttn;
    /// <summary>
    /// tabButtons, scrollRectPanels and saleImagePanels are indexed by tabStates (and sale panels
    /// by StoreData.type), so their inspector order must follow the enum order: card packs, gold,
    /// silver, extras.
    /// </summary>
    public List<Button> tabButtons;
    public List<GameObject> scrollRectPanels;
    public List<GameObject> saleImagePanels;
    public GameObject freeGoldButton;
    public Scrollbar scrollbar;
    public GameObject cardPackObject, goldSilverObject;
    public Sprite activeButtonImage, inactiveButtonImage;
    /// <summary>
    /// True from the moment FB.Canvas.Pay is called until its callback runs, whatever the outcome.
    /// </summary>
    public static bool isMakingPurchase = false;

    List<StoreData> cardPacks = new List<StoreData>();
	List<StoreData> goldPacks = new List<StoreData>();
	List<StoreData> silverPacks = new List<StoreData>();
	List<StoreData> extraPacks = new List<StoreData>();
	
	/// <summary>
	/// One flag per tab, set once that tab's items have been instantiated so a later visit does not
	/// add duplicates; a tab that found no items stays false and is rebuilt on each visit.
	/// </summary>
	public bool[] hasContent = new bool[4];

	/// <summary>
	/// isReady turns true once startup data has loaded; isLoaded turns true once the store list has
	/// been built the first time.
	/// </summary>
	bool isReady = false;
    bool isLoaded = false;
	
	public GameObject loadScreen;
	public Sprite[] costSprites, rewardSprites;
	public GameObject rewardsWindow;
	
	public GameObject[] rewardsPanels;
    public GameObject cardPackScrollbar;
    public GameObject[] match3PowerUpPanel, match3ParentPanel;
    public GameObject[] memoryPowerUpPanel,memoryParentPanel;
    public GameObject[] powerUpPanel;
    /// <summary>
    /// Locks gained by the current purchase, shown on the reward and lock panels; cleared by
    /// ResetCardPackRewards.
    /// </summary>
    public static int purchasedLocks = 0;
    public GameObject cardPackLockImage;
    public Text cardPackLockText;
    public GameObject lockPanel;
    public Text lockPanelText;
    /// <summary>
    /// One display slot per card in a pack reward, filled in rarity order by InitCardPackRewards.
    /// </summary>
    public Store_Card[] storeCards = new Store_Card[7];
    /// <summary>
    /// cardsFlipped is advanced by ChangeRevealButton; totalCards grows by one for each card placed
    /// in InitCardPackRewards.
    /// </summary>
    private int cardsFlipped = 0, totalCards = 0;
    private bool isClaimButton = false;
    public Text claimButtonText;
    public static int rewardScreenType = 0; // 1 for powerUp , 0 for cardPack
    public static bool powerUpsPurchased = false;
    /// <summary>
    /// Per-type counts of power-ups won in the current purchase, one entry per player power-up
    /// type. ResetCardPackRewards resizes these arrays to the player's lists, and PurchasePowerUps
    /// increments them by random index.
    /// </summary>
    public static int[] m3Common = new int[0];
    public static int[] m3Elite = new int[0];
    public static int[] memCommon = new int[0];
    public static int[] memElite = new int[0];
    /// <summary>
    /// Set when a purchase awarded any power-ups, so the card-pack reward screen also lists them.
    /// </summary>
    public static bool showPowerUps = false;
    private enum tabStates
    {
        cardPacks,
        gold,
        silver,
        extras    
    }
    private tabStates curState = tabStates.cardPacks;

    // tutorial messages
    private string tutorialText1 = "welcome to the store. let's buy your first card pack";  // card pack screen
    private string tutorialText2 = "you have learned the basics. now go explore the mysteries of the Demimonde"; // ended screen
    public GameObject tutorialMask;
    public GenericMsgScr genericMessage;
    public arrowBounce arrow;
    public Button myCardButton;

    /// <summary>
    /// Filled by MoveStarterPackToTop when the starter pack is found among the card-pack entries;
    /// stays null otherwise.
    /// </summary>
    private Store_Object starterPack; // for tutorial

	void Start()
	{
        // Read before anything is built, so the tutorial decision is fixed for the rest of this
        // screen's lifetime.
        if (ServerData.Instance.my_player.getTutorialState() == ServerData.Instance.my_player.t_store)
            isTutorialModeOn = true;

	    this.srvr = ServerData.Instance;
	    // Reopens the tab stored in Values.currStoreTab, which ValidatePlayerAmounts sets to 1 or
	    // 2 to send a short-funded player to the gold or silver tab.
	    curState = (tabStates)Values.currStoreTab;
	    // sounds is still unassigned here, so this first tab selection plays no tab sound.
	    OnButtonPressTab( tabButtons[(int)curState] );
        if (GameObject.Find("musicObj") != null) // music
        {
            GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.mainTitle);
        }
        if (GameObject.Find("soundObj") != null) // sound
        {
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        }
        // Reset so a later card-pack reveal counts loaded images from zero.
        Values.totalImageLoaded = 0;
	}

    void Update()
	{
        if (startPurchase)
        {
            startPurchase = false;
            
        }
		// One-time transition: the load window is hidden the first frame all startup data is
		// present.
		if (srvr.allStartupDataLoaded && !isReady)
		{
			isReady = true;
			loadWindow.SetActive(false);
		}
        // Currency is charged only after the server has delivered the card-pack rewards, and the
        // flag is cleared first so the rewards are processed once.
        if (makePurchase && ServerData.Instance.store.hasCardPackRewards)
        {
            makePurchase = false;
            srvr.store.hasCardPackRewards = false;
            SpendPlayerCurrency();
            StartCoroutine(InitCardPackRewards());

        }
		// The load screen mirrors loadWindow every frame, so code elsewhere only needs to toggle
		// loadWindow.
		loadScreen.SetActive( loadWindow.activeSelf );

		// Runs once, on the first frame that startup data is ready and the store list is
		// non-empty; it turns on sale banners for tabs that have any item on sale and builds the
		// current tab.
		if (isReady && srvr.store.storeData.Count > 0  && !isLoaded)
		{
            isLoaded = true;
			Debug.Log("Store Data Loaded!");
			foreach (StoreData sd in srvr.store.storeData)
			{
				if (sd.onSale == true)
				{
					saleImagePanels[(int)sd.type].SetActive( true );
				}
			}
            // Clears any earlier reward display and sizes the power-up count arrays before any
            // purchase can index into them.
            ResetCardPackRewards();
            SetState();
            if (isTutorialModeOn)
            {
                // The tutorial puts the starter pack on top, locks the other tabs, masks the
                // screen and shows the pointer arrow found on the first entry's button (its child
                // at index 1).
                MoveStarterPackToTop();
                DisableTabs(false);
                tutorialMask.SetActive(true);
                genericMessage.init(tutorialText1, null);
                GameObject arw = scrollRectPanels[0].transform.GetChild(0).transform.GetComponentInChildren<Button>().transform.GetChild(1).gameObject;
                arw.SetActive(true);
                // The player's tutorial state moves on to t_myCards as soon as the store tutorial
                // starts, not when the pack is bought.
                ServerData.Instance.my_player.setTutorialState( ServerData.Instance.my_player.t_myCards);
                if (ServerData.Instance.my_player.pvpTutFirst && ServerData.Instance.my_player.questTutDone)
                    ServerData.Instance.my_player.questTutDone = false;

                Dictionary<string, object> tutorialEvent = new Dictionary<string, object>();
                tutorialEvent.Add("Stage", "Store Tutorial");
                Util.LogEvents(Values.al_tutorialEvent, tutorialEvent);
            }
		}
        // Set by MakePurchase for power-up buys; the results panel opens with the claim button
        // ready, since there are no cards to reveal.
        if (powerUpsPurchased)
        {
            powerUpsPurchased = false;
            isClaimButton = true;
            showPowerUps = false;
            rewardsPanels[rewardScreenType].SetActive(true);
            InitPowerUpResults();
        }
	}
    /// <summary>
    /// Adds one result entry for every power-up type with a nonzero count in the four static
    /// arrays, where the array index is the type. For example, memCommon = {0, 2} gives one entry
    /// for type 1 labeled with its name from Values.memoryCommonPowerUp, a newline and 2. A parent
    /// panel (memory or match-3) is switched on only when at least one of its entries is created.
    /// </summary>
    private void InitPowerUpResults()
    {
        int _powerUpType = 0;
        foreach (int _type in memCommon)
        {
            if (_type > 0)
            {
                memoryParentPanel[rewardScreenType].SetActive(true);
                GameObject go = (GameObject)Instantiate(powerUpPanel[rewardScreenType]);
                go.SetActive(true);
                string _text = Values.memoryCommonPowerUp[_powerUpType] + "\n" + _type.ToString();
                go.GetComponentInChildren<Text>().text = _text;
                go.GetComponentInChildren<Image>().overrideSprite = PowerUpSprite(false, _powerUpType, true);
                go.transform.SetParent(memoryPowerUpPanel[rewardScreenType].transform);
                go.transform.localScale = Vector3.one;
            }
            // The index advances for zero counts too, so it stays aligned with the type names and
            // sprites.
            _powerUpType++;
        }
        _powerUpType = 0;
        foreach (int _type in memElite)
        {
            if (_type > 0)
            {
                memoryParentPanel[rewardScreenType].SetActive(true);
                GameObject go = (GameObject)Instantiate(powerUpPanel[rewardScreenType]);
                go.SetActive(true);
                string _text = Values.memoryElitePowerUp[_powerUpType] + "\n" + _type.ToString();
                go.GetComponentInChildren<Text>().text = _text;
                go.GetComponentInChildren<Image>().overrideSprite = PowerUpSprite(true, _powerUpType, true);
                go.transform.SetParent(memoryPowerUpPanel[rewardScreenType].transform);
                go.transform.localScale = Vector3.one;
            }
            _powerUpType++;
        }

        _powerUpType = 0;
        foreach (int _type in m3Common)
        {
            if (_type > 0)
            {
                match3ParentPanel[rewardScreenType].SetActive(true);
                GameObject go = (GameObject)Instantiate(powerUpPanel[rewardScreenType]);
                go.SetActive(true);
                string _text = Values.match3CommonPowerUp[_powerUpType] + "\n" + _type.ToString();
                go.GetComponentInChildren<Text>().text = _text;
                go.GetComponentInChildren<Image>().overrideSprite = PowerUpSprite(false, _powerUpType, false);
                go.transform.SetParent(match3PowerUpPanel[rewardScreenType].transform);
                go.transform.localScale = Vector3.one;
            }
            _powerUpType++;
        }
        _powerUpType = 0;
        foreach (int _type in m3Elite)
        {
            if (_type > 0)
            {
                match3ParentPanel[rewardScreenType].SetActive(true);
                GameObject go = (GameObject)Instantiate(powerUpPanel[rewardScreenType]);
                go.SetActive(true);
                string _text = Values.match3ElitePowerUp[_powerUpType] + "\n" + _type.ToString();
                go.GetComponentInChildren<Text>().text = _text;
                go.GetComponentInChildren<Image>().overrideSprite = PowerUpSprite(true, _powerUpType, false);
                go.transform.SetParent(match3PowerUpPanel[rewardScreenType].transform);
                go.transform.localScale = Vector3.one;
            }
            _powerUpType++;
        }
    }
    /// <summary>
    /// Coroutine that shows the cards from a card-pack purchase. It looks up each reward id in
    /// srvr.cardsMetaList, sorts by rarity ascending, gives each card to a store card slot and to
    /// the player, then waits for the images before opening the rewards panel.
    /// </summary>
    private IEnumerator InitCardPackRewards()
    {
        Values.totalImageLoaded = 0;
        int rewardCount = srvr.store.cardPackRewardIds.Count;
        List<CardMeta> cardOrder = new List<CardMeta>();
        foreach (string metaId in srvr.store.cardPackRewardIds)
        {
            cardOrder.Add(srvr.cardsMetaList[metaId]);
        }
        // Ascending rarity puts the lowest-rarity cards first in the reveal.
        cardOrder.Sort(delegate (CardMeta x, CardMeta y) {
            return x.rarity.CompareTo(y.rarity);
        });
        for (int i = 0; i < rewardCount; i++)
        {
            // Expects no more rewards than storeCards has slots.
            storeCards[i].Init(cardOrder[i], this);
            srvr.my_player.initPlayerCard(cardOrder[i]);
            totalCards++;
        } 
        loadWindow.SetActive(true);

        // Polls once per frame until Values.totalImageLoaded reaches the number of rewards; the
        // load window stays up in the meantime.
        while (Values.totalImageLoaded < rewardCount)
            yield return null;

        loadWindow.SetActive(false);
        // The reward scrollbar appears only for seven or more cards; six or fewer are shown
        // without it.
        if (rewardCount < 7)
        {
            cardPackScrollbar.SetActive(false);
        }
        else
        {
            cardPackScrollbar.SetActive(true);
        }
        if (showPowerUps)
        {
            InitPowerUpResults();
        }
        rewardsPanels[rewardScreenType].SetActive(true);
        if (isTutorialModeOn)
            myCardButton.gameObject.SetActive(false);

        if (purchasedLocks > 0)
        {
            cardPackLockImage.gameObject.SetActive(true);
            cardPackLockText.text = purchasedLocks.ToString();
        }
        // The top bar and back button stay hidden until ResetCardPackRewards restores them on
        // claim.
        topBar.SetActive(false);
        backBttn.SetActive(false);
    } 
    /// <summary>
    /// Puts the reward screen back to its empty state: it destroys power-up entries, hides card
    /// slots and panels, zeroes the award arrays, clears the lock count and resets the button to
    /// reveal mode.
    /// </summary>
    private void ResetCardPackRewards()
    {
        RectTransform[] go=memoryPowerUpPanel[rewardScreenType].GetComponentsInChildren<RectTransform>();
        foreach (RectTransform rectchild in go)
        {
            // Instantiated objects get "(Clone)" added to their name, so only entries made from
            // the powerUp prefab by InitPowerUpResults match this test.
            if (rectchild.gameObject.name.Contains("powerUp(Clone)"))
                 Destroy(rectchild.gameObject);
        }
        RectTransform[] go1 = match3PowerUpPanel[rewardScreenType].GetComponentsInChildren<RectTransform>();
        foreach (RectTransform rectchild in go1)
        {
            if (rectchild.gameObject.name.Contains("powerUp(Clone)"))
                Destroy(rectchild.gameObject);
        }
        foreach (Store_Card card in storeCards)
            card.gameObject.SetActive(false);

        // Fresh arrays sized to the player's power-up lists; PurchasePowerUps picks indices from
        // those same list lengths, so the sizes must match.
        memCommon = new int[srvr.my_player.memCommonPowerUps.Count];
        memElite = new int[srvr.my_player.memElitePowerUps.Count];
        m3Common = new int[srvr.my_player.m3CommonPowerUps.Count];
        m3Elite = new int[srvr.my_player.m3ElitePowerUps.Count];
        match3ParentPanel[rewardScreenType].SetActive(false);
        memoryParentPanel[rewardScreenType].SetActive(false);
        cardPackLockImage.gameObject.SetActive(false);
        purchasedLocks = 0;
        isClaimButton = false;
        claimButtonText.text = "reveal";
        rewardsPanels[rewardScreenType].SetActive(false); 
        topBar.SetActive(true);
        backBttn.SetActive(true);
    }
    /// <summary>
    /// The reward button works in two steps: the first press flips every active card and switches
    /// the button to claim, and the second press closes the rewards. On close, the tutorial
    /// finishes if it is running, and a card-limit window opens when the player holds more cards
    /// than inventorySlot.
    /// </summary>
    public void OnButtonPressClaim()
    {
        if (isClaimButton)
        {
            ResetCardPackRewards();
            if (isTutorialModeOn)
                ShowTutorialDone();
            if (srvr.my_player.GetCardTotal() > ServerData.Instance.my_player.inventorySlot)
                topBar.GetComponent<TopBar_Canvas>().cardMaxWindow.init();
        }
        else
        {            
            foreach (Store_Card card in storeCards)
            {
                if (card.gameObject.activeSelf)
                    StartCoroutine(card.FlipCard());
                claimButtonText.text = "claim";
                isClaimButton = true;
            }
        }
    }

    /// <summary>
    /// Asks the store object to reload its data from the server.
    /// </summary>
    private void LoadStoreData()
	{		
		this.srvr.store.LoadStoreData();
        
	}
	
	/// <summary>
	/// Builds the current tab's list: card packs use cardPackObject as the entry prefab, and gold,
	/// silver and extras all use goldSilverObject.
	/// </summary>
	private void SetState()
	{
		switch (curState)
		{
            case tabStates.cardPacks:
				LoadPurchasePacks(scrollRectPanels[(int)curState], cardPackObject);
				break;
			case tabStates.gold:
				LoadPurchasePacks(scrollRectPanels[(int)curState], goldSilverObject);
				break;
			case tabStates.silver:
				LoadPurchasePacks(scrollRectPanels[(int)curState], goldSilverObject);
				break;
			case tabStates.extras:
				LoadPurchasePacks(scrollRectPanels[(int)curState], goldSilverObject);
				break;
		}
	}

	/// <summary>
	/// Shows the tab's scroll view and, if the tab has not been built yet, instantiates one entry
	/// per store item whose type matches the tab. Entries go under the ContentSizeFitter's
	/// transform inside the scroll view, and each gets its cost sprite (by price type), its reward
	/// sprite (by store type) and the shared loadWindow.
	/// </summary>
	private void LoadPurchasePacks(GameObject scrollRect, GameObject scrollObject)
	{
		scrollRect.SetActive ( true );
		// Guarded by hasContent so switching back to a tab does not add duplicate entries.
		if ( !hasContent[(int)curState])
		{
			List<StoreData> tempList = new List<StoreData>();
			foreach (StoreData data in srvr.store.storeData)
			{
				if ((int)data.type == (int)curState)
				{
					tempList.Add ( data );
				}
			}
            if (curState == tabStates.cardPacks)
            {
                // sort to show featured pack first
                tempList.Sort(delegate (StoreData x, StoreData y)
                {
                    // Compared in reverse: true sorts above false, so featured packs come first.
                    return y.isFeatured.CompareTo(x.isFeatured);
                });
            }
            else if (curState == tabStates.gold || curState == tabStates.silver)
            {
                //sort by price
                tempList.Sort(delegate (StoreData x, StoreData y)
                {
                    // Gold and silver entries run from smallest to largest itemValue; extras keep
                    // the order of the server list.
                    return x.itemValue.CompareTo(y.itemValue);
                });
            }
            foreach (StoreData data in tempList)
            {
                GameObject go = (GameObject)Instantiate(scrollObject);
                Transform parent = scrollRect.GetComponentInChildren<ContentSizeFitter>().transform;
                go.transform.SetParent(parent, false);
                // Price types with no cost sprite set in the inspector are passed a null cost
                // sprite.
                if (costSprites[(int)data.priceType] != null)
                {
                    go.GetComponent<Store_Object>().init(data, costSprites[(int)data.priceType], rewardSprites[(int)data.storeType], this);
                }
                else
                {
					go.GetComponent<Store_Object>().init(data, null, rewardSprites[(int)data.storeType], this);
				}
                hasContent[(int)curState] = true;
				go.GetComponent<Store_Object>().loadWindow = loadWindow;
            }
            // An empty tab shows the shared message text instead of entries.
            if (tempList.Count < 1)
            {
                messageText.SetActive(true);
            }
        }
	}

	/// <summary>
	/// Hides all tab panels and the free-gold button, scrolls back to the top (value 1) and styles
	/// the pressed button as active. The pressed button's index in tabButtons becomes curState,
	/// then SetState shows and builds that tab.
	/// </summary>
	public void OnButtonPressTab(Button button)
	{
        if (sounds)
        {
            sounds.PlayTabSound();
        }
        messageText.SetActive(false);
		for (int i = 0; i < tabButtons.Count; i++)
		{
			scrollRectPanels[i].SetActive ( false );
            freeGoldButton.SetActive(false);
            scrollbar.value = 1;
            if (button.Equals ( tabButtons[i] ))
			{
				curState = (tabStates)i;
				tabButtons[(int)curState].image.overrideSprite = activeButtonImage;
				// The active tab is made non-interactive so it cannot be pressed again while
				// shown.
				tabButtons[(int)curState].interactable = false;
				tabButtons[(int)curState].GetComponentInChildren<Text>().color = Values.color_Blood;
			}
			else
			{
				tabButtons[i].image.overrideSprite = inactiveButtonImage;
				tabButtons[i].interactable = true;
				tabButtons[i].GetComponentInChildren<Text>().color = Values.color_Inactive;
			}
		}

		SetState();
	}
    /// <summary>
    /// Called once per flipped card; after the count reaches totalCards, the reveal button becomes
    /// claim. For example, with totalCards at 5 the fifth call switches it.
    /// </summary>
    public void ChangeRevealButton()
    {
        cardsFlipped++;
        if (cardsFlipped >= totalCards)
        {
            isClaimButton = true;           
            claimButtonText.text = "claim";
        }
    }

    public void OnButtonPressMyCards()
    {
        Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
    }

    /// <summary>
    /// Shows the lock panel with the count set by the last lock purchase.
    /// </summary>
    public void ShowLockPanel()
    {
        lockPanel.SetActive(true);
        lockPanelText.text = purchasedLocks.ToString();
    }

    /// <summary>
    /// For the tutorial, moves the starter-pack entry to the top of the card-pack list by comparing
    /// each active entry's packId with a fixed id. Every other active entry gets a CanvasGroup at
    /// 30% opacity that blocks no raycasts, so only the top entry can be pressed. If no entry
    /// matches, the existing first entry stays pressable.
    /// </summary>
    public void MoveStarterPackToTop()
    {
        foreach (Transform child in scrollRectPanels[0].transform.GetChild(0).transform)
        {
            if (child.gameObject.activeInHierarchy)
            {
                Store_Object stObj = child.GetComponent<Store_Object>();
                if (stObj.storeData.packId == "cardComboStarter_07202015")
                {
                    starterPack = stObj;
                    child.SetAsFirstSibling();
                    break;
                }
            }
        }
        foreach (Transform child in scrollRectPanels[0].transform.GetChild(0).transform)
        {
            if (child.gameObject.activeInHierarchy)
            {
                if (child.GetSiblingIndex() != 0)
                {
                    CanvasGroup grp = child.gameObject.AddComponent<CanvasGroup>();
                    grp.blocksRaycasts = false;
                    grp.alpha = 0.3f;
                }
            }
        }
        // Scrolling is turned off half a second later, leaving the scroll view active until then.
        StartCoroutine(DisableScrollRectForTutorial());
    }
    IEnumerator DisableScrollRectForTutorial()
    {
        yield return new WaitForSeconds(0.5f);
        scrollRectPanels[0].gameObject.GetComponent<ScrollRect>().enabled = false;
    }

    /// <summary>
    /// The argument is assigned straight to interactable, so false locks every tab after the
    /// card-pack tab and true unlocks them; tab 0 is never touched.
    /// </summary>
    public void DisableTabs(bool disable)
    {
        for (int i = 1; i < tabButtons.Count; i++)
        {
            tabButtons[i].interactable = disable;
        }
    }

    /// <summary>
    /// Ends the tutorial: it shows the closing message, removes the mask and arrow, and rebuilds
    /// the card-pack list from scratch. Clearing hasContent[0] after destroying the entries lets
    /// LoadPurchasePacks create them again, which drops the dimming CanvasGroups and the
    /// starter-pack ordering. Tabs and scrolling are enabled again, and an achievement and tutorial
    /// event are reported.
    /// </summary>
    public void ShowTutorialDone()
    {
        genericMessage.init(tutorialText2, "OK");// done text
        tutorialMask.SetActive(false);
        GameObject arw = scrollRectPanels[0].transform.GetChild(0).transform.GetComponentInChildren<Button>().transform.GetChild(1).gameObject;
        arw.SetActive(false);
        foreach(Transform child in scrollRectPanels[0].transform.GetChild(0).transform)
        {
            Destroy(child.gameObject);
        }
        hasContent[0] = false;
        LoadPurchasePacks(scrollRectPanels[0], cardPackObject);
        DisableTabs(true);
        scrollRectPanels[0].gameObject.GetComponent<ScrollRect>().enabled = true;
        GameCenterUtil.ReportAchievement(Values.ach_tutorialAndroid, 100f);
        Dictionary<string, object> tutorialEvent = new Dictionary<string, object>();
        tutorialEvent.Add("Stage", "Main Tutorial Finished");
        Util.LogEvents(Values.al_tutorialEvent, tutorialEvent);

    }

    /// <summary>
    /// Removes the ActivateStoreTutorial PlayerPrefs key if it exists.
    /// </summary>
    public void ActivateStoreTutorial()
    {
        if (PlayerPrefs.HasKey("ActivateStoreTutorial"))
        {
            PlayerPrefs.DeleteKey("ActivateStoreTutorial");
        }
    }
    /// <summary>
    /// Maps a power-up to its icon under Resources/Sprites/PowerUp: match-3 (isMem false) or
    /// memory, common or elite, by type index. Elite match-3 types 0 and 1 have icons and every
    /// other index gives null, which leaves that entry without an override sprite. Unknown indices
    /// fall back to switch for common match-3, to Reveal for elite memory and to Hints for common
    /// memory.
    /// </summary>
    public static Sprite PowerUpSprite(bool isElite, int powerUpType,bool isMem)
    {
        if (!isMem)
        {
            if (isElite)
            {
                switch (powerUpType)
                {
                    case 0:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/heal");
                        }
                    case 1:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/damage");
                        }
                    case 2:
                        {
                            return null;
                        }
                    case 3:
                        {
                            return null;
                        }
                    default:
                        {
                            return null;
                        }
                }
            }
            else
            {
                switch (powerUpType)
                {
                    case 0:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/shuffle");
                        }
                    case 1:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/hammer");
                        }
                    case 2:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/bomb");
                        }
                    case 3:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/switch");
                        }
                    default:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/switch");
                        }
                }
            }
        }
        else
        {
            if (isElite)
            {
                switch (powerUpType)
                {
                    case 0:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/Reveal");
                        }
                    case 1:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/Match");
                        }
                    default:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/Reveal");
                        }
                }
            }
            else
            {
                switch (powerUpType)
                {
                    case 0:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/Hints");
                        }
                    case 1:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/ExtraLife");
                        }
                    default:
                        {
                            return Resources.Load<Sprite>("Sprites/PowerUp/Hints");
                        }
                }
            }
        }
    }
    #region Old Purchase Code
    /// <summary>
    /// Shows the confirmation panel.
    /// </summary>
    public void LoadCardMaxMessage()
    {
            confPanel.SetActive(true);
    }
    public void OnButton_LoadMyCards()
    {
            Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
    }

    /// <summary>
    /// yesNoPanel is the confirmation dialog that MakePurchase and CloseYesNoPanel close; its
    /// texts, image and button are set outside this class's methods.
    /// </summary>
    public GameObject yesNoPanel;
    public Text yesNoMessageText;
    public Text yesNoCostText;
    public Text yesNoTitleText;
    public Image yesNoCostImage;
    public Button yesNoButton;
    private GameSound sounds;
    public GameObject confPanel;
    public GameObject messageText;

    /// <summary>
    /// makePurchase: set by PurchaseCardPack and cleared by Update when the server's card-pack
    /// rewards arrive.
    /// </summary>
    private bool makePurchase = false;
    private bool startPurchase = false;
    public AudioClip silverRewardClip;
    public GameObject loadWindow;
    /// <summary>
    /// The item a purchase acts on; MakePurchase and the helpers it calls read it, so it must be
    /// assigned before MakePurchase runs.
    /// </summary>
    public StoreData storeData;
    private float timer = 0;
    /// <summary>
    /// Static StoreData slot for a purchased item, reachable without a store instance.
    /// </summary>
    public static StoreData purchasedStoreData;
    /// <summary>
    /// Confirm handler for a purchase. If the internet check passes, it sends the item down a path
    /// chosen by storeType: free points and energy go to the top bar, gold and silver go to the
    /// platform in-app store, and card packs, locks and power-ups are paid in game currency after a
    /// funds check. The confirmation panel is hidden whatever the outcome.
    /// </summary>
    public void MakePurchase()
    {
        if (sounds)
        {
            sounds.PlayButtonSound();
        }
        bool isConnected = srvr.CheckInternetConnected(true, null);
        if (isConnected)
        {
            int itemValue = storeData.itemValue;
            if (storeData.onSale)
                itemValue = storeData.saleItemValue;

            if (storeData.storeType == storePackType.bp)
            {
                topBar.GetComponent<TopBar_Canvas>().OnButtonPressAddBP(); // for free points                
            }
            else if (storeData.storeType == storePackType.cardpack)
            {
                if (ValidatePlayerAmounts())
                {
                    PurchaseCardPack();
                }
            }
            else if (storeData.storeType == storePackType.energy)
            {
                topBar.GetComponent<TopBar_Canvas>().OnButtonPressAdEng();
            }
            else if (storeData.storeType == storePackType.gold)
            {
                InAppStore.BuyProduct(storeData);
            }
            else if (storeData.storeType == storePackType.silver)
            {
                InAppStore.BuyProduct(storeData);
            }
            else if (storeData.storeType == storePackType.locks)
            {
                if (ValidatePlayerAmounts())
                {
                    PurchaseLocks();
                }
            }
            else if (storeData.storeType == storePackType.powerUp)
            {
                if (ValidatePlayerAmounts())
                {
                    // The flag is set before the purchase is applied, and Update opens the
                    // power-up results panel on the next frame. Unlike card packs, the currency is
                    // charged at once.
                    rewardScreenType = 1;
                    powerUpsPurchased = true;
                    PurchasePowerUps();
                    SpendPlayerCurrency();
                    // Price type value 0 logs the gold power-up event and silver logs the silver
                    // one.
                    if((int)storeData.priceType == 0)
                        Util.LogEvents(Values.al_purGoldPowerUp, null);
                    else if(storeData.priceType == storePriceTypes.silver)
                        Util.LogEvents(Values.al_purSilverPowerUp, null);
                }
            }
        }
        yesNoPanel.gameObject.SetActive(false);
    }
    /// <summary>
    /// Returns false and sends the player toward a top-up when gold or silver is below
    /// storeData.price; the stored tab (1 for gold, 2 for silver) makes the store reopen there.
    /// Other price types always pass.
    /// </summary>
    private bool ValidatePlayerAmounts()
    {
        if (storeData.priceType == storePriceTypes.gold)
        {
            if (srvr.my_player.gold < storeData.price)
            {
                Values.currStoreTab = 1;
                topBar.GetComponent<TopBar_Canvas>().LoadStoreMessage(storePackType.gold);
                return false;
            }
        }
        else if (storeData.priceType == storePriceTypes.silver)
        {
            if (srvr.my_player.silver < storeData.price)
            {
                Values.currStoreTab = 2;
                topBar.GetComponent<TopBar_Canvas>().LoadStoreMessage(storePackType.silver);
                return false;
            }
        }
        else
            return true;
        return true;
        
    }
    /// <summary>
    /// Starts a card-pack purchase. It shows the load window, chooses the card-pack reward screen
    /// and requests rewards from the server for gold or silver prices (the requests are the same,
    /// only the logged event differs). Bonus power-ups and locks are granted at once. Setting
    /// makePurchase last lets Update finish the purchase once the server reports rewards.
    /// </summary>
    private void PurchaseCardPack()
    {
        loadWindow.SetActive(true);
        rewardScreenType = 0;
        if(isTutorialModeOn)
            genericMessage.close();
        if (storeData.priceType == storePriceTypes.gold)
        {
            srvr.store.GetCardPackRewards(storeData.objectId, srvr.my_player.playerObjectId); // sever call
            Dictionary<string, object> alitems = new Dictionary<string, object>();
            alitems.Add("packId", storeData.packId);
            alitems.Add("playerLevel", srvr.my_player.level);
            alitems.Add("playerEpisode", srvr.my_player.episodeIdx);
            Util.LogEvents(Values.al_purGoldCardPack, alitems);
        }
        else if (storeData.priceType == storePriceTypes.silver)
        {
            srvr.store.GetCardPackRewards(storeData.objectId, srvr.my_player.playerObjectId); // sever call
            Dictionary<string, object> alitems = new Dictionary<string, object>();
            alitems.Add("packId", storeData.packId);
            alitems.Add("playerLevel", srvr.my_player.level);
            alitems.Add("playerEpisode", srvr.my_player.episodeIdx);
            Util.LogEvents(Values.al_purSilverCardPack, alitems);
        } 
        // Packs with no power-up counts change no award counts here, and showPowerUps is then not
        // set by this call.
        PurchasePowerUps();
        if (storeData.locksInCardPack > 0)
        {
            srvr.my_player.AddLocks(storeData.locksInCardPack);
            purchasedLocks = storeData.locksInCardPack;
        }
        makePurchase = true;
    }
    /// <summary>
    /// Hands out the item's power-ups one at a time, alternating memory (even i) and match-3 (odd
    /// i), each to a random type. For example, commonPowerUps = 3 gives two common memory and one
    /// common match-3 power-up. Each award is added both to the static display counts and to the
    /// player's own lists, then the player is saved once.
    /// </summary>
    private void PurchasePowerUps()
    {
        if (storeData.commonPowerUps > 0)
        {
            for (int i = 0; i < storeData.commonPowerUps; i++)
            {
                if (i % 2 == 0)
                {
                    // Random.Range with int bounds excludes the upper bound, so the index always
                    // falls inside the player's list and the matching award array sized by
                    // ResetCardPackRewards.
                    int _indx=UnityEngine.Random.Range(0,srvr.my_player.memCommonPowerUps.Count);
                    memCommon[_indx]++;
                    srvr.my_player.memCommonPowerUps[_indx]++;
                }
                else
                {
                    int _indx = UnityEngine.Random.Range(0, srvr.my_player.m3CommonPowerUps.Count);
                    m3Common[_indx]++;
                    srvr.my_player.m3CommonPowerUps[_indx]++;
                }
            }
            showPowerUps = true;
        }
        if (storeData.elitePowerUps > 0)
        {
            for (int i = 0; i < storeData.elitePowerUps; i++)
            {
                if (i % 2 == 0)
                {
                    int _indx = UnityEngine.Random.Range(0, srvr.my_player.memElitePowerUps.Count);
                    memElite[_indx]++;
                    srvr.my_player.memElitePowerUps[_indx]++;
                }
                else
                {
                    int _indx = UnityEngine.Random.Range(0, srvr.my_player.m3ElitePowerUps.Count);
                    m3Elite[_indx]++;
                    srvr.my_player.m3ElitePowerUps[_indx]++;
                }
            }
            showPowerUps = true;
        }
        srvr.my_player.savePlayer();
    }
    /// <summary>
    /// Lock purchase: the count granted is itemValue, or saleItemValue while on sale. The price is
    /// charged at once, the locks are added and the lock panel shows the amount.
    /// </summary>
    private void PurchaseLocks()
    {
        int itemValue = storeData.itemValue;
        if (storeData.onSale)
            itemValue = storeData.saleItemValue;

        SpendPlayerCurrency();
        Util.LogEvents(Values.al_purLock, null);
        srvr.my_player.AddLocks(itemValue);
        purchasedLocks = itemValue;
        ShowLockPanel();
    }
    /// <summary>
    /// Takes the item's price (cast to int) from silver or gold, logs the spend and refreshes that
    /// balance on the top bar; other price types charge nothing.
    /// </summary>
    private void SpendPlayerCurrency()
    {
        if (storeData.priceType == storePriceTypes.silver)
        {
            ServerData.Instance.my_player.SubtractSilver((int)storeData.price);
            TopBar_Canvas topBar;
            Dictionary<string, object> alitems = new Dictionary<string, object>();
            alitems.Add("location", "store");
            alitems.Add("amount", (int)storeData.price);
            alitems.Add("packId", storeData.packId);
            Util.LogEvents(Values.al_silverSpent, alitems);
            if ((topBar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>()) != null)
                topBar.ChangeSilver();
        }
        else if (storeData.priceType == storePriceTypes.gold)
        {
            ServerData.Instance.my_player.SubtractGold((int)storeData.price);
            Dictionary<string, object> alitems = new Dictionary<string, object>();
            alitems.Add("location", "store");
            alitems.Add("amount", (int)storeData.price);
            alitems.Add("packId", storeData.packId);
            Util.LogEvents(Values.al_goldSpent, alitems);
            TopBar_Canvas topBar;
            if ((topBar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>()) != null)
                topBar.ChangeGold();
        }
    }

    /// <summary>
    /// Closes the confirmation dialog and resets the device back button through Util.
    /// </summary>
    public void CloseYesNoPanel()
    {
        yesNoPanel.gameObject.SetActive(false);
        Util.ResetPhysicalBackButton();        
    }
    #endregion
    #region Facebook Payment API
    /// <summary>
    /// Starts a Facebook canvas payment for one unit of the item at its product URL; items without
    /// a URL are not sold. The callback clears isMakingPurchase first, logs a cancel or an error,
    /// and passes a successful result dictionary on for validation.
    /// </summary>
    public static void PurchaseFacebookProduct(StoreData item)
    {
        if (!string.IsNullOrEmpty(item.facebookProductURL))
        {
            Debug.Log("PURCHASING " + item.packName);
            Dictionary<string, object> alitems = new Dictionary<string, object>();
            alitems.Add("packId", item.packId);
            alitems.Add("price", item.price);
            Util.LogEvents(Values.al_inAppPurchase, alitems); // in app purchase

            isMakingPurchase = true;
            FB.Canvas.Pay(item.facebookProductURL, "purchaseitem", 1, null, null, null, null, null, delegate (IPayResult response) {
                isMakingPurchase = false;
                if (response.Cancelled)
                {
                    Debug.Log("PURCHASE CANCELLED BY PLAYER");
                }
                else if (!string.IsNullOrEmpty(response.Error))
                {
                    Debug.Log("PURCHASE ERROR: " + response.Error);
                }
                else
                {
                    ValidateFacebookPurchase(response.ResultDictionary as Dictionary<string, object>, item);
                }
            });
        }
        else
        {
            Debug.Log("PURCHASE URL NOT SET, NOT MAKING THE PURCHASE");
        }
    }
    /// <summary>
    /// Only a receipt that has a payment_id and a status of completed is sent, with the global
    /// cloud parameters added, to the validateFacebookPurchase cloud function. The item is credited
    /// only after that call succeeds, so a failed validation gives the player nothing.
    /// </summary>
    private static void ValidateFacebookPurchase(Dictionary<string, object> receipt, StoreData item)
    {
        if (receipt.ContainsKey("payment_id") && receipt.ContainsKey("status") && receipt["status"].ToString() == "completed")
        {
            Debug.Log("VALIDATING RECEIPT");
            ServerData.Instance.addCloudGlobalParameters(receipt);

			RestAPI.CallFunctionAsync("validateFacebookPurchase", receipt , delegate (bool success, string jsonData, string error)
			{
                if (success)
                {
					Debug.Log("VALIDATION SUCCESSFUL");
                    // The amount credited is itemValue, or saleItemValue while the item is on
                    // sale.
                    int itemValue = item.itemValue;
                    if (item.onSale)
                        itemValue = item.saleItemValue;
                    if (item.storeType == storePackType.gold)
                    {
                        ServerData.Instance.my_player.paidUser = true;
                        ServerData.Instance.my_player.purchasedGold += itemValue;
                        ServerData.Instance.my_player.AddGold(itemValue);
                        if (GameObject.Find("TopBar_Canvas"))
                        {
                            GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeGold();
                        }
                        // A power-up purchase panel open at this point also gets its gold total
                        // refreshed.
                        PurchasePowerUp puPanel = (PurchasePowerUp)FindObjectOfType(typeof(PurchasePowerUp));
                        if (puPanel != null)
                        {
                            puPanel.totalGoldOwned.text = ServerData.Instance.my_player.gold.ToString();
                        }
                        Dictionary<string, object> alitems = new Dictionary<string, object>();
                        alitems.Add("packId", item.packId);
                        alitems.Add("price", item.price);
                        Util.LogEvents(Values.al_inAppPurchaseCompleted, alitems); // completed purchase
                        //-------- Earned Gold In-App
                        Dictionary<string, object> goldItems = new Dictionary<string, object>();
                        goldItems.Add("location", "store");
                        goldItems.Add("amount", itemValue);
                        Util.LogEvents(Values.al_goldEarned, goldItems);
                    }
                    else if (item.storeType == storePackType.silver)
                    {
                        ServerData.Instance.my_player.paidUser = true;
                        ServerData.Instance.my_player.purchasedSilver += itemValue;
                        ServerData.Instance.my_player.AddSilver(itemValue);
                        if (GameObject.Find("TopBar_Canvas"))
                        {
                            GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeSilver();
                        }
                        Dictionary<string, object> alitems = new Dictionary<string, object>();
                        alitems.Add("packId", item.packId);
                        alitems.Add("price", item.price);
                        Util.LogEvents(Values.al_inAppPurchaseCompleted, alitems);// completed purchase
                        //----------- Earned Silver In-App
                        Dictionary<string, object> silverItems = new Dictionary<string, object>();
                        silverItems.Add("location", "store");
                        silverItems.Add("amount", itemValue);
                        Util.LogEvents(Values.al_silverEarned, silverItems);
                    }
                    else if (item.storeType == storePackType.featured)
                    {
                        ServerData.Instance.my_player.paidUser = true;
                        ServerData.Instance.my_player.purchasedGold += itemValue;
                        ServerData.Instance.my_player.AddGold(itemValue);
                        if (GameObject.Find("TopBar_Canvas"))
                        {
                            GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeGold();
                        }
                        
                        if (Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] && item != null)
                        {
                            ServerData.Instance.OpenCardPackReward(item);
                        }
                    }

                    // The purchase history records the sale description when the item is on sale.
                    string purchaseItemDesc = item.packDesc;
                    if (item.onSale)
                        purchaseItemDesc = item.saleDesc;

                    if (receipt.ContainsKey("payment_id"))
                    {
                        ServerData.Instance.store.SavePurchaseHistory(true, item.packId, purchaseItemDesc, string.Empty, receipt["payment_id"].ToString());
                    }
                    // Application.ExternalCall calls the page's LogRevenue JavaScript function
                    // with the pack id and price.
                    Application.ExternalCall("LogRevenue", item.packId, item.price);
                }
                else
                {
                    Debug.Log(error);
                }
            });
        }
        else
        {
            Debug.Log("PURCHASED FAILED: " + Json.Serialize(receipt));
        }
    }
    #endregion
}
