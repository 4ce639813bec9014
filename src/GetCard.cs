/*
 * Shows the detail view for one card and carries out the actions it offers: evolve, enhance, set
 * as avatar, sell, buy, lock, refill and tweet. Start reads the card ids from static fields on
 * OpenCardDetail and calls GrabCardInfo. GrabCardInfo looks the card up in ServerData, fills the
 * text and images, and wires the button listeners once. If the player owns a CardData, the view
 * shows that data; otherwise it shows the CardMeta with stage and level 1. The action handlers
 * change the shared PlayerData and save it, then ask OpenCardDetail to close the view or flag the
 * calling scene to refresh. The tutorial flags in DeckBuilder, CardCollectionsManager and the
 * player's questTutDone decide both the canvas mode and which buttons stay usable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections; //needed for inumerator functions.
using System.Collections.Generic;
using System;
using MiniJSON;

public class GetCard : MonoBehaviour {
	
	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	private bool complete;
	public Image charImage;
	public string cardMetaObjectID;
	public string cardDataObjectID;
	/// <summary>
	/// Reference width/height ratio for CardLayout. At this ratio the card image keeps its base
	/// height.
	/// </summary>
	private float baseScreenRatio=1.33f;
	/// <summary>
	/// Card image height, in layout units, at the reference ratio. CardLayout subtracts from it as
	/// screens get wider.
	/// </summary>
	private float baseHeight = 500;
	private float baseScaleY = 1.4f;
	public Text cardName, cardAttack, cardDefense, cardStage, cardLevel, cardRarity, cardType, cardAbility, cardDescription, cardBriefDesc;
	public Image cardFamily;
	public Image fullCharImage;
	public Button fullImageButton;
	public Button evolveScreenButton;
	public Button evolveNowButton;
	public Button setAvatarButton;
	public Button enhanceScreenButton;
	public Button buyScreenButton;
	/// <summary>
	/// Starts at the per-stage default. GrabCardInfo replaces it with Util.GetMaxCardLevel for
	/// owned cards, and enhance is hidden once the card's level reaches it.
	/// </summary>
	private int maxLevel = Values.maxLevelPerStage;
	/// <summary>
	/// True only when a CardData was found for the card. Then buy is hidden; otherwise refill and
	/// sell are disabled.
	/// </summary>
	public bool ownedByPlayer;

	public CanvasGroup buyButton, sellButton,evolveButton;
	public Text timerText, goldCostText;
	public LayoutElement cardImageLE;
	private ScreenOrientation  orgOrientation;
	private CardEvolutionDisplay cardEvoDisplay;
	private OpenCardDetail openCardDetail;
	public CardMeta cardMetaInfo;
	public CardData cardDataInfo;
	public Image statImage, artifactSymbolImage;
	public Text stealStatusText, protectedText;
	public Text locksAmount, artifactStatText, refillGoldCostText, refillSilverCostText;
	public Sprite heartSprite;
	public Sprite shieldSprite;
	public Button lockButton, refillButton, closeButton, silverRefillButton, permanentRefillButton, cancelButton, helpButton;
	public GameObject refillPopUp;
	public GameObject[] helpPanels;
	public GameObject tutorialArrow;
	public Button twitterButton;
	public List<GameObject> enhanceLocks;
	public List<GameObject> evolveLocks;
	private Canvas canvas;
	private bool openHelp;
	/// <summary>
	/// Seconds left on a card lock. Only IsStealable writes it, and only when the lock has not yet
	/// expired; otherwise it keeps its earlier value, starting at 0.
	/// </summary>
	private int lockedTimer;
	/// <summary>
	/// These two costs are filled by DetermineRefillCost, which only runs for artifact cards. For
	/// any other card they stay 0.
	/// </summary>
	private int silverRefillCost;
	private int goldRefillCost;
	/// <summary>
	/// Used by SellACard in the deck builder scene to remove and destroy the sold card's tile. When
	/// null, that cleanup is skipped.
	/// </summary>
	public CardMover cardMover;
	/// <summary>
	/// Used by SellACard in the card collection scene to dim the sold card's entry. When null,
	/// nothing is dimmed.
	/// </summary>
	public CardInfo cardInfo;
	private GameSound sounds; 

	// Use this for initialization
	void Start () {
		// The canvas has to be cached before the tutorial checks below, and before ShowTopBar or
		// HideTopBar can change its sorting order.
		canvas = gameObject.GetComponent<Canvas>();
		cardMetaObjectID = OpenCardDetail.cardMetaObjectID;
		cardDataObjectID = OpenCardDetail.cardDataObjectID;
		// Runs before openCardDetail and cardEvoDisplay are looked up. Handlers that use those
		// fields only run later, on clicks.
		GrabCardInfo(cardMetaObjectID,cardDataObjectID);
		openCardDetail = FindObjectOfType (typeof(OpenCardDetail)) as OpenCardDetail;
		cardEvoDisplay = FindObjectOfType (typeof(CardEvolutionDisplay)) as CardEvolutionDisplay;
		orgOrientation = Screen.orientation;
		CardLayout();
		Debug.Log ("DeckBuilder.isRefillTutorialOn: " + DeckBuilder.isRefillTutorialOn);
		Debug.Log ("DeckBuilder.isTutorialModeOn: " + DeckBuilder.isTutorialModeOn);
		Debug.Log ("ServerData.Instance.my_player.questTutDone: " + ServerData.Instance.my_player.questTutDone);
		Debug.Log ("CardCollectionsManager.lockTut: " + CardCollectionsManager.lockTut);

		// During any tutorial the canvas switches to world space on the main camera. The nested
		// checks can then switch it back. Later assignments override earlier ones: overlay in the
		// listed scenes while the quest tutorial is unfinished, then world space again for the
		// refill tutorial in the deck builder.
		if (DeckBuilder.isRefillTutorialOn || DeckBuilder.isTutorialModeOn || !ServerData.Instance.my_player.questTutDone || CardCollectionsManager.lockTut) {
			canvas.renderMode = RenderMode.WorldSpace;
			canvas.worldCamera = Camera.main;
			if(!ServerData.Instance.my_player.questTutDone){
				if(Application.loadedLevelName == Values.scenes[Values.scn_cardCollection] || Application.loadedLevelName == Values.scenes[Values.scn_homeScreen] || Application.loadedLevelName == Values.scenes[Values.scn_battle] 
				   || Application.loadedLevelName == Values.scenes[Values.scn_wheelOfFortune] || Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder] || 
				   Application.loadedLevelName == Values.scenes[Values.scn_tournament]){
					canvas.renderMode = RenderMode.ScreenSpaceOverlay;
				}
			}
			if(DeckBuilder.isRefillTutorialOn && !ServerData.Instance.my_player.questTutDone 
			   && Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder]){
				canvas.renderMode = RenderMode.WorldSpace;
			}
			// In the match-3 scene during the quest tutorial, the canvas goes on the
			// BattleMessages sorting layer below order 0.
			if(!ServerData.Instance.my_player.questTutDone && Application.loadedLevelName == Values.scenes[Values.scn_match3]){
				canvas.sortingLayerName = "BattleMessages";
				canvas.sortingOrder = -1;
			}
		}else
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;

		// Sound is optional. Every handler checks sounds before playing, so the view works in
		// scenes without a soundObj.
		if(GameObject.Find("soundObj") != null){
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
			sounds.PlayCardDetailSound();
		}
		// 20 is the resting order that HideTopBar restores. ShowTopBar drops it to 5.
		GetComponent<Canvas>().sortingOrder = 20;
	}

	void Update () {
	}

	/// <summary>
	/// Scales the card image to the screen's aspect ratio: 11 units of height are removed for each
	/// 0.1 of ratio above 1.33, and the width is kept at 3:4 of the height. Example: at 16:9 (ratio
	/// 1.778), height = 500 − 4.48×11 ≈ 450.7 and width ≈ 338. The full image's Y scale becomes
	/// 1.778×1.02 ≈ 1.81.
	/// </summary>
	void CardLayout(){
		float screenRatio=(float)Screen.width/(float)Screen.height;
		float adjustedScreenHeight = baseHeight -(screenRatio - baseScreenRatio)/0.1f*11;
		float adjustWidth=0.75f*adjustedScreenHeight;
		float adjustedY = screenRatio*0.102f/0.1f;
		fullCharImage.GetComponent<RectTransform>().localScale =new Vector3(1.43f,adjustedY,1);
		cardImageLE.minHeight = adjustedScreenHeight;
		cardImageLE.minWidth = adjustWidth;
		cardImageLE.preferredHeight = adjustedScreenHeight;
		cardImageLE.preferredWidth = adjustWidth;
	}
	
	/// <summary>
	/// Fills the whole view and wires all click listeners. It is meant to run once per view,
	/// because AddListener adds to a list and a second call would make each click fire twice. An
	/// empty cardDataID means the card is shown from its meta only, as not owned. The meta lookup
	/// is assumed to succeed, since cardMetaInfo is dereferenced unguarded below.
	/// </summary>
	void GrabCardInfo(string cardObjectID, string cardDataID){
		if(Application.loadedLevelName == Values.scenes[Values.scn_chooseAvatar]){
			tutorialArrow.SetActive(true);
		}
		ServerData.Instance.cardsMetaList.TryGetValue(cardObjectID, out cardMetaInfo);
		//Load Card Id
		if(cardDataID != string.Empty){
			// An owned card can be either in the collection or in the deck, so the deck is
			// searched only when the collection misses.
			ServerData.Instance.my_player.myCards.Cards.TryGetValue(cardDataID, out cardDataInfo);

			if(cardDataInfo == null){
				ServerData.Instance.my_player.myDeck.Cards.TryGetValue(cardDataID, out cardDataInfo);
			}

		}else{
			cardDataInfo = null;
		}
		int att, def, currStage, currLevel, rare, type;
		if(cardDataInfo != null){
			att = cardDataInfo.attack;
			def = cardDataInfo.defense;
			currStage = cardDataInfo.stage;
			currLevel = cardDataInfo.level;
			// Rarity and type always come from the meta, even for owned cards. Attack, defense,
			// stage and level come from the player's copy.
			rare = cardMetaInfo.rarity;
			type = cardMetaInfo.type;
			ownedByPlayer = true;
			maxLevel = Util.GetMaxCardLevel(currStage);
			if(twitterButton != null){
				twitterButton.gameObject.SetActive(true);
			}
		}else{
			att = cardMetaInfo.attack;
			def = cardMetaInfo.defense;
			currStage = 1;
			currLevel = 1;
			rare = cardMetaInfo.rarity;
			type = cardMetaInfo.type;
			ownedByPlayer = false;
			if(twitterButton != null){
				twitterButton.gameObject.SetActive(false);
			}
		}

		if(cardDataInfo != null)
		{
			evolveScreenButton.gameObject.SetActive(true);
			setAvatarButton.interactable = true;
			// Below the unlock level, the evolve button stays visible but shows the lock overlays,
			// and a click opens a message instead of the evolve screen. Enhance below uses the
			// same pattern.
			if(ServerData.Instance.my_player.level < Values.levelUnlockEvolve){
				foreach(GameObject go in evolveLocks){
					go.SetActive(true);
				}
				string evolveMessage = "You need to be level "+Values.levelUnlockEvolve+" to unlock Evolve";
				evolveScreenButton.onClick.AddListener(() => OpenMessageWindow(evolveMessage));
			}else{
				foreach(GameObject go in evolveLocks){
					go.SetActive(false);
				}
				evolveScreenButton.onClick.AddListener (() => LoadEvolveScreen ());
			}

			if(ServerData.Instance.my_player.level < Values.levelUnlockEnhance){
				foreach(GameObject go in enhanceLocks){
					go.SetActive(true);
				}
				string enhanceMessage = "You need to be level "+Values.levelUnlockEnhance+" to unlock Enhance";
				enhanceScreenButton.onClick.AddListener(() => OpenMessageWindow(enhanceMessage));
			}else{
				foreach(GameObject go in enhanceLocks){
					go.SetActive(false);
				}
				enhanceScreenButton.onClick.AddListener (() => LoadEnhanceScreen ());
			}

			// The current avatar card cannot be set again. SetAvatarButton also disables this
			// button after a successful set.
			if(cardDataInfo.cardDataObjectId == ServerData.Instance.my_player.avatarCardID){
				setAvatarButton.interactable = false;
			}

			if(cardDataInfo.level >= maxLevel){
				enhanceScreenButton.interactable = false;
			}

			setAvatarButton.onClick.AddListener(() => SetAvatarButton());
			sellButton.gameObject.GetComponent<Button>().onClick.AddListener(() => ShowSellConfirmation());
		}
		else
		{
			setAvatarButton.interactable = false;
			evolveScreenButton.gameObject.SetActive(false);
			enhanceScreenButton.gameObject.SetActive(false);
			buyScreenButton.onClick.AddListener(() => BuyButton());
		}
		
		string briefDesc= string.Empty;
		cardName.text = "Card Name: <color=red>" + cardMetaInfo.name + "</color>";
		cardBriefDesc.text = cardMetaInfo.quote;
		cardAttack.text = "attack: <color=red>" + att.ToString() + "</color>";
		cardDefense.text = "health: <color=red>" + def.ToString() + "</color>";
		cardStage.text = "stage: <color=red>" + currStage.ToString() + "</color>";
		cardLevel.text = "level: <color=red>" + currLevel.ToString() + "</color>";
		string rarity;
		
		// Rarity codes come in steps of 10: 10 common, 20 uncommon, 30 rare, 40 legendary. Any
		// other value is labelled common.
		switch(rare)
		{
		case 10:
			rarity = "<color=black>common</color>";
			break;
		case 20:
			rarity = "<color=blue>uncommon</color>";
			break;
		case 30:
			rarity = "<color=purple>rare</color>";
			break;
		case 40:
			rarity = "<color=yellow>legendary</color>";
			break;
		default:
			rarity = "<color=black>common</color>";
			break;
		}
		
		// Ability cards (type 2) have no family symbol. For the others, symbolType is 1-based and
		// clamped into the array, so 0 or a negative value shows the first symbol and an oversized
		// value shows the last.
		if(cardMetaInfo.type != 2){
			int symType = 0;
			symType = cardMetaInfo.symbolType-1;
			if(symType >= Values.symbolNames.Length) symType = Values.symbolNames.Length - 1;
			if(symType < 0) symType = 0;
			cardFamily.sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_"+Values.symbolNames[symType]);
		}else{
			cardFamily.gameObject.SetActive(false);
		}
		string cType;
		switch(type)
		{
		case 1:
			cType = "character";
			break;
		case 2:
			cType = "ability";
			cardAbility.gameObject.transform.parent.gameObject.SetActive(true);

			setAvatarButton.interactable = false;
			enhanceScreenButton.gameObject.SetActive(false);
			int abilType = cardMetaInfo.abilityType;
			string abName = string.Empty;
			// Only ability types 1 to totalAbilities−1 get a name; anything outside that range
			// shows "unknown".
			if(abilType > 0 && abilType < Values.totalAbilities)
				abName = Values.abilityNames[abilType-1];
			else
				abName = "unknown";
			refillButton.gameObject.SetActive(false);
			cardAbility.text ="ability: <color=red>"+abName+"</color>";
			if(Values.abilityDesc.ContainsKey(abilType))
				briefDesc = "**"+Values.abilityDesc[abilType]+"**";
			if(cardDataInfo != null)
			{
				// Ability cards can be stolen unless locked. IsStealable also stores the remaining
				// lock time in lockedTimer for the branch below.
				bool stealable = IsStealable(cardDataInfo);
				
				if(stealable){
					stealStatusText.gameObject.SetActive(true);
					stealStatusText.text = "stealable";
					lockButton.gameObject.SetActive(true);
					locksAmount.gameObject.SetActive(true);
					locksAmount.text = "<color=black>You have </color>"+ServerData.Instance.my_player.locks.ToString()+"<color=black> lock(s)</color>";
					lockButton.onClick.AddListener(() => UpdateLock());
				}else{
					stealStatusText.gameObject.SetActive(true);
					protectedText.gameObject.SetActive(true);
					if(lockedTimer > 0)
					{
						// Whole days by integer division. For example, 200000 s left shows "2
						// days", while anything under 86400 s starts a live countdown in the same
						// text.
						int days = lockedTimer / 86400;
						if(days > 0)
						{
							stealStatusText.text = days.ToString()+" days";
						}else{
							Debug.Log("COUNT DOWN");
							StartCoroutine(EvolutionManager.PureCountDown(lockedTimer, stealStatusText));
						}
					}

					lockButton.gameObject.SetActive(true);
					lockButton.interactable = false;
					lockButton.GetComponentInChildren<Text>().text = "locked";
				}
			}
			break;
		case 3:
			cType = "artifact";
			setAvatarButton.interactable = false;
			// Sets both refill prices and their labels from rarity before the refill popup can be
			// opened.
			DetermineRefillCost();
			cardAbility.gameObject.transform.parent.gameObject.SetActive(true);
			int numleft = 0; 
			if(cardDataInfo != null)
			{
				numleft = cardDataInfo.numConsumable;
			}
			else
			{
				// A card that isn't owned shows 3 remaining, the same count a silver refill adds.
				numleft = 3;
			}
			// 1000 or more marks a permanent artifact, which is the value PermanentRefill writes.
			// Permanent artifacts show no refill button.
			if(numleft < 1000)
			{
				cardAbility.text ="remaining: <color=red>"+numleft+"</color>";
				refillButton.gameObject.SetActive(true);
			}	
			else{
				cardAbility.text ="remaining: <color=red>permanent</color>";
				refillButton.gameObject.SetActive(false);
			}
			enhanceScreenButton.gameObject.SetActive(false);
			statImage.gameObject.transform.parent.gameObject.SetActive(true);

			// Copies the family sprite before the family image is hidden at the end of this case.
			artifactSymbolImage.sprite = cardFamily.sprite;

			if(cardDataInfo != null)
			{
				// Artifacts are expected to raise exactly one stat. If both attack and defense are
				// nonzero, or both are zero, neither branch runs and the stat icon and text are
				// left unchanged.
				if(cardDataInfo.attack != 0 && cardDataInfo.defense == 0)
				{
					statImage.sprite = shieldSprite;
					artifactStatText.text = cardDataInfo.attack.ToString();
					artifactStatText.color = Color.black;
					briefDesc = "**increases attack of any of your cards by "+cardDataInfo.attack+"**";
				}
				else if(cardDataInfo.defense != 0 && cardDataInfo.attack == 0)
				{
					statImage.sprite = heartSprite;
					artifactStatText.text = cardDataInfo.defense.ToString();
					artifactStatText.color = Color.white;
					briefDesc = "**increases health of any of your cards by "+cardDataInfo.defense+"**";
				}
			}
			else
			{
				if(cardMetaInfo.attack != 0 && cardMetaInfo.defense == 0){
					statImage.sprite = shieldSprite;
					artifactStatText.text = cardMetaInfo.attack.ToString();
					artifactStatText.color = Color.black;
					briefDesc = "**increases attack of any of your cards by "+cardMetaInfo.attack+"**";
				}
				else if(cardMetaInfo.defense != 0 && cardMetaInfo.attack == 0)
				{
					statImage.sprite = heartSprite;
					artifactStatText.text = cardMetaInfo.defense.ToString();
					artifactStatText.color = Color.white;
					briefDesc = "**increases health of any of your cards by "+cardMetaInfo.defense+"**";
				}
			}
			cardFamily.gameObject.SetActive(false);
			break;
		case 4:
			cType = "creature";
			break;
		case 5:
			cType = "minion";
			break;
		default:
			cType = "character";
			break;
		}
		cardType.text = "type: " + cType;
		cardRarity.text = "rarity: " + rarity;

		// Ability and artifact cards put a bold summary line before the meta description. Other
		// types show the description alone.
		if(briefDesc == string.Empty)
		{
			cardDescription.text = cardMetaInfo.desc;
		}
		else
		{
			cardDescription.text = briefDesc+"\n"+cardMetaInfo.desc;
		}
		// Scrolls the description to its start, so a long text is read from the top.
		cardDescription.transform.parent.transform.parent.GetComponent<ScrollRect>().normalizedPosition = new Vector2(1f,1f);

		int dataStage = 0;
		if(cardDataInfo != null)
		{
			// Stages are 1-based, but image indices are 0-based. The index is clamped so stage 0
			// still loads the first image.
			dataStage = cardDataInfo.stage - 1;
		}
		else
		{
			dataStage = 0;
		}
		if(dataStage < 0)
		{
			dataStage = 0;
		}
		cardMetaInfo.loadImageToSprite(null, charImage, dataStage);
		cardMetaInfo.loadImageToSprite(null, fullCharImage, dataStage);
		
		//Evolve UI
		if(cardDataInfo != null && cardDataInfo.isEvolving)
		{
			timerText.transform.parent.gameObject.SetActive(true);
			// An evolving card shows the remaining time and hides the evolve button until the
			// countdown finishes.
			StartCoroutine (EvolutionManager.CountDown (EvolutionManager.GetRemainingTime (cardDataInfo, ServerData.Instance.my_player), timerText, cardDataInfo, ServerData.Instance.my_player));
			evolveScreenButton.gameObject.SetActive(false);
		}
		fullCharImage.gameObject.SetActive (false);
		fullImageButton.onClick.AddListener (() => OpenFullImage());

		if(ownedByPlayer){
			buyScreenButton.gameObject.SetActive(false);
		}else{
			refillButton.gameObject.SetActive (false);
			sellButton.gameObject.GetComponent<Button>().interactable = false;
		}

		// Repeats the max-level check to hide enhance completely, not just make it
		// non-interactable.
		if(cardDataInfo != null && cardDataInfo.level >= maxLevel){
			enhanceScreenButton.gameObject.SetActive(false);
		}

		if(cardDataInfo != null)
		{
			// Ability cards have their own stage cap (maxAbilitiesStage); other types use
			// maxStage.
			if(cardDataInfo.cardMeta.type != 2)
			{
				// if the card has a stage that is equal to or greater than max stage
				if(cardDataInfo.stage >= Values.maxStage){
					evolveScreenButton.gameObject.SetActive (false);
				}
			}
			else
			{
				// if the card has a stage that is equal to or greater than max stage
				if(cardDataInfo.stage >= Values.maxAbilitiesStage){
					evolveScreenButton.gameObject.SetActive (false);
				}
			}
		}
		
		// The three tutorial blocks run in order and each sets the same buttons, so a later active
		// flag wins. The refill tutorial leaves only refill clickable, and the lock tutorial
		// leaves only lock clickable. Both also block close so the player must finish the step.
		if(DeckBuilder.isTutorialModeOn || (!ServerData.Instance.my_player.questTutDone && Application.loadedLevelName == Values.scenes[Values.scn_match3])){
			enhanceScreenButton.interactable = false;
			evolveScreenButton.interactable = false;
			setAvatarButton.interactable = false;
			buyScreenButton.gameObject.SetActive (false);
			twitterButton.interactable = false;
			sellButton.gameObject.GetComponent<Button>().interactable = false;
			refillButton.interactable = false;
			lockButton.interactable = false;
			fullImageButton.enabled = false;
		}

		if(DeckBuilder.isRefillTutorialOn){
			enhanceScreenButton.interactable = false;
			evolveScreenButton.interactable = false;
			setAvatarButton.interactable = false;
			buyScreenButton.gameObject.SetActive (false);
			twitterButton.interactable = false;
			sellButton.gameObject.GetComponent<Button>().interactable = false;
			refillButton.interactable = true;
			closeButton.interactable = false;
			lockButton.interactable = false;
			fullImageButton.enabled = false;
		}

		if(CardCollectionsManager.lockTut){
			enhanceScreenButton.interactable = false;
			evolveScreenButton.interactable = false;
			setAvatarButton.interactable = false;
			buyScreenButton.gameObject.SetActive (false);
			twitterButton.interactable = false;
			sellButton.gameObject.GetComponent<Button>().interactable = false;
			refillButton.interactable = false;
			lockButton.interactable = true;
			fullImageButton.enabled = false;
			closeButton.interactable = false;
		}
		
		// Runs last so that, in the store and avatar-selection scenes, these action buttons stay
		// hidden whatever the earlier logic decided.
		if(Application.loadedLevelName == Values.scenes[Values.scn_storeScreen] ||  Application.loadedLevelName == Values.scenes[Values.scn_chooseAvatar] ){
			buyScreenButton.gameObject.SetActive (false);
			refillButton.gameObject.SetActive (false);
			sellButton.gameObject.SetActive (false);
			setAvatarButton.gameObject.SetActive(false);
			enhanceScreenButton.gameObject.SetActive(false);
			evolveScreenButton.gameObject.SetActive(false);
			if(Application.loadedLevelName == Values.scenes[Values.scn_chooseAvatar] ){
				helpButton.gameObject.SetActive (false);
			}
		}

	}

	/// <summary>
	/// Shows the full-size image rotated 90 degrees, and clicking it closes it. A listener is added
	/// on every open, so after n opens one click calls CloseFullImage n times; hiding an object
	/// that is already hidden is harmless.
	/// </summary>
	public void OpenFullImage(){
		if(sounds){
			sounds.PlayCardDetailSound();
		}
		fullCharImage.gameObject.SetActive (true);
		Vector3 pos = fullCharImage.GetComponent<RectTransform>().anchoredPosition;
		fullCharImage.GetComponent<RectTransform>().eulerAngles = new Vector3(0,0,90);
		fullCharImage.gameObject.GetComponent<Button> ().onClick.AddListener (() => CloseFullImage());
	}
	
	public void CloseFullImage(){
		if(sounds){
			sounds.PlayButtonSound();
		}
		fullCharImage.gameObject.SetActive (false);
	}
	
	public void LoadEvolveScreen(){
		if(sounds){
			sounds.PlayButtonSound();
		}
		// The evolve and enhance scenes read the selected card's data id from this PlayerPrefs
		// key.
		PlayerPrefs.SetString("CardDataID", cardDataObjectID);
		Util.loadScene(Values.scenes[Values.scn_evolveScreen]);
	}
	
	public void LoadEnhanceScreen(){
		if(sounds){
			sounds.PlayButtonSound();
		}
		PlayerPrefs.SetString("CardDataID", cardDataObjectID);
		Util.loadScene(Values.scenes[Values.scn_enhanceScreen]);
	}

	/// <summary>
	/// Reads the price from the displayed gold text. int.Parse throws if that text is not a plain
	/// integer. The yes/no panel only appears when the player can afford it, and its yes button
	/// also destroys the panel.
	/// </summary>
	public void ShowConfirmation()
	{
		int goldCost = int.Parse(goldCostText.text);
		PlayerData currentPlayer = ServerData.Instance.my_player;
		if(currentPlayer.gold >= goldCost)
		{
			GameObject yesNoPanel;
			yesNoPanel = (GameObject)Instantiate(Resources.Load("Prefabs/UI_Utilities/YesNoButton"));
			yesNoPanel.transform.SetParent(GameObject.Find("CardDetailCanvas").transform, false) ;
			YesNoButton skipNewsPanel = yesNoPanel.GetComponent<YesNoButton>();
			skipNewsPanel.CreateButton("Do you want to spend "+goldCost+" gold to evolve this card now?", () => EvolveNowButton());
			skipNewsPanel.YesButton.onClick.AddListener(()=>EvolveNowButton());
			skipNewsPanel.YesButton.onClick.AddListener(()=> EvolutionManager.DestroyYesNoPanel(yesNoPanel));
		}
	}

	/// <summary>
	/// Checks gold again at confirm time, then deducts and saves before marking the evolution done.
	/// It starts a zero-length countdown and flags justEvolved.
	/// </summary>
	public void EvolveNowButton()
	{
		if(sounds){
			sounds.PlayButtonSound();
		}
		int goldCost = int.Parse(goldCostText.text);
		PlayerData currentPlayer = ServerData.Instance.my_player;
		if(currentPlayer.gold >= goldCost)
		{
			currentPlayer.gold = currentPlayer.gold - goldCost;
			currentPlayer.savePlayer();

			StartCoroutine(EvolutionManager.CountDown(0,timerText,cardDataInfo, ServerData.Instance.my_player));
			EvolutionManager.ChangeEvolveStatus(cardDataInfo, ServerData.Instance.my_player);
			cardDataInfo.justEvolved = true;

			if(cardEvoDisplay != null)
			{
				// Finds the evolve-screen entry for this exact CardData object (reference
				// comparison) and hides its hour timer. The loop stops at the first match.
				for(int i = 0; i < cardEvoDisplay.evolveDeckPanel.transform.childCount; i++)
				{
					EvolvableCardInfo evolvableCardInfo = cardEvoDisplay.evolveDeckPanel.transform.GetChild(i).gameObject.GetComponent<EvolvableCardInfo>();
					if(evolvableCardInfo.cardData == cardDataInfo)
					{
						evolvableCardInfo.hourText.transform.parent.gameObject.SetActive(false);
						break;
					}
				}
			}
			evolveNowButton.gameObject.SetActive(false);
			evolveScreenButton.gameObject.SetActive(true);
			// Closing goes through OpenCardDetail, which is found in Start.
			openCardDetail.CloseButton();
		}
	}
	
	public void SetAvatarButton(){
		if(sounds){
			sounds.PlayButtonSound();
		}
		SetAvatar();
		setAvatarButton.interactable = false;

	}
	/// <summary>
	/// The avatar card must sit in the deck. The previous avatar moves back to the collection, and
	/// the new one moves from the collection into "Deck 1" if it isn't in a deck. Each move updates
	/// the server object of the dictionary it moves to.
	/// </summary>
	public void SetAvatar(){

		PlayerData data = ServerData.Instance.my_player;
		//Remove the old avatar card
		if(data.avatarCardID != null && data.myDeck.Cards.ContainsKey(data.avatarCardID)){
			CardData ac = data.myDeck.Cards[data.avatarCardID];
			ac.removeFromDeck();
			data.myDeck.Cards.Remove(ac.cardDataObjectId);
			data.myCards.Cards.Add(ac.cardDataObjectId, ac);
			ac.saveToServerObject(data.myCards);
		}

		data.avatarCardID = cardDataInfo.cardDataObjectId;
		data.avatarCardMetaID = cardDataInfo.cardMetaId;
		data.savePlayer ();

		//move the card into deck
		if (!cardDataInfo.inDeck) {
			cardDataInfo.addToDeck("Deck 1");
			data.myCards.Cards.Remove(cardDataInfo.cardDataObjectId);
			data.myDeck.Cards.Add(cardDataInfo.cardDataObjectId, cardDataInfo);
			cardDataInfo.saveToServerObject(data.myDeck);
		}

		int numTimes = 0;
		
		// Counts avatar changes in PlayerPrefs. The first call stores 2 and each later call adds
		// 1, up to 5. Trace: calls 1 to 4 store 2, 3, 4, 5; on the fifth call and every call after
		// it, the value is 5 and the achievement is reported.
		if(!PlayerPrefs.HasKey(Values.avatarCount)){
			PlayerPrefs.SetInt(Values.avatarCount, 2);
		}else{
			numTimes = PlayerPrefs.GetInt(Values.avatarCount);
			if(numTimes == 5){
				GameCenterUtil.ReportAchievement(Values.ach_chooseAvatarAndroid, 100);
			}else if(numTimes < 5){
				numTimes++;
				PlayerPrefs.SetInt(Values.avatarCount, numTimes);
			}
		}

		GameObject confPanel;
		confPanel = (GameObject) Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel"));
		confPanel.transform.SetParent(gameObject.transform, false) ;
		ConfirmationManager cManager = confPanel.GetComponent<ConfirmationManager>();
		cManager.facebookShareAvatar = true;
		cManager.Init("This card has been set as your avatar card", 
		              () => DestroyPanel(confPanel), string.Empty, 0, string.Empty);

		// canDisconnectChat is set before disconnecting, so that a connected chat client leaves on
		// purpose after the avatar changes.
		if(ServerData.Instance.chatConnected){
			ServerData.Instance.canDisconnectChat = true;
			ServerData.Instance.chatClient.Disconnect();
		}

		// Static flag telling OpenCardDetail that the avatar was just changed. The refill handlers
		// also set it.
		OpenCardDetail.justSetAvatar = true;
	}
	
	/// <summary>
	/// Checks the connection before anything else, and shows nothing when offline. The avatar card
	/// cannot be sold. Cards that belong to a collection get a red warning naming them before the
	/// player confirms.
	/// </summary>
	public void ShowSellConfirmation()
	{
		bool isConnected = ServerData.Instance.CheckInternetConnected(true, null);
		if(isConnected)
		{
			int cardCost = 0;
			// The silver price depends only on rarity. It is read once here and passed to
			// SellACard through the confirm callback.
			cardCost = Util.GetSilverValue(cardDataInfo.cardMeta.rarity);
			GameObject confPanel;
			confPanel = (GameObject) Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent(gameObject.transform, false) ;
			ConfirmationManager cManager = confPanel.GetComponent<ConfirmationManager>();

			if(cardDataInfo.cardDataObjectId == ServerData.Instance.my_player.avatarCardID){
				cManager.Init("You cannot sell your avatar card!", () => DestroyPanel(confPanel), string.Empty, 0, string.Empty);
			}else{

				string message = string.Empty;
				message = "Are you sure you want to sell this card for "+cardCost+" silver?";

				bool cardsBelongingToCollections = Values.IsBelongingToCollections(cardDataInfo);
				if(cardsBelongingToCollections){
					message = "<color=red>"+cardDataInfo.cardMeta.name 
						+"</color> belongs to a collection. Do you still want to sell it for "+cardCost+" silver?";
				}

				cManager.Init(message, () => SellACard(cardCost),
				              string.Empty, 0, string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Checks the connection again at confirm time. The card is deleted from whichever of
	/// collection or deck holds it; the silver is added and saved; the top bar is updated. After
	/// that the calling view is refreshed, and the detail view closes.
	/// </summary>
	public void SellACard(int value)
	{
		bool isConnected = ServerData.Instance.CheckInternetConnected(true, null);
		if(isConnected){
			PlayerData data = ServerData.Instance.my_player;
			TopBar_Canvas canvas = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
			// Lowered from 20 to 5 before the card detail closes.
			gameObject.GetComponent<Canvas>().sortingOrder = 5;
			Dictionary<string, object> data1 = new Dictionary<string,object>();
			data1.Add("cardID",cardDataInfo.cardMetaId);
			Util.LogEvents(Values.al_sellACard, data1);
			
			if(data.myCards.Cards.ContainsKey(cardDataInfo.cardDataObjectId))
			{
				data.myCards.deleteCard(cardDataInfo);
			}
			else if(data.myDeck.Cards.ContainsKey(cardDataInfo.cardDataObjectId))
			{
				data.myDeck.deleteCard(cardDataInfo);
			}
			
			data.silver = data.silver + value;
			data.savePlayer();

			Dictionary<string, object> data4 = new Dictionary<string,object>();
			data4.Add("location","Sell Card");
			data4.Add("amount",value);
			Util.LogEvents(Values.al_silverEarned, data4);
			
			if(canvas != null)
			{
				canvas.ChangeSilver();
			}
			
			//check if the scene is the collection scene
			if(OpenCardDetail.onSellCallback != null){
				OpenCardDetail.onSellCallback();
			}else if(Application.loadedLevelName == Values.scenes[Values.scn_deckBuilder]){
				DeckBuilder deckBuilder = GameObject.Find("Script").GetComponent<DeckBuilder>();
				if(deckBuilder && cardMover != null){
					deckBuilder.RemoveAllImagesToLoad(cardMover.cardData.cardDataObjectId);
					foreach(CardMover card in deckBuilder.listOfSelectedCards){
						if(cardMover.cardData.cardDataObjectId == card.cardData.cardDataObjectId){
							// The loop stops right after Remove. Continuing a foreach over a List
							// that was just changed would throw an InvalidOperationException.
							deckBuilder.listOfSelectedCards.Remove(card);
							break;
						}
					}

					Destroy(cardMover.gameObject);
					deckBuilder.UpdateInventoryText();
				}
			}else if(Application.loadedLevelName == Values.scenes[Values.scn_cardCollection] && cardInfo){
				cardInfo.SetAlpha(0.3f);
			}
			openCardDetail.CloseButton();
		}
	}

	public void BuyButton(){
		if(sounds){
			sounds.PlayButtonSound();
		}
		Debug.Log ("Go To Store");
		Util.loadScene(Values.scenes[Values.scn_storeScreen]);
	}

	/// <summary>
	/// Clears the image references before unloading unused assets, and tells a RewardsPF in the
	/// scene that the detail view closed.
	/// </summary>
	void OnDestroy(){
		charImage = null;
		fullCharImage = null;
		Resources.UnloadUnusedAssets();
		RewardsPF rewards = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
		if(rewards){
			rewards.OnCardDetailClose ();
		}
	}

	/// <summary>
	/// Uses one lock to protect the card for 432000 seconds (5 days) from the current server time,
	/// then saves the card. IsStealable then stores the new remaining time in lockedTimer, from
	/// which the day label is computed with one day subtracted. With no locks left, the store opens
	/// on the locks tab.
	/// </summary>
	public void UpdateLock(){
		if(ServerData.Instance.my_player.locks > 0){
			ServerData.Instance.my_player.SubtractLocks(1);
			locksAmount.text = "<color=black>You have </color>"+ServerData.Instance.my_player.locks.ToString()+"<color=black> lock(s)</color>";
			cardDataInfo.lockedUntil = ServerData.Instance.GetCurrentServerTime().AddSeconds(432000);
			cardDataInfo.saveToServerObject(null);
			stealStatusText.gameObject.SetActive(true);
			protectedText.gameObject.SetActive(true);
			lockButton.interactable = false;
			lockButton.GetComponentInChildren<Text>().text = "locked";
			cardDataInfo.lockedUntil = cardDataInfo.lockedUntil;
			bool stealable = IsStealable(cardDataInfo);
			int days = lockedTimer / 86400 -1;
			stealStatusText.text = days.ToString()+" days";

			GameObject confPanel;
			confPanel = (GameObject) Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent(gameObject.transform, false) ;
			ConfirmationManager cManager = confPanel.GetComponent<ConfirmationManager>();
			cManager.Init("This card is now protected", () => DestroyPanel(confPanel), string.Empty, 0, string.Empty);
			Util.LogEvents(Values.al_usedLock, null);

			if(Application.loadedLevelName == Values.scenes[Values.scn_cardCollection])
			{
				CardCollectionsManager cardCollectionManager = FindObjectOfType(typeof(CardCollectionsManager)) as CardCollectionsManager;
				// Updates the card the collection screen opened, then clears openedCard so the
				// lock icon is only applied once.
				if(cardCollectionManager != null && cardCollectionManager.openedCard != null){
					cardCollectionManager.openedCard.ShowLock();
					cardCollectionManager.openedCard = null;
				}
			}

			if(CardCollectionsManager.lockTut){
				CardCollectionTutorial tutorial = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;
				if(tutorial != null){
					tutorial.NextTutorial();
				}

				if(Application.loadedLevelName == Values.scenes[Values.scn_homeScreen]){
					HomeScreenManager mHomeScreenManager = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
					if(mHomeScreenManager){
						// In the home screen, removes news-feed items about this card's expired
						// lock, since the card is protected again.
						foreach(Transform child in mHomeScreenManager.newsFeedScrollPanel.gameObject.transform){
							NewsFeedManager newsFeedmanager = child.GetComponent<NewsFeedManager>();
							if(newsFeedmanager.newsFeedType == Values.n_lockExpired && newsFeedmanager.cardDataObjectId == cardDataInfo.cardDataObjectId){
								Destroy(newsFeedmanager.gameObject);
							}
						}
					}
				}
			}
		}else{
			// Drops the card canvas to order 5 before opening the store message.
			ShowTopBar();
			TopBar_Canvas canvas = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
			if(canvas != null)
			{
				Values.currStoreTab = 3;
				canvas.LoadStoreMessage(storePackType.locks);
			}
		}

	}

	public void DestroyPanel(GameObject gO){
		Destroy(gO);
		Util.ResetPhysicalBackButton();
	}

	/// <summary>
	/// A card can be stolen when it has no lock or its lock has expired. Any year up to 1901, such
	/// as the year 1 of a default DateTime, counts as never locked. When the lock is still running,
	/// the remaining seconds go into lockedTimer. Example: locked until 3 hours from now gives span
	/// −10800 s, so it returns false and lockedTimer is 10800.
	/// </summary>
	private bool IsStealable(CardData card)
	{
		DateTime curDate = ServerData.Instance.GetCurrentServerTime();

		if(card != null){
			if(card.lockedUntil.Year > 1901){
				TimeSpan span = curDate.Subtract(card.lockedUntil);
				if(span.TotalSeconds > 0)
				{
					return true;
				}else{
					lockedTimer = (int)span.TotalSeconds * -1;
					return false;
				}
			}else{
				return true;
			}
		}

		return true;
	}

	/// <summary>
	/// Puts the card canvas at order 5 and HideTopBar puts it back to 20, the value set in Start.
	/// </summary>
	public void ShowTopBar(){
		canvas.sortingOrder = 5;
	}

	public void HideTopBar(){
		canvas.sortingOrder = 20;
	}

	/// <summary>
	/// A silver refill adds 3 uses to the artifact. If the card now has exactly 3, it had 0 before.
	/// That sets the justSetAvatar and goToArtifactsTab flags. If the player lacks silver, the
	/// store opens on the silver tab (tab 2).
	/// </summary>
	public void SilverRefill(){
		int cost = silverRefillCost;
		PlayerData data = ServerData.Instance.my_player;
		TopBar_Canvas canvas = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		
		if(data.silver >= cost)
		{
			data.SubtractSilver(cost);
			Dictionary<string, object> data1 = new Dictionary<string,object>();
			data1.Add("location","Silver Refill");
			data1.Add("amount",cost);
			Util.LogEvents(Values.al_silverSpent, data1);
			
			if(canvas != null)
			{
				canvas.ChangeSilver();
			}
			// The card is saved only after the silver is spent, and the popup closes before the
			// highlight starts on the "remaining" panel.
			cardDataInfo.numConsumable = cardDataInfo.numConsumable + 3;
			cardAbility.text ="remaining: <color=red>"+cardDataInfo.numConsumable+"</color>";
			cardDataInfo.saveToServerObject(null);
			CloseRefill();
			StartCoroutine (HighlightEffect (cardAbility.transform.parent.GetComponent<Image>()));
			if(cardDataInfo.numConsumable == 3){
				OpenCardDetail.justSetAvatar = true;
				DeckBuilder.goToArtifactsTab = true; 
			}

			// During the refill tutorial, a successful refill also ends the active MyCardTutorial.
			if(DeckBuilder.isRefillTutorialOn){
				MyCardTutorial currTutorial = FindObjectOfType(typeof(MyCardTutorial)) as MyCardTutorial;
				if(currTutorial != null && currTutorial.enabled){
					currTutorial.CloseTutorial();
				}
			}
			Dictionary<string, object> data2 = new Dictionary<string,object>();
			data2.Add("refillType","silver");
			Util.LogEvents(Values.al_refill, data2);

		}else{
			if(canvas != null)
			{
				Values.currStoreTab = 2;
				canvas.LoadStoreMessage(storePackType.silver);
			}
		}
	}

	/// <summary>
	/// Makes the artifact permanent by setting its uses to 1000, the value GrabCardInfo treats as
	/// permanent, then hides the refill button. The count from before the refill is kept so the
	/// flags are only set when the card had run out. If the player lacks gold, the store opens on
	/// the gold tab (tab 1).
	/// </summary>
	public void PermanentRefill(){
		int cost = goldRefillCost;
		PlayerData data = ServerData.Instance.my_player;
		TopBar_Canvas canvas = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;

		if(data.gold >= cost)
		{
			data.SubtractGold(cost);
			Dictionary<string, object> data1 = new Dictionary<string,object>();
			data1.Add("location","permanent refill");
			data1.Add("amount",cost);
			Util.LogEvents(Values.al_goldSpent, data1);
			
			if(canvas != null)
			{
				canvas.ChangeGold();
			}
			int originalNum = cardDataInfo.numConsumable;
			cardDataInfo.numConsumable = 1000;
			cardAbility.text ="remaining: <color=red>permanent</color>";
			cardDataInfo.saveToServerObject(null);
			CloseRefill();
			refillButton.gameObject.SetActive (false);
			StartCoroutine (HighlightEffect (cardAbility.transform.parent.GetComponent<Image>()));
			if(originalNum <= 0){
				OpenCardDetail.justSetAvatar = true;
				DeckBuilder.goToArtifactsTab = true;
			}

			Dictionary<string, object> data2 = new Dictionary<string,object>();
			data2.Add("refillType","gold");
			Util.LogEvents(Values.al_refill, data2);
			
		}else{
			if(canvas != null)
			{
				Values.currStoreTab = 1;
				canvas.LoadStoreMessage(storePackType.gold);
			}
		}
	}
	
	/// <summary>
	/// Shows or hides each help panel only where its target is visible. For the first three panels,
	/// the check is the first child of the panel's parent. For the rest, it is the parent itself.
	/// </summary>
	public void EnableDisableTutorial(bool enable){
		openHelp = enable;

		for(int i= 0; i < helpPanels.Length; i++){
			if(i < 3){
				if(helpPanels[i].transform.parent.GetChild(0).gameObject.activeInHierarchy){
					helpPanels[i].SetActive(enable);
				}
			}else if(helpPanels[i].transform.parent.gameObject.activeInHierarchy){
				helpPanels[i].SetActive(enable);
			}
		}
	}

	public void HelpButton(){
		if(sounds){
			sounds.PlayButtonSound();
		}
		// openHelp keeps the toggle state between clicks. It starts false, so the first click
		// shows the panels.
		openHelp = !openHelp;
		EnableDisableTutorial(openHelp);
	}

	public void RefillButton(){
		if(sounds){
			sounds.PlayButtonSound();
		}
		// Registers the device back button to close the popup. CloseRefill resets that binding, so
		// it has to be the way the popup closes.
		Util.AddCloseDialogToBackButton(()=>CloseRefill());
		refillPopUp.SetActive(true);
		ShowTopBar();
		if(DeckBuilder.isRefillTutorialOn){
			MyCardTutorial currTutorial = FindObjectOfType(typeof(MyCardTutorial)) as MyCardTutorial;
			if(currTutorial != null && currTutorial.enabled){
				currTutorial.CloseTutorial();
			}
		}
	}

	public void CloseRefill(){
		refillPopUp.SetActive(false);
		HideTopBar();
		Util.ResetPhysicalBackButton();
	}

	/// <summary>
	/// Fades the image in and then out. Each frame moves the colour a fraction of the way: about
	/// 2×deltaTime toward opaque and 1×deltaTime toward clear. The loops end near the target, at
	/// alpha 0.9 and 0.1, and snap to 1 and 0. At 60 fps, each fade-in frame covers about 3% of the
	/// remaining distance.
	/// </summary>
	private IEnumerator HighlightEffect(Image img)
	{
		Color fadeInColor= new Color(1,1,1,1);
		Color fadeOutColor = new Color(1,1,1,0);

		//while not yet faded
		while(img.color.a < 0.9f)
		{
			//fade gradually
			img.color = Color.Lerp(img.color, fadeInColor, 2f * Time.deltaTime);
			//wait until next frame
			yield return null;
		}

		img.color = fadeInColor;

		while(img.color.a > 0.1f)
		{
			img.color = Color.Lerp(img.color, fadeOutColor, 1f * Time.deltaTime);
			yield return null;
		}

		img.color = fadeOutColor;
	}

	/// <summary>
	/// Unlike the rarity label in GrabCardInfo, unknown rarity codes fall through to legendary
	/// prices here, not common.
	/// </summary>
	private void DetermineRefillCost(){
		switch(cardMetaInfo.rarity){
		case 10:
			refillGoldCostText.text = Values.commonGoldRefillCost.ToString();
			refillSilverCostText.text = Values.commonSilverRefillCost.ToString();
			silverRefillCost = Values.commonSilverRefillCost;
			goldRefillCost = Values.commonGoldRefillCost;
			break;
		case 20:
			refillGoldCostText.text = Values.uncomGoldRefillCost.ToString();
			refillSilverCostText.text = Values.uncomSilverRefillCost.ToString();
			silverRefillCost = Values.uncomSilverRefillCost;
			goldRefillCost = Values.uncomGoldRefillCost;
			break;
		case 30:
			refillGoldCostText.text = Values.rareGoldRefillCost.ToString();
			refillSilverCostText.text = Values.rareSilverRefillCost.ToString();
			silverRefillCost = Values.rareSilverRefillCost;
			goldRefillCost = Values.rareGoldRefillCost;
			break;
		case 40:
		default:
			refillGoldCostText.text = Values.legendGoldRefillCost.ToString();
			refillSilverCostText.text = Values.legendSilverRefillCost.ToString();
			silverRefillCost = Values.legendSilverRefillCost;
			goldRefillCost = Values.legendGoldRefillCost;
			break;
		}
	}

	/// <summary>
	/// Posts the card's current portrait sprite, not the full-size image, with the shared tweet
	/// text.
	/// </summary>
	public void TweetCardImage(){
		string twMessage = Values.twitterImageMessage+" "+ Values.twitterDownloadLink;
		TwitterUtil.PostImageToTwitter(charImage.sprite, twMessage);
	}

	/// <summary>
	/// Shows a dismissible message above this view, for example the level-lock notices wired in
	/// GrabCardInfo.
	/// </summary>
	public void OpenMessageWindow(string message){
		GameObject confPanel;
		confPanel = (GameObject) Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel"));
		confPanel.transform.SetParent(gameObject.transform, false) ;
		ConfirmationManager cManager = confPanel.GetComponent<ConfirmationManager>();
		cManager.Init(message, () => DestroyPanel(confPanel), string.Empty, 0, string.Empty);
	}

	public Canvas GetCanvas(){
		return canvas;
	}
}  
