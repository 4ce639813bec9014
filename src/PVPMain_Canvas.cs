/*
 * Drives the PvP lobby screen: tab buttons switch between new opponents, recent battle history,
 * events and friends, and each tab fills its scroll panel with card objects built from lists held
 * by the shared server data singleton. Loading is asynchronous: requests go to pvpServerData, and
 * results come back through values that Update polls every frame. These are serverDataState, the
 * static foundPlayer, noFoundPlayer and createNewFriendsList flags, and
 * pvpServerData.currentPVPState, which also starts battles or shows a not-qualified notice. The
 * new-opponent tab refreshes when its scroll handle shrinks past a threshold, and it can swap to a
 * separate stronger-opponent panel. A scripted tutorial path holds back normal loading and builds
 * a fake rematch, and Facebook invites and account linking are handled here too.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PVPMain_Canvas : MonoBehaviour 
{
	
	/// <summary>
	/// The values double as list indices: ActiveButtonSwap casts currentWindow to int and matches
	/// it against UIButtons and scrollPanelList, so the first four entries must keep the same order
	/// as those lists. strongerList is set only by GetStrongerOpponents.
	/// </summary>
	private enum activeWindowList
	{
		newList = 0,
		recentList,
		eventList,
		friendsList,
		none,
		strongerList
	};

	
	
	private activeWindowList currentWindow;
	public List<GameObject> scrollPanelList;
	private RectTransform activeScrollRect;
	public Scrollbar scrollBar;
	/// <summary>
	/// Largest scrollbar handle size seen since the last list rebuild; the pull-to-refresh check in
	/// Update compares the current size with 80% of it.
	/// </summary>
	private float scrollBarSize;

	/// <summary>
	/// Gate for pull-to-refresh; waitForItemsToAdd sets it one second after the default list is
	/// rebuilt, and it is cleared when a refresh starts or the tab or opponent view changes.
	/// </summary>
	private bool canRefresh;
	public GameObject levelTextObject;
	public GameObject cardUI;
	public GameObject imageFrame;
	public GameObject PVPRecentObject;
	public ScrollRect scrollRect;

	private ServerData srvr;
	private PVPServerData pvpServerData;

	/// <summary>
	/// Ensures the opening opponent fetch in Update runs once, after server init completes and
	/// outside the tutorial.
	/// </summary>
	private bool beginLoad;
	private bool isNewPanelFilled;
	private bool isRecentPanelFilled;

	public LoadingScript loadScreen;
	public YesNoButton yesNoButton;
	public Rematch_panel rematchPanel;
	public Image rematchCardImage;
	public Image rematchSymbolImage;
	public Rematch_panel rematchStolenCardPanel;
	//button swap image
	public Sprite activeButtonImage;
	public Color activeButtonTextColor;
	public Color inactiveButtonTextColor;
	public Sprite inactiveButtonImage;
	public List<Button> UIButtons;
	public Text messageText;
	public Button refreshButton;
	public Text refreshText;

	/// <summary>
	/// Of these, this class sets only recentLoaded itself; GetStrongerOpponents waits on
	/// strongerLoaded.
	/// </summary>
	public bool pvpLoaded = false;
	public bool strongerLoaded = false;
	public bool recentLoaded = false;
	public bool tournamentLoaded = false;
	public bool friendsLoaded = false;

	/// <summary>
	/// Static flags let other code signal this screen without a reference; Update checks each one
	/// every frame and clears it before acting, so each signal is handled once.
	/// </summary>
	public static bool createNewFriendsList = false;

	public static bool foundPlayer = false;
	public static bool noFoundPlayer = false;
	public GameObject alertMessage;

	public GenericMsgScr[] tutorial;
	public GameObject tutorialPanel;
	//tutorial var
	public static bool tutorialBlock;
	public GameObject[] tutorialArrow;
	public GameObject backButton;
	public GameObject searchButton;
	private GameSound sounds;
	public GameObject loading;
	private bool makeShields;
	private bool debugMode;

	/// <summary>
	/// serverDataState holds one of these three values; sd_idle has no initializer, so it is 0.
	/// callBackRecentLoaded sets sd_done, and Update turns that into a window rebuild and a return
	/// to sd_idle.
	/// </summary>
	public int sd_idle;
	public int sd_loading = 1;
	public int sd_done = 2;

	public int serverDataState;
	// Use this for initialization
	void Start () 
	{
		srvr = ServerData.Instance;
		pvpServerData = srvr.pvpServerData;
		messageText.gameObject.SetActive (false);
		serverDataState = sd_idle;

		// A player at the pvp-attacked tutorial stage goes into the tutorial, which sets
		// tutorialBlock and opens the recent tab. Everyone else sees the loading indicator until
		// the first fetch finishes.
		if (srvr.my_player.tutorialMode == srvr.my_player.t_pvpAttacked) {
			TutorialSteps (0);
		} else{
			tutorialBlock = false;
			loading.SetActive (true);
		
		}

		if (Values.music == null) {
			debugMode = true;
		}
		//music
		if (GameObject.Find ("musicObj") != null) {
			GameObject.Find ("musicObj").GetComponent<GameMusic> ().StartMusic (Values.musicNames.mainTitle);
		}
		//sound
		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
	}
		
	
	/// <summary>
	/// The toggle button's label doubles as state: "Show Stronger" means the default list is on
	/// screen, and "Show Weaker" means the stronger list is.
	/// </summary>
	string showStrongerText = "Show Stronger";
	string showWeakerText = "Show Weaker";
	bool waitForScrollerToReturn = false;

	// Update is called once per frame
	void Update () 
	{
		if (!beginLoad && Values.serverInitComplete () && !tutorialBlock) 
		{
			beginLoad = true;
			srvr.pvpServerData.PopulatePVPList(this,false);

			Debug.Log("CALLED IN UPDATE BEGINNING");

		}

		// Handles a finished load once: it hides the loader, resets to idle, rebuilds the current
		// tab, then shows an empty-state message if that tab's data is empty.
		if (serverDataState == sd_done) {
			loading.SetActive (false);
			serverDataState = sd_idle;
			PopulateOpponentWindow ();

			if (currentWindow == activeWindowList.newList) {
				if (srvr.pvpServerData.pvpNewPlayerData.Count < 1)
				{
					messageText.gameObject.SetActive (true);
					messageText.text = "WE COUlD NOT FIND ANY OPPONENTS IN YOUR POWER RANGE. UPGRADE YOUR CARDS TO FIND NEW ENEMIES!";
				}
			
			}
			else if (currentWindow == activeWindowList.recentList) {
				// Uses the filtered count, so a history holding only tutorial entries still counts
				// as empty.
				if (getRealHistorySize () < 1) {
					messageText.gameObject.SetActive (true);
					messageText.text = "YOU HAVE NO PVP HISTORY";
				}
			} else if (currentWindow == activeWindowList.friendsList) {
				if (srvr.pvpServerData.pvpFriendsData.Count < 1) {
					messageText.gameObject.SetActive (true);
					messageText.text = "NO FRIENDS HAVE BEEN ADDED";
				
				}
			}
		}
			


		// Reacts to states set by pvpServerData; each branch replaces the state before acting on
		// it.
		if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_newHistory) 
		{
			srvr.pvpServerData.currentPVPState = srvr.pvpServerData.pvp_pause;
			srvr.pvpServerData.CreateNewPVPHistory ();
			
		} 
		else if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_begin) 
		{
			// Starting a battle costs one blood point. If the bar was full, the count is now max -
			// 1 and the top bar countdown starts; with max 5, going from 5 to 4 triggers it, but
			// going from 4 to 3 does not.
			srvr.my_player.SubtractBP (1);
			GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ().ChangeBP ();
			if (srvr.my_player.bloodPoints_current == srvr.my_player.bloodPoints_max - 1) {
				GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ().TriggerBPCountDown ();
			}
			srvr.pvpServerData.currentPVPState = 4;

			// Zeroes all input axes and buttons for a frame before the battle scene loads.
			Input.ResetInputAxes ();
			Util.loadBattleScene (true);
		} 
		else if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_notQualified) 
		{
			srvr.pvpServerData.currentPVPState = 4;

			// The panel shows the server's reason text, and its single OK button destroys the
			// panel.
			GameObject confPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (this.gameObject.transform, false);
			ConfirmationManager cm = confPanel.GetComponent<ConfirmationManager> ();
			string message = srvr.pvpServerData.isQualifiedMessage;
			cm.Init (message, () => {
				GameObject.DestroyObject (confPanel);
			},string.Empty, 0, "OK");
		}

		// Unity's ScrollRect shrinks the scrollbar handle while content is dragged past its edge.
		// A drop to 80% of the largest size seen (for example 0.5 to 0.4) is therefore read as a
		// pull to refresh the new-opponent list.
		if (scrollBarSize < scrollBar.size)
		{
			scrollBarSize = scrollBar.size;
		}
		if (scrollBar.size <= scrollBarSize*0.8 && !waitForScrollerToReturn && canRefresh && !tutorialBlock && currentWindow == activeWindowList.newList) 
		{
			Debug.Log("scrollBar.size=" + scrollBar.size + "  scrollBarSize=" + scrollBarSize);
			Debug.Log("Refresh News");
			srvr.pvpServerData.PopulatePVPList(this,false);
			Debug.Log("CALLED IN UPDATE SCROLL BAR");
			// canRefresh stays false until the rebuilt list's waitForItemsToAdd sets it again,
			// which stops a refresh from firing every frame while the drag continues.
			canRefresh = false;
			loading.SetActive(true);
			waitForScrollerToReturn = true;
		}
		else
		{
			waitForScrollerToReturn = false;
		}

		if (createNewFriendsList) 
		{
			createNewFriendsList = false;
			Debug.Log("<color=#ffa500ff>Could not find friend list. Creating new list</color>");
			srvr.pvpServerData.CreateFriendsList();
		}

		if (foundPlayer) 
		{	
			foundPlayer = false;
			StartCoroutine(LoadFoundUser());
		}

		if (noFoundPlayer) 
		{	
			noFoundPlayer = false;
			// Lets the physical back button close the alert; CloseAlertMessage resets that
			// binding.
			Util.AddCloseDialogToBackButton(CloseAlertMessage);
			alertMessage.SetActive (true);
			alertMessage.GetComponentInChildren<Text> ().text = "unable to find a player with that name";
			loading.SetActive (false);
		}
	}
		
	/// <summary>
	/// Shows cached opponents when pvpLoaded is set; otherwise it shows the loader and requests the
	/// list from pvpServerData.
	/// </summary>
	public void Battle_PVP_OnPress()
	{
		Debug.Log("<color=#ffa500ff>NEW Selected</color>");

		if (sounds) {
			sounds.PlayButtonSound ();
		}
		currentWindow = activeWindowList.newList;
		messageText.gameObject.SetActive (false);
		if (pvpLoaded) {
			// Turns off pull-to-refresh during the rebuild; waitForItemsToAdd turns it back on if
			// the default list is rebuilt.
			canRefresh = false;
			PopulateOpponentWindow ();
		} else {
			loading.SetActive(true);
			srvr.pvpServerData.PopulatePVPList(this,false);
			Debug.Log("CALLED IN BATTLE ON PRESSED");
		}
	}

	public void Battle_Recent_OnPress()
	{
		Debug.Log("<color=#ffa500ff>RECENT Selected</color>");
		if (sounds) {
			sounds.PlayButtonSound ();
		}
		currentWindow = activeWindowList.recentList;
		messageText.gameObject.SetActive (false);
		// In the tutorial the recent tab never asks the server; FakeAttackerInit supplies the
		// entry instead.
		if (!tutorialBlock) 
		{
			// Reloads when the shared refresh flag is set or nothing has loaded yet; otherwise it
			// redraws from the cached history.
			if (Values.pvp_historyRefresh || !recentLoaded) 
			{
				LoadRecentServerData ();
			}
			 else 
			{
				if (getRealHistorySize () < 1) {
					messageText.gameObject.SetActive (true);
					messageText.text = "YOU HAVE NO PVP HISTORY";
				} else {
					messageText.gameObject.SetActive (false);
				}
				PopulateOpponentWindow ();
			
			}
		} 
		else  
		{
			FakeAttackerInit ();
		
		}
	}

	/// <summary>
	/// Discounts tutorial and vIves opponents only when the history has three or fewer entries. For
	/// example, 2 entries with one tutorial entry give 1, while 5 entries with one tutorial entry
	/// give 5.
	/// </summary>
	int getRealHistorySize()
	{
		int count = srvr.pvpServerData.pvpHistoryData.Count;
		if (srvr.pvpServerData.pvpHistoryData.Count <= 3) {
			//make sure vives or tutorial characters are not left over in the battle history
			foreach (PVPHistoryData hd in srvr.pvpServerData.pvpHistoryData) {
				if (hd.targetObjectId == Values.tutorialPlayerID || hd.targetObjectId == Values.vIvesPlayerID) {
					count--;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// The callback marks recent data as loaded and sets sd_done, and Update rebuilds the window on
	/// a later frame.
	/// </summary>
	private void LoadRecentServerData()
	{

		serverDataState = sd_loading;
		srvr.pvpServerData.PopulateRecentList (this.callBackRecentLoaded, -1);

		loading.SetActive(true);
	}
	void callBackRecentLoaded()
	{
		recentLoaded = true;
		serverDataState = sd_done;
	}

	/// <summary>
	/// Events only show a placeholder message and switch the highlighted tab; no data is loaded.
	/// </summary>
	public void Battle_Event_OnPress()
	{
		Debug.Log("<color=#ffa500ff>EVENT Selected</color>");
		if (sounds) {
			sounds.PlayButtonSound ();
		}
		messageText.gameObject.SetActive (true);
		messageText.text = "Daily and weekly events coming soon!";
		currentWindow = activeWindowList.eventList;
		ActiveButtonSwap();
		
	}

	public void  Battle_Friends_OnPress()
	{
		Debug.Log("<color=#ffa500ff>FRIENDS Selected</color>");

		if (sounds) {
			sounds.PlayButtonSound ();
		}

		currentWindow = activeWindowList.friendsList;
		messageText.gameObject.SetActive (false);

		// Friends are fetched once; later presses redraw from pvpFriendsData.
		if (!friendsLoaded) 
		{
			srvr.pvpServerData.PopulateFriendsList (srvr, this);
			loading.SetActive(true);
		} 
		else
		{
			PopulateOpponentWindow ();
		
		}
	}


	/// <summary>
	/// Highlights the button whose index equals currentWindow and shows only that index's scroll
	/// panel, keeping its grid's RectTransform as activeScrollRect for the friends and recent
	/// builders. scrollPanelList needs at least as many entries as UIButtons. With strongerList (5)
	/// and fewer than six buttons, no index matches, and activeScrollRect keeps its previous value.
	/// </summary>
	private void ActiveButtonSwap()
	{
		Debug.Log("ActiveButtonSwap");
		for (int i=0; i<UIButtons.Count; i++) 
		{
			if (i == (int)currentWindow) 
			{
				UIButtons [i].interactable = false;
				UIButtons [i].image.overrideSprite = activeButtonImage;
				UIButtons [i].GetComponentInChildren<Text> ().color = Values.color_Fail;
				scrollPanelList [i].SetActive (true);
				activeScrollRect = scrollPanelList [i].GetComponentInChildren<GridLayoutGroup> ().gameObject.GetComponent<RectTransform> ();
			
			}
			else
			{
				UIButtons [i].interactable = true;
				UIButtons [i].image.overrideSprite = inactiveButtonImage;
				UIButtons [i].GetComponentInChildren<Text> ().color = Values.color_Inactive;
				scrollPanelList [i].SetActive (false);
			
			}
		}
	}

	/// <summary>
	/// For new opponents, the default list is rebuilt only while the label reads "Show Stronger".
	/// While the stronger view is up, it is left alone unless the stronger list is empty, in which
	/// case the view falls back to the default panel.
	/// </summary>
	private void PopulateOpponentWindow()
	{
		Debug.Log("PopulateOpponentWindow");
		ActiveButtonSwap ();
		switch (currentWindow) 
		{
			case activeWindowList.newList:
				if (showOpponentText.text == showStrongerText) 
				{
					SetupNewPlayersList ();
				}
				else 
				{
					//have no stronger opponents yet show me default opponents
					if (srvr.pvpServerData.pvpStrongerPlayerData.Count <= 0) {
						PVPShowDefaultOpponent ();
					}
				}
				break;
			case activeWindowList.recentList:
				ShowRecentPlayersList ();
				break;
			case activeWindowList.eventList:
				ShowEventList ();
				break;
			case activeWindowList.friendsList:
				SetupFriendsList ();
				break;
		}
	}
	
	
	private void SetupFriendsList()
	{
		// Stopping by name before starting keeps only one rebuild running, so two quick presses
		// cannot interleave card creation.
		StopCoroutine ("SetupFriendsListHelper");
		StartCoroutine ("SetupFriendsListHelper");
	}

	private IEnumerator SetupFriendsListHelper()
	{
		// Clears old cards. For each friend it then waits in 0.1 s steps until that friend's
		// content is done updating, so one slow entry holds up the rest. Each playerObjectId is
		// added once, and entries with an empty id are skipped.
		PVP_cardUI[] items = activeScrollRect.GetComponentsInChildren<PVP_cardUI>(); 
		foreach (PVP_cardUI card in items) 
		{
			Destroy(card.gameObject);
		}
		List<string> playersInList = new List<string> ();
		foreach (CardData card in srvr.pvpServerData.pvpFriendsData) 
		{
			while (!card.doneUpdatingFriendContent)
			{
				yield return new WaitForSeconds(0.1f);
			}
			if (!playersInList.Contains (card.playerObjectId)) 
			{
				if (!string.IsNullOrEmpty (card.playerObjectId)) {
					playersInList.Add (card.playerObjectId);
					GameObject newCard = (GameObject)Instantiate (Resources.Load ("Prefabs/PVPMain/NewPlayer_Object"));
					newCard.transform.SetParent (activeScrollRect.transform, false);
					PVP_cardUI newCardUI = newCard.GetComponent<PVP_cardUI> ();
					Button cardButton = newCard.GetComponentInChildren<Button> ();
					cardButton.transition = Selectable.Transition.None;
					cardButton.onClick.AddListener (newCardUI.OnClick);
					newCardUI.AssignCardData (card, yesNoButton, rematchPanel, -1);
				} else {
					Debug.Log ("Not adding player because his meta data is empty (probably a facebook user? " + card.facebookId + ")");
				}
			}
		}	
	}

	private void ShowEventList()
	{
	}

	private void ShowRecentPlayersList()
	{
		
		// Tutorial and vIves opponents are never drawn. For each other entry, found becomes true
		// when some history entry shares its target id, or has an attackerPlayerCardId equal to
		// its attackerObjectId, and also has playerIsAttacker set; outside that case, and always
		// during the tutorial, it stays false.
		Recent_cardUI[] items = activeScrollRect.GetComponentsInChildren<Recent_cardUI>(); 
		foreach (Recent_cardUI card in items) 
		{
			Destroy(card.gameObject);
		}

		List<PVPHistoryData> tempHistData = new List<PVPHistoryData> ();
		tempHistData = srvr.pvpServerData.pvpHistoryData;
		foreach (PVPHistoryData data in tempHistData) {
			if (data.targetObjectId != Values.tutorialPlayerID && data.targetObjectId != Values.vIvesPlayerID) {
				GameObject newCard = (GameObject)Instantiate (PVPRecentObject);
				newCard.transform.SetParent (activeScrollRect.transform, false);
				bool found = false;
				if (!tutorialBlock) {
					for (int i = 0; i < tempHistData.Count; i++) {
						if (data.targetObjectId == tempHistData [i].targetObjectId ||
						    data.attackerObjectId == tempHistData [i].attackerPlayerCardId) {
                            if (tempHistData [i].playerIsAttacker) {
								found = true;
							}
						}
					}
				}
				newCard.GetComponent<Recent_cardUI> ().AssignCardData (data, rematchPanel, found, -1);

				// In the tutorial, tapping the card also advances to step 2.
				if (tutorialBlock) {
					newCard.GetComponentInChildren<Button> ().onClick.AddListener (delegate {
						TutorialSteps (2);
					});
				}
			}
		}
		isRecentPanelFilled = true;
	}
	
	/// <summary>
	/// Replaces any previous cards in the default panel with one card per pvpNewPlayerData entry,
	/// in list order.
	/// </summary>
	private void SetupNewPlayersList()
	{
		Debug.Log ("CALLED");
		PVP_cardUI[] items = defaultPlayerPanel.GetComponentsInChildren<PVP_cardUI> (); 
		foreach (PVP_cardUI card in items) {
			Destroy (card.gameObject);
		}

		for( int i = 0; i < srvr.pvpServerData.pvpNewPlayerData.Count; i++)
		{
			CardData card = srvr.pvpServerData.pvpNewPlayerData[i];
			GameObject newCard = (GameObject)Instantiate (Resources.Load ("Prefabs/PVPMain/NewPlayer_Object"));
			newCard.transform.SetParent (defaultPlayerPanel.transform, false);
			PVP_cardUI newCardUI = newCard.GetComponent<PVP_cardUI> ();
			Button cardButton = newCard.GetComponentInChildren<Button> ();
			cardButton.transition = Selectable.Transition.None;
			cardButton.onClick.AddListener (newCardUI.OnClick);
			newCardUI.AssignCardData (card, yesNoButton, rematchPanel, -1);
		}
		if (srvr.pvpServerData.pvpNewPlayerData.Count < 1) {
			messageText.gameObject.SetActive (true);
			messageText.text = "WE COUlD NOT FIND ANY OPPONENTS IN YOUR POWER RANGE. UPGRADE YOUR CARDS TO FIND NEW ENEMIES!";
		} else {
			messageText.gameObject.SetActive (false);
		}
		
		//have to wait to get the scrollBar size because there is a delay in adding new cards
		StartCoroutine (waitForItemsToAdd ());
	}

	/// <summary>
	/// Reads the handle size only after a one-second delay, so it reflects the full list, and only
	/// then re-arms pull-to-refresh.
	/// </summary>
	IEnumerator waitForItemsToAdd()
	{
		yield return new WaitForSeconds (1);
		scrollBarSize = scrollBar.size;
		canRefresh = true;
	}

	/// <summary>
	/// Empty names are ignored, and the field is cleared once the search is sent. Update then
	/// reacts to foundPlayer or noFoundPlayer.
	/// </summary>
	public void OnButtonSearch(Text _name)
	{
		if (_name.text != "") 
		{
			loading.SetActive(true);
			srvr.pvpServerData.SearchForPlayerByName(_name.text);
			_name.text = "";
			Debug.Log ("OnButtonSearch");
		}
	}

	/// <summary>
	/// The rematch action validates a battle against the search result's player and card. The
	/// loader is hidden half a second after the card image load starts. symbolType is 1-based: a
	/// value of 1 loads the sprite named by symbolNames[0].
	/// </summary>
	IEnumerator LoadFoundUser()
	{
		UnityEngine.Events.UnityAction newAction = () => {
			srvr.pvpServerData.ValidatePVPBattle (srvr.pvpServerData.pvpSearchResult.playerObjectId, srvr.pvpServerData.pvpSearchResult.name, srvr.pvpServerData.pvpSearchResult.cardDataObjectId, -1, 1, null);
		};

		CardMeta cm = srvr.cardsMetaList [srvr.pvpServerData.pvpSearchResult.cardMetaId];
		cm.loadImageToSprite (null, rematchCardImage);

		yield return new WaitForSeconds(.5f);

		loading.SetActive(false);

		int symbolType = srvr.cardsMetaList [srvr.pvpServerData.pvpSearchResult.cardMetaId].symbolType;
		Sprite mySprite;
		mySprite =  Resources.Load<Sprite> ("Sprites/Match3Symbols/i_" + Values.symbolNames [symbolType - 1]);
		rematchSymbolImage.overrideSprite = mySprite;
		rematchPanel.CreateNewMatchPanel (srvr.pvpServerData.pvpSearchResult, newAction, rematchCardImage, rematchSymbolImage);
	}
	public void TutorialSteps(int _step)
	{
		// Stages run from 0 to 3; any other value does nothing.
		switch (_step) {
		case 0: 
			{			
				// Step 0 sets tutorialBlock before calling Battle_Recent_OnPress, so that call
				// takes the fake-attacker path, which in turn runs step 1.
				tutorialPanel.SetActive (true);
				tutorialBlock = true;
				backButton.SetActive (false);
				tutorialArrow [0].SetActive (true);
				searchButton.SetActive (false);
				GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ().blocker.SetActive(true);
				//highlight recent button
				UIButtons [1].interactable = true;
				Battle_Recent_OnPress ();
				//attack for free
				if (srvr.my_player.bloodPoints_current < srvr.my_player.bloodPoints_max) {
					// The point is added only when below max, so a full bar stays at max.
					srvr.my_player.AddBP (1);
					GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ().ChangeBP ();
				}
			}
			break;
		case 1: 
			{
				tutorialArrow [1].SetActive (true);
				tutorialArrow [0].SetActive (false);
				tutorial [0].gameObject.SetActive (false);
				string msg = "select REMATCH to get revenge on your attacker"; 
				tutorial [1].init (msg,null);
			}
			break;
		case 2: 
			{
				// Step 2 runs from the tutorial card's click listener in ShowRecentPlayersList.
				tutorialArrow [2].SetActive (true);
				tutorialArrow [1].SetActive (false);
				tutorial [1].close();
			}
			break;
		case 3: 
			{
				foreach (GameObject go in tutorialArrow) {
					go.SetActive (false);
				}
			}
			break;
		}
	}
	void FakeAttackerInit()
	{
		// The tab buttons must be disabled after PopulateOpponentWindow, because its
		// ActiveButtonSwap re-enables every button except the active one; disabling them
		// afterwards keeps the tutorial on this tab.
		TutorialSteps (1);
		messageText.gameObject.SetActive (false);
		//create fake rematch for tutorial as it needs the player attacker id
		srvr.FakeAttacker();
		PopulateOpponentWindow ();
		foreach (Button button in UIButtons) {
			button.interactable = false;
		}

	}

	public void CloseAlertMessage()
	{
		alertMessage.SetActive (false);
		Util.ResetPhysicalBackButton();
	}

	public GameObject friendAddPanel;
	public Text friendAddText;
	public void AddFriendWindow (string name)
	{
		friendAddPanel.SetActive (true);
		friendAddText.text = "you have added " + name + " to your friend list";
	}

	public void OnFacebookInviteButtonTapped()
	{
		// A logged-in player sends an app request with a cap of 100 recipients; anyone else is
		// offered account linking through a confirmation panel.
		if (ServerData.Instance.my_player.fb_loggedIn) {
			Facebook.Unity.FB.AppRequest (
				"Join me in the Demimonde.",null,null,null,100,string.Empty,"Play Demimonde with me!", FriendInviteCallback);
			return;
		} else {

			GameObject confPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (this.gameObject.transform, false);
			ConfirmationManager cm = confPanel.GetComponent<ConfirmationManager> ();
			cm.facebookShareAvatar = true;
			cm.Init ("Would you like to connect this account with facebook?", () => {LogInFacebook(confPanel);},string.Empty, 0, "connect");
		}
	}

	public TopBar_Canvas topBar;
	 void FriendInviteCallback (Facebook.Unity.IAppRequestResult result){
		// The invite counts as sent only if the result exists, has a "to" entry and that list is
		// not empty. Each invited id is saved before the top bar shows the outcome.
		bool receivedinvite = true;
		Debug.Log ("appRequestCallback");
		if (result != null) 
		{
			
			IDictionary<string, object> resultObject = result.ResultDictionary;
			object request_id = 0;
			List<object> usersInvited = new List<object>();
			if (resultObject.ContainsKey ("to")) {
				usersInvited = (List<object>)resultObject ["to"];

			} else {

				usersInvited = new List<object> ();
				receivedinvite = false;
			}

			if (usersInvited.Count <= 0) {
				receivedinvite = false;
			}
			foreach (object user in usersInvited) {
				ServerData.Instance.my_player.SaveToFacebookInvites (user.ToString ());
			}

		}
		else
		{
			receivedinvite = false;
		}

		string message = string.Empty;
		if (receivedinvite) {
			message = "Request Sent. you will receive 100 gold if your invited friend installs the game and connects to Facebook";
		} else {
			message = "Request Failed.Try again";
		}
		topBar.InitMessage (message, false);
	}

	void LogInFacebook(GameObject gO)
	{
		// Starts the Facebook connection, removes the prompt panel and restores the back button.
		ServerData.Instance.FB_connect.init ();
		Destroy (gO);
		Util.ResetPhysicalBackButton();
	
	}

	public Text showOpponentText;
	public GameObject strongerPlayerPanel;
	public GameObject defaultPlayerPanel;

	public void PVPShowStrongerOpponent()
	{
		//already loaded so just use it
		if (strongerLoaded) {
			showOpponentText.text = showWeakerText;
			defaultPlayerPanel.SetActive (false);
			strongerPlayerPanel.SetActive (true);
			scrollPanelList [0].GetComponent<ScrollRect>().content = strongerPlayerPanel.GetComponent<RectTransform>();
			if (srvr.pvpServerData.pvpStrongerPlayerData.Count <= 0) {
				messageText.text = "No opponents found!";
				messageText.gameObject.SetActive (true);
			}
		} else {
			loading.SetActive(true);
			StartCoroutine(GetStrongerOpponents());
		}
	}

	/// <summary>
	/// Requests with the stronger flag and checks every frame until strongerLoaded is true, then
	/// adds one card per entry to strongerPlayerPanel. A card whose cardButton is null is still
	/// added, but without a click handler. It finishes by switching currentWindow to strongerList
	/// and retargeting the ScrollRect.
	/// </summary>
	IEnumerator GetStrongerOpponents()
	{
		showOpponentText.text = showWeakerText;
		srvr.pvpServerData.PopulatePVPList(this,true);

		while (!strongerLoaded)
		{
			yield return null;
		}

		
		//populate stronger opponents
		if (srvr.pvpServerData.pvpStrongerPlayerData.Count > 0) {
			foreach (CardData card in srvr.pvpServerData.pvpStrongerPlayerData) {
				GameObject newCard = (GameObject)Instantiate (Resources.Load ("Prefabs/PVPMain/NewPlayer_Object"));
				newCard.transform.SetParent (strongerPlayerPanel.transform, false);
				PVP_cardUI newCardUI = newCard.GetComponent<PVP_cardUI> ();
				Button cardButton = newCardUI.cardButton;
				if (cardButton != null) {
					cardButton.transition = Selectable.Transition.None;
					cardButton.onClick.AddListener (newCardUI.OnClick);
				}
				newCardUI.AssignCardData (card, yesNoButton, rematchPanel, -1);
			}
		} else {
			messageText.text = "No opponents found!";
			messageText.gameObject.SetActive (true);
		}
		defaultPlayerPanel.SetActive (false);
		strongerPlayerPanel.SetActive (true);
		currentWindow = activeWindowList.strongerList;
		//change the scroll rect it's referencing
		scrollPanelList [0].GetComponent<ScrollRect> ().content = strongerPlayerPanel.GetComponent<RectTransform> ();
		loading.SetActive (false);
	}

	/// <summary>
	/// Undoes the stronger view: back to newList, with the label reading "Show Stronger" and the
	/// default panel visible and scrollable.
	/// </summary>
	public void PVPShowDefaultOpponent()
	{
		messageText.gameObject.SetActive (false);
		currentWindow = activeWindowList.newList;
		showOpponentText.text = showStrongerText;
		defaultPlayerPanel.SetActive (true);
		strongerPlayerPanel.SetActive (false);
		scrollPanelList [0].GetComponent<ScrollRect>().content = defaultPlayerPanel.GetComponent<RectTransform>();
	}

	public void OnShowOpponentButtonPressed()
	{
		// Pull-to-refresh stays off until the default list is next rebuilt, and the label decides
		// which way to toggle.
		canRefresh = false;
		if (showOpponentText.text == showStrongerText) {
			PVPShowStrongerOpponent ();
		} else {
			PVPShowDefaultOpponent ();
		}
	}


}
