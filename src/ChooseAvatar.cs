/*
 * Runs the new-player screen: the login panel, picking a starter avatar card, choosing a username
 * and revealing the first reward card pack. Update polls ServerData and a set of flags each frame
 * to move between stages. Button handlers set those flags, and so do coroutines once animations or
 * image loads end. Card art loads in chained batches, first two of avatars and then two of reward
 * cards. Each batch waits for the shared Values.totalImageLoaded counter to reach cardCount.
 * Registering the avatar moves the player's other cards into the deck, saves the player and starts
 * the reveal, which ends with a claim button that loads the home screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using UnityEngine.EventSystems;

#region ChooseAvatar
public class ChooseAvatar : MonoBehaviour
{
	#region Objects
	/// <summary>
	/// Cached in Start and used by every stage that reads or saves player, card meta or chat state.
	/// </summary>
	ServerData srvr;
	
	public GameObject avatarSelectObject;
	public GameObject cardsPanelObject;
	public GameObject registerObject;
	public Image cardImage;
	public Text flavorText;
	public Text cardNameText;
	public Image cardSymbolSprite;	

	public GameObject nameObject;
	public InputField nameInputField;
	public Button nameYesButton;
	public GameObject nameTakenObject;
	
	/// <summary>
	/// Meta ids of starting-character cards in display order; index i matches cardImages[i], and
	/// GetAvatarCards loads by that shared index.
	/// </summary>
	List<string> cardIds = new List<string>();
    List<Button> cardButtons = new List<Button>();
	/// <summary>
	/// Images tagged "Card" under cardsPanelObject; each one's name is set to a meta id so
	/// OnButtonSelectAvatar can read the choice back from the clicked image.
	/// </summary>
	List<Image> cardImages = new List<Image>();
	/// <summary>
	/// Meta ids feeding rewardCards by index in LoadRewardCardImages; filled from the player's
	/// owned cards once data is ready, then appended to during registration.
	/// </summary>
	List<string> starterCardIds = new List<string>();
	
	/// <summary>
	/// Set by AvatarCardImagesReady once the second avatar batch is requested; Update then fades
	/// the avatar list in once and clears it.
	/// </summary>
	bool firstTimeLoad;
	bool isReady;
	bool cardsLoaded;
	bool registerAvatar;
	
	/// <summary>
	/// Public static flags; nothing in this class sets invalidName or validName to true, it only
	/// reacts to them in Update and clears them.
	/// </summary>
	public static bool invalidName;
	public static bool validName;
	public static string suggestedName;
	# endregion
	
	CardData registeredCard;
	string selectedCardId;
	public LoadingScript loadScreen;
	
	public GameObject openingLoginObject;
	public GameObject[] facebookButtons;
    public GameObject facebookLoggedIn;
	
	bool isLoggedIn;
	int totalCards;
	int cardsFlipped;
	bool isClaimButton;
	public Text claimButtonText;
	public Store_Card[] rewardCards;
    
    public GameObject rewardsFacebookButton;

	bool isCardAnimationFinished;
	GameSound sounds;
    
    public GenericMsgScr tutorialMsg;
	public GameObject loadWindow;
    public GameObject loginPanel;
    
    public Image loginPanelBackgroundImage;
    public Text chooseAvatarText;
    public static bool chooseAvatarReady = false;
    public static bool doneSelectingName = false;
    public Image rewardFrameImg;

	bool runNextCardLoad;
    
    /// <summary>
    /// 4:3 screen ratio at which the login panel gets the full baseLoadingScale width stretch.
    /// </summary>
    float baseRatio = 1.33f;
    float baseLoadingScale = 1.25f;
    
    /// <summary>
    /// Number of loaded images each batch coroutine waits for on Values.totalImageLoaded before
    /// moving on.
    /// </summary>
    int cardCount = 4;
    public Button leftArrowButton;
    public Button rightArrowButton;
    public Image loggedInImage;
    public Image loggedInImageFrame;

    #region MONO
    void Start()
    {
        srvr = ServerData.Instance;
        Values.totalImageLoaded = 0;
        loadWindow.SetActive(false);
        registerObject.SetActive(false);
        openingLoginObject.SetActive(true);
        rewardFrameImg.gameObject.SetActive(false);
        loginPanelBackgroundImage.gameObject.SetActive(true);
        // Re-checks the field on every edit so the confirm button is only clickable with a
        // non-empty name.
        nameInputField.onValueChange.AddListener(delegate(string a){String val = nameInputField.text; 
            VerifyNameEntry(val);});
		// A player that is already valid skips the login panel and waits behind the load window
		// for startup data.
		if (srvr.my_player.isValid)
		{
			openingLoginObject.SetActive(false);
			loadWindow.SetActive(true);
		}
        else
        {
            // Narrows the login panel's width as the screen gets wider than 4:3: at 16:9, ratio is
            // 1.778, diff 0.444, scaleMult 0.267, and 1.25 - 0.267 = 0.983, clamped up to 1.
            float ratio = (float)Screen.width / (float)Screen.height;
            float diff = ratio - baseRatio;
            float scaleMult = (diff) / 0.1f * 0.06f;
            float newScale = baseLoadingScale - scaleMult;
            if(newScale < 1)
                newScale = 1;
            openingLoginObject.GetComponent<RectTransform>().localScale = new Vector3 (newScale,1,1);
            
            Image[] cards = loginPanel.GetComponentsInChildren<Image>();
            foreach(Image card in cards)
            {
                StartCoroutine(FadeCardsIn(card));
            }
             // Text on buttons fades in black, while other login text fades in
             // Values.color_Victory.
             Text[] texts = loginPanel.GetComponentsInChildren<Text>();
             foreach(Text text in texts)
             {
                 if(!text.gameObject.GetComponentInParent<Button>())
                     StartCoroutine(FadeInLoginWindowText(text,Values.color_Victory));
                else
                    StartCoroutine(FadeInBlackText(text)); 
             }
        }
		
		if(GameObject.Find("soundObj") != null)
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
    }

	void Update()
	{
        // Runs once, when the guard isLoggedIn is false and the profile picture has arrived,
        // swapping the login buttons for a welcome panel.
        if(srvr.my_player.fb_loggedIn && !isLoggedIn && srvr.my_player.fb_ProfilePictureSprite != null)
        {
            Debug.Log("ENTERING CHOOSE AVATAR");
            openingLoginObject.SetActive(false);
            foreach(GameObject g in facebookButtons)
            {
                g.gameObject.SetActive(false);
            }
            facebookLoggedIn.SetActive(true);
            string msg = "Welcome " + srvr.my_player.fb_firstName;
            facebookLoggedIn.GetComponentInChildren<Text>().text = msg;
            loggedInImage.overrideSprite = srvr.my_player.fb_ProfilePictureSprite;
            loggedInImage.color = Color.white;
            loggedInImageFrame.color = Color.white;
            isLoggedIn = true;
        }
        
		// One-time setup once metadata and startup data are loaded, guarded by isReady; it gathers
		// the card slots and starts the first avatar image batch.
		if(!isReady && srvr.metaDataloaded && srvr.allStartupDataLoaded )
		{
			loadWindow.SetActive(true);
			isReady = true;
			Debug.Log("SHOWING AVATAR LIST");

			foreach(Transform t in cardsPanelObject.transform)
			{
				if(t.tag == "Card")
				{
					cardImages.Add(t.GetComponent<Image>());
				}
			}
			foreach(Button b in cardsPanelObject.GetComponentsInChildren<Button>()){
                cardButtons.Add(b);
			}
			foreach(var c in srvr.my_player.myCards.Cards)
			{
				starterCardIds.Add(c.Value.cardMetaId);
			}
			foreach(Button b in openingLoginObject.GetComponentsInChildren<Button>()){
				b.interactable = true;
			}
			int index = 0;
			// Only as many starting characters as there are card slots are kept; extra ones are
			// skipped so cardIds never outgrows cardImages.
			foreach(var m in srvr.cardsMetaList)
			{
				if (m.Value.isStartingCharacter)
				{
                    if(index < cardImages.Count)
                    {
                        CardMeta card = m.Value;
                        cardIds.Add(card.objectID);
                        cardImages[index].name = card.objectID;
                        index++;
                    }
				}
			}
            // Loads the first half of the avatar art; AvatarCardImagesReady then requests the
            // second half.
            GetAvatarCards(cardIds.Count/2, 0);
		}
        if(firstTimeLoad)
        {
            loadWindow.SetActive(false);
            firstTimeLoad = false;
            StartCoroutine(FadeCardsIn(loginPanelBackgroundImage));
            StartCoroutine(FadeInLoginWindowText(chooseAvatarText,
			                                                 new Color(1f,0,0)));
                foreach(Image c in cardImages)
                {
                    
                    StartCoroutine(FadeCardsIn(c));               
                }
                // Picks the tutorial path from pvpTutFirst, either the PvP attack step or the
                // quest tutorial, and logs which one was taken.
                if(srvr.my_player.pvpTutFirst)
                {
                    
                    srvr.my_player.setTutorialState(srvr.my_player.t_pvpAttacked);
                    Util.LogEvents("BattleFirst", null);
                }
                else
                {
                    srvr.my_player.questTutDone = false;
                    Util.LogEvents("TutorialFirst", null);
                }
        }

		// Creates the chosen avatar card once the name is accepted; registration continues below
		// only after both the player and the new card report valid.
		if(validName) //wait for processing
		{
			loadWindow.SetActive(true);
			validName = false;
			registerAvatar = true;
			registeredCard = srvr.my_player.initPlayerCardToDeck(srvr.cardsMetaList[selectedCardId]);
		}
		
		// Finishes registering the avatar, which needs the player and the new card to be valid
		// first.
		if(registerAvatar && srvr.my_player.isValid &&  registeredCard.isValid )
        {
			registerAvatar = false;
	        srvr.my_player.avatarCardID = registeredCard.cardDataObjectId;
	        srvr.my_player.avatarCardMetaID = registeredCard.cardMetaId;
            srvr.my_player.username = suggestedName;
		
            // Chat is disconnected here, with canDisconnectChat set first, since the username
            // changes just above.
            if(ServerData.Instance.chatConnected)
            {
                ServerData.Instance.canDisconnectChat = true;
                ServerData.Instance.chatClient.Disconnect();
            }
			Dictionary<string,object> data = new Dictionary<string,object>();
		    data.Add("avatarCardId",registeredCard.cardMetaId);
			Util.LogEvents(Values.al_avatarInitial,data);
            //Code to send the tutorial path to Amplitude
            if(Values.amplitudeLevel >=0)
            {
                
                string tutFlow = string.Empty;
                if(srvr.my_player.pvpTutFirst)
                    tutFlow = "PVP First";
                else
                    tutFlow = "Match3 First";
                Amplitude.Instance.setUserId(srvr.my_player.playerObjectId);
                Amplitude.Instance.setUserProperties(new Dictionary<string,object>()
                                                     { {"BetaUser","realUser"},
                {"TutorialFlow",tutFlow}});
            }
            if(Values.flurryOn)
            {
            }

            // The avatar card is taken out of the owned list so the loop below moves only the
            // other cards into the deck.
            srvr.my_player.myCards.Cards.Remove(registeredCard.cardDataObjectId);

            foreach(var item in srvr.my_player.myCards.Cards)
            {
                starterCardIds.Add(item.Value.cardMetaId);
                item.Value.inDeck = true;
                srvr.my_player.myDeck.addCard(item.Value);
                item.Value.saveToServerObject(srvr.my_player.myDeck);
            }
            
            // After the move both lists are emptied, and newCards is rebuilt from the deck so
            // every deck card, the avatar included, counts as new.
            srvr.my_player.myCards.Clear();
            srvr.my_player.newCards.Clear();
            foreach(var card in srvr.my_player.myDeck.Cards)
            {
                srvr.my_player.newCards.Add(card.Value);
            }
        
            srvr.my_player.username = suggestedName;
            srvr.my_player.canonName = suggestedName;
	        srvr.my_player.savePlayer();

	        srvr.pvpServerData.CreateFriendsList();
			// Starts the reward reveal; it uses totalCards, so the reward image batches must
			// already have run.
			InitCardPackRewards();
		}
		
		// A rejected name puts suggestedName back in the field, shows the taken notice and drops
		// the load window so the player can retry.
		if(invalidName && srvr.my_player.isValid)
		{
			invalidName = false;
			nameInputField.text = suggestedName;
			nameTakenObject.SetActive(true);
			loadWindow.SetActive(false);
		}
		
		// Reward cards become tappable only when the claim stage is reached and the flip animation
		// has ended; both flags are cleared so this runs once.
		if(isClaimButton && isCardAnimationFinished && srvr.my_player.isValid)
		{
			isClaimButton = false;
			isCardAnimationFinished = false;
			for (int i = 0;i<rewardCards.Length ; i++)
			{
				rewardCards[i].GetComponent<Button>().interactable = true;
			}
		}
        
		// Set by OnAvatarButtonYes; hides the load window once the player is valid so the name
		// panel can be used.
		if(newPlayerReady && srvr.my_player.isValid)
        {
			newPlayerReady = false;
			loadWindow.SetActive(false);
		}
	}
	#endregion
	
	#region Events 
	/// <summary>
	/// Counts revealed cards; once the count reaches totalCards the button text changes to claim
	/// and the claim stage starts.
	/// </summary>
	public void ChangeRevealButton()
	{
		cardsFlipped++;
		if(cardsFlipped >= totalCards)
        {
			isClaimButton = true;
			claimButtonText.text = "claim";
		}
	}
   
    public AudioClip cardsRevealClip;
	
	/// <summary>
	/// Saves the chosen tutorial state before loading the home screen, then logs the end of the
	/// avatar tutorial.
	/// </summary>
	public void OnButtonPressClaim()
	{
		if(sounds)
			sounds.PlayButtonSound();
        if(srvr.my_player.pvpTutFirst)
            srvr.my_player.setTutorialState(srvr.my_player.t_pvpAttacked);
        else
            srvr.my_player.questTutDone = false;
        srvr.my_player.savePlayer();
		Util.loadScene(Values.scenes[Values.scn_homeScreen]);
        Dictionary<string,object> props = new Dictionary<string, object>();
        props.Add("Stage","Avatar Tutorial Ended");
        Util.LogEvents(Values.al_tutorialEvent,props);
	}
	
	/// <summary>
	/// Fills rewardCards[_i..count-1] from starterCardIds at the same indexes, hidden until the
	/// reveal, and adds each to totalCards.
	/// </summary>
	void LoadRewardCardImages(int count, int _i)
	{
		for(int i=_i; i<count; i++)
		{
			CardMeta m = srvr.cardsMetaList[starterCardIds[i]];
			rewardCards[i].Init(m,this);
            rewardCards[i].gameObject.SetActive(false);
            totalCards++;
		}
        
		StartCoroutine(RewardCardImagesReady());
	}
    
    /// <summary>
    /// Puts the avatar card in the slot right after the starter cards; after both batches (0-3 and
    /// 4-6) totalCards is 7, so it lands at index 7.
    /// </summary>
    void InitCardPackRewards()
    {
        loadWindow.SetActive(false);
        tutorialMsg.init("you received your first card pack! Touch the cards to learn more about them",
                         "OK",EnableRewardCards);
        if(rewardCards[totalCards] != null)
        {
            rewardCards[totalCards].Init(srvr.cardsMetaList[srvr.my_player.avatarCardMetaID], this);
            rewardCards[totalCards].gameObject.SetActive(false);
        }
        rewardFrameImg.gameObject.SetActive(true);
        StartCoroutine(AnimateRewardCards());
    }
    
    /// <summary>
    /// Fades each reward card from clear to opaque in 0.1 alpha steps every 0.05 s, with buttons
    /// disabled during the fade.
    /// </summary>
    private IEnumerator AnimateRewardCards()
    {
        float val = 0f;
        nameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        if(sounds)
            sounds.PlayCardRewardSound();
		for(int i = 0; i < rewardCards.Length; i++)
		{
			rewardCards[i].GetComponent<Image>().color = Color.clear;
            rewardCards[i].gameObject.SetActive(true);
            rewardCards[i].GetComponent<Button>().interactable = false;
            val = 0;
            while(val <=1.0f)
            {
                rewardCards[i].GetComponent<Image>().color = new Color(1f,1f,1f,val);
                yield return new WaitForSeconds(0.05f);
                val += 0.1f;
            }
            // Flipping starts after the third card fades in, so flips run alongside the fades of
            // the later cards.
            if( i == 2)
				StartCoroutine(FlipCards());
		}
    }
    
    /// <summary>
    /// Turns each card edge-on at 90 degrees in 10-degree steps, swaps in its reward art while it
    /// is invisible, then turns it back to face front.
    /// </summary>
    IEnumerator FlipCards()
    {
        float val = 0.0f;
        for(int i = 0; i < rewardCards.Length; i++)
		{
            val = 0.0f;
            while(val <= 90.0f)
            {
                rewardCards[i].GetComponent<RectTransform>().localEulerAngles = new Vector3(0f,val,0f);
                yield return new WaitForSeconds(0.001f);
                val += 10f;
            }
            rewardCards[i].GetComponent<Image>().overrideSprite = rewardCards[i].cardRewardImage.sprite;
            val = 90f;
            while(val >= 0f)
            {
                rewardCards[i].GetComponent<RectTransform>().localEulerAngles = new Vector3(0f,val,0f);
                yield return new WaitForSeconds(0.001f);
				val -= 10f;
            }
            rewardCards[i].isFlipped = true;
		}
        // Read in Update, which unlocks the reward card buttons once the claim stage is also set.
        isCardAnimationFinished = true;
    }
	
	/// <summary>
	/// Requests art for cardIds[_i..cap-1] into the matching card images and resets the shared
	/// counter so the wait below counts only this batch.
	/// </summary>
	void GetAvatarCards(int cap, int _i)
	{
        Values.totalImageLoaded = 0;
		for(int i=_i; i<cap; i++) 
		{
			srvr.cardsMetaList[cardIds[i]].loadImageToSprite(null, cardImages[i]);
		}
		loadWindow.SetActive(true);
		StartCoroutine(AvatarCardImagesReady());
	}
	
	/// <summary>
	/// First run requests the second half of the avatar art and flags the fade-in; second run
	/// starts reward cards 0-3.
	/// </summary>
	IEnumerator AvatarCardImagesReady()
	{
		while(Values.totalImageLoaded < cardCount)
		{
			yield return null;
		}
        if(!runNextCardLoad)
        {
            runNextCardLoad = true;
            GetAvatarCards(cardButtons.Count, cardButtons.Count/2);
            firstTimeLoad = true;
        }
        else
        {
            Values.totalImageLoaded = 0;
            // runNextCardLoad is cleared before LoadRewardCardImages starts RewardCardImagesReady,
            // so that coroutine takes its first branch and loads starter cards 4-6 even when the
            // images load at once.
            runNextCardLoad = false;
            LoadRewardCardImages(4, 0);
        }
	}
	
	/// <summary>
	/// First run starts reward cards 4-6; on the next run the counter has not been reset, so it
	/// passes at once and only sets the flag.
	/// </summary>
	IEnumerator RewardCardImagesReady()
	{
		while(Values.totalImageLoaded < cardCount)
		{
			yield return null;
		}
        if(!runNextCardLoad)
        {
            runNextCardLoad = true;
            LoadRewardCardImages(7, 4);
        }
        else
        {
            runNextCardLoad = true;
        }
	}
	
	/// <summary>
	/// Callback for the tutorial message's OK button.
	/// </summary>
	void EnableRewardCards()
	{
        StartCoroutine(startToEnableRewardCards());
	}
	
	/// <summary>
	/// After a 2 s pause, marks every reward card flipped and tappable, fades in the begin button,
	/// and offers sharing only for fb-logged-in players.
	/// </summary>
	IEnumerator startToEnableRewardCards()
	{
		yield return new WaitForSeconds(2f);
		foreach (Store_Card g in rewardCards)
		{
            g.isFlipped = true;
			g.gameObject.GetComponent<Button>().interactable = true;
            
		}
		StartCoroutine(AnimateBeginButton());
		if(srvr.my_player.fb_loggedIn)
        {
            rewardsFacebookButton.SetActive(true);			
		}	
	}
	
	/// <summary>
	/// Fades the button background in white and its label in black, then enters the claim stage.
	/// </summary>
	IEnumerator AnimateBeginButton()
	{
		beginButton.SetActive(true);
		float val = 0f;
		while(val <=1.0f)
		{
			beginButton.GetComponent<Image>().color = new Color(1f,1f,1f,val);
			beginButton.GetComponentInChildren<Text>().color = new Color(0f,0f,0f,val);
			yield return new WaitForSeconds(0.05f);
			val += 0.1f;
		}
		isClaimButton = true;
	}
	/// <summary>
	/// Shows the chosen card's art, name, symbol and the first sentence of its description.
	/// </summary>
	void EnableRegisterPanel()
	{
		CardMeta meta = srvr.cardsMetaList[selectedCardId];
        Debug.Log("Loading " + meta.name);
		meta.loadImageToSprite(null, cardImage);
        // "Dr." becomes "Dr " of the same length, so the title's period is skipped but the index
        // still fits the original text: in "Dr. Vex builds. More", l is 15 and the text shown is
        // "Dr. Vex builds.". With no period at all, l is 0 and the text is empty.
        int l = meta.desc.Replace("Dr.","Dr ").IndexOf(".")+1;
        flavorText.text = meta.desc.Substring(0,l);
        cardNameText.text = meta.name;
        // symbolType is 1-based, so 1 maps to Values.symbolNames[0].
        cardSymbolSprite.overrideSprite  = Resources.Load<Sprite>("Sprites/Match3Symbols/i_"+ Values.symbolNames[meta.symbolType-1]);
		registerObject.SetActive(true);
	}
	
	public void OnButtonSelectAvatar(Image image)
	{
		if(sounds)
			sounds.PlayCardDetailSound();
		
		// The image name holds the meta id assigned in Update.
		selectedCardId = image.name;
		// All cards return to normal size first, so only the selected one stays enlarged.
		for(int i=0; i<cardImages.Count; i++)
		{
			cardImages[i].rectTransform.localScale = new Vector3(1f,1f,1f);
		}
		image.rectTransform.localScale = new Vector3(1.3f,1.2f,1.2f);
		EnableRegisterPanel();
		Util.AddCloseDialogToBackButton(OnButtonNo);
	}

	public void OnAvatarButtonYes()
	{
		if(sounds)
			sounds.PlayButtonSound();

        loginPanelBackgroundImage.gameObject.SetActive(false);
		avatarSelectObject.SetActive(false);
		registerObject.SetActive(false);
        leftArrowButton.gameObject.SetActive(false);
        rightArrowButton.gameObject.SetActive(false);
        // Update clears this and hides the load window once the player is valid.
        newPlayerReady = true;
        nameObject.SetActive(true);
		Util.AddCloseDialogToBackButton(OnButtonNo);
        Dictionary<string,object> props = new Dictionary<string, object>();
        props.Add("Stage","Avatar Selected");
        Util.LogEvents(Values.al_tutorialEvent,props);
        suggestedName = nameInputField.text;
        // Pre-fills the name with typed text, otherwise the fb full name when fb is logged in,
        // otherwise the current username.
        if(suggestedName == null || suggestedName == string.Empty)
        {
            if(srvr.my_player.fb_loggedIn)
            {
                suggestedName = srvr.my_player.fb_fullName;
            }
            else
            {
                suggestedName = srvr.my_player.username;
            }
        }
        nameInputField.text = suggestedName;
    }

	public void OnNameButtonYes()
    {
		if(sounds)
			sounds.PlayButtonSound();
        
        suggestedName = nameInputField.text;
		// Validation runs elsewhere; the load window stays up until Update sees validName or
		// invalidName.
		srvr.ValidateUsername(suggestedName);
		
		loadWindow.SetActive(true);
        doneSelectingName = true;
        
        Dictionary<string,object> props = new Dictionary<string, object>();
        props.Add("Stage","Name Selected");
        Util.LogEvents(Values.al_tutorialEvent,props);
	}
	
	/// <summary>
	/// Closes the detail and name panels and returns to the avatar list, also undoing the
	/// back-button hook set when the panel opened.
	/// </summary>
	public void OnButtonNo()
	{
		if(sounds)
			sounds.PlayButtonSound();
		
		registerObject.SetActive(false);
        nameObject.SetActive(false);
        avatarSelectObject.SetActive(true);
        loginPanelBackgroundImage.gameObject.SetActive(true);
		Util.ResetPhysicalBackButton();
		
	}
	
	/// <summary>
	/// Its return value is unused by the input listener; only the button state matters.
	/// </summary>
	bool VerifyNameEntry(string val)
	{
		if(val == null || val == string.Empty)
		{
			nameYesButton.interactable = false;
			return false;
		}
		nameYesButton.interactable = true;
		return true;
	}
	#endregion
    
    #region TEXT and IMAGE TWEENING
    /// <summary>
    /// Fades alpha from 0 to about 1.1 in 0.1 steps every 0.1 s (about 1.2 s), going past 1 so
    /// float drift cannot stop it short of opaque.
    /// </summary>
    IEnumerator FadeInBlackText(Text text)
    {
        float val = 0.0f;
        while(val <= 1.1f)
        {
            text.color = new Color(0f,0f,0f,val);
            yield return new WaitForSeconds(0.1f);
            val += 0.1f;
        }
    }
    
    IEnumerator FadeInLoginWindowText(Text text, Color c)
    {
        float val = 0.0f;
        while(val <= 1.1f)
        {
			text.color = new Color(c.r,c.g,c.b,val);
            yield return new WaitForSeconds(0.1f);
            val += 0.1f;
        }
    }
    
    IEnumerator FadeCardsIn(Image card)
    {
        float val = 0.0f;
        while(val <= 1.1f)
        {
            card.color = new Color(1f,1f,1f,val);
            yield return new WaitForSeconds(0.1f);
            val += 0.1f;
        }
        // Every card fade, the background included, shows both scroll arrows again when it ends.
        leftArrowButton.gameObject.SetActive(true);
        rightArrowButton.gameObject.SetActive(true);
    }
    
    
    #endregion
    
    
    #region Card Pack Reveal Code
    public void OnButtonFacebookConnect()
    {
        
        if(sounds)
			sounds.PlayButtonSound();
        
        srvr.FB_connect.init();
    }
    
    public void OnButtonFBNewAvatar()
    {
        if(sounds)
			sounds.PlayButtonSound();
        
        srvr.FB_connect.Brag_NewAvatar();
    }
    
    public void OnButtonGuestButton()
    {
        if(sounds)
			sounds.PlayButtonSound();
        srvr.MoveStateForward(1);
    }
    
    /// <summary>
    /// Normalized x runs from 0 at the left end to 1 at the right end, so each arrow hides at its
    /// own edge.
    /// </summary>
    public void OnAvatarListValueChanged(Vector2 value)
    {
        leftArrowButton.gameObject.SetActive(value.x > 0);
        rightArrowButton.gameObject.SetActive(value.x < 1);
    }
    
    public void OnLeftButtonClicked()
    {
        Vector2 val = avatarSelectObject.GetComponent<ScrollRect>().normalizedPosition;
        // Each click moves one eighth of the scroll range; arrow visibility uses this computed
        // value, not one read back from the ScrollRect.
        val -= new Vector2(0.125f,0);
        avatarSelectObject.GetComponent<ScrollRect>().normalizedPosition = val;
        leftArrowButton.gameObject.SetActive(val.x > 0);
        rightArrowButton.gameObject.SetActive(val.x < 1);
    }
    
    public void OnRightButtonClicked()
    {
        Vector2 val = avatarSelectObject.GetComponent<ScrollRect>().normalizedPosition;
        val += new Vector2(0.125f,0);
        avatarSelectObject.GetComponent<ScrollRect>().normalizedPosition = val;
        leftArrowButton.gameObject.SetActive(val.x > 0);
        rightArrowButton.gameObject.SetActive(val.x < 1);
    }
    
    #endregion

    #region Begin button
    
    public GameObject beginButton;
    bool newPlayerReady = false;
    #endregion
    
    #region Particle spawning code
    public GameObject cardDropParticle;
    public GameObject rewardText;
    #endregion
}
/// <summary>
/// Exposes a fixed bundle version string that can be read without an instance.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly String version = "1.3.8";
}
#endregion
