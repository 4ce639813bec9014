/*
 * Runs a tournament screen whose tabs show opponents, recent battles, ranks and prizes, swapping
 * the visible scroll panel and filling it from data held by the ServerData singleton. Server
 * requests are asynchronous, so callbacks and coroutines only set flags (serverDataState,
 * registationComplete, doneUpdatingRank, strongerLoaded and the done flags on the tour data), and
 * Update polls them each frame to hide the loading indicator and rebuild the active panel. Update
 * also starts init once server setup reports complete; init decides whether the tournament has
 * started or ended and, for a finished tournament the player joined, fetches their rank and the
 * top-100 leaderboard before opening the opponents tab. UI buttons and scroll panels are indexed
 * by casting the current window, so their list order must match the enum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TournamentScene : MonoBehaviour
{
    /// <summary>
    /// The integer value of each entry is used as an index into UIButtons and scrollPanelList, so
    /// entries must stay in the same order as those inspector lists.
    /// </summary>
    enum activeWindowList
    {
        tourList,
        recentList,
        rankList,
        prizeList,
        strongerList
    }

    /// <summary>
    /// Starts as tourList, the enum default. It picks the panel that PopulateOpponentWindow fills
    /// and the button that ActiveButtonSwap highlights.
    /// </summary>
    activeWindowList currentWindow;

    public GameObject mainPanel;
    public List<GameObject> scrollPanelList;
    /// <summary>
    /// Content RectTransform of the visible scroll panel, set by ActiveButtonSwap. Card and rank
    /// items are added under it and cleared from it.
    /// </summary>
    RectTransform activeScrollRect;

    public GameObject tourOpponentPanel, strongerTourOpponentPanel;

    public Scrollbar scrollBar;
    /// <summary>
    /// Largest scrollbar size seen so far, used as the baseline for the refresh check in Update.
    /// </summary>
    float scrollBarSize;
    /// <summary>
    /// Set only by waitForItemsToAdd and cleared when a refresh request fires, so at most one
    /// refresh runs per re-arm.
    /// </summary>
    bool canRefresh;
    public GameObject cardUI, PVPRecentObject;

    ServerData srvr;
    bool beginLoad;

    public YesNoButton yesNoButton;
    public Rematch_panel rematchPanel;
    public Sprite activeButtonImage, inactiveButtonImage;
    public List<Button> UIButtons;
    public Text messageText;
    public bool rankTopLoaded, recentLoaded, tournamentLoaded, strongerLoaded, rankFriendsLoaded, prizesLoaded;
    public static bool createNewFriendsList, foundPlayer, noFoundPlayer;
    GameSound sounds;
    public GameObject loading;
    bool makeShields;
    /// <summary>
    /// serverDataState moves from sd_loading to sd_done in data callbacks, and Update sets it back
    /// to sd_idle after rebuilding the panel. sd_idle defaults to 0.
    /// </summary>
    public int sd_loading = 1, sd_idle, sd_done = 2;
    public int serverDataState;
    /// <summary>
    /// Set when a refresh fires and cleared on any frame where the refresh condition does not hold.
    /// </summary>
    private bool waitForScrollerToReturn;
    public GameObject friendAddPanel;
    public Text friendAddText;
    private TourServerData tourServerData;
    public GameObject tourRegisterPanel;
    public Text tournamentTitleText, tournamentDescText, tournamentStartTimeText, tournamentEndTimeText, tournamentCostText;
    /// <summary>
    /// Set by the registration callback and consumed in Update, where the result is applied and the
    /// flag cleared.
    /// </summary>
    private bool registationComplete;
    public GameObject registationBtn;
    private bool tournamentStarted;
    private bool tournamentOver;
    public Text tourStartTimeValue, tourEndTimeValue, userRegisteredText;
    
    public GameObject rankScrollTitleBar;
    public Text tourTitleSubHeadingInfo;
    public RankItem rankItem;
    public Text yourRankText;
    public Button claimRewardButton;
    public GameObject prizeMainPanel;
    public GameObject rankPanel, playerRankPanel;
    public GameObject showButton;
    /// <summary>
    /// These labels also act as state. The show button's text tells which opponent list is visible,
    /// and yourRankText holding backToLeaderboardText means the player-centred rank list is
    /// visible.
    /// </summary>
    string showStrongerText = "Show Stronger";
    string showWeakerText = "Show Weaker";
    string backToLeaderboardText = "Show Top 100 Leaderboard";
    private string titleSubHeadingText;
    private string yourRankString;
    private bool debugMode;
    /// <summary>
    /// Set when rank data is ready. Update then re-enables the rank tab and sets the rank label.
    /// </summary>
    private bool doneUpdatingRank = false;
    private bool isRegistered = false;
    private bool prizeLoaded;
    private bool playerLBLoaded;
    private bool needToChangeRankText;

    /// <summary>
    /// Caches the server singletons and shows the loader until the first data arrives. The music
    /// and sound objects are found by name and are optional; sounds stays null when absent, so
    /// every button handler checks it before playing.
    /// </summary>
    void Start ()
	{
        srvr = ServerData.Instance;
        tourServerData = srvr.tourServerData;
        loading.SetActive(true);
        messageText.gameObject.SetActive(false);
        serverDataState = sd_idle;
        if (Values.music == null)
        {
            debugMode = true;
        }
        if(GameObject.Find("musicObj") != null)
            GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.mainTitle);
        if(GameObject.Find("soundObj") != null)
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        if(tourServerData.tourUserMeta != null)
        {
            isRegistered = true;
        }
    }

    /// <summary>
    /// Runs once from Update. CompareTo returning zero or less means the date is at or before
    /// server time, so a start date equal to now already counts as started.
    /// </summary>
    IEnumerator init()
    {
        if (tourServerData.tourMeta != null)
        {
            if (tourServerData.tourMeta.startDate.CompareTo(srvr.GetCurrentServerTime()) <= 0)
            {
                tournamentStarted = true;
            }

            if (tourServerData.tourMeta.endDate.CompareTo(srvr.GetCurrentServerTime()) <= 0)
            {
                tournamentOver = true;
            }
        }

        if (tourServerData.tourUserMeta != null)
        {
            isRegistered = true;
        }

        if(tourServerData.tourUserMeta != null)
        {
            // The approximate rank is requested for any registered player, but it is waited for
            // only when the tournament is over.
            tourServerData.Cloud_getRank(tourServerData.tourUserMeta.totalWins, tourServerData.tourMeta.tourId);

            if (tournamentOver)
            {

                //Get Rank from server
                while(!tourServerData.doneFindingRank)
                {
                    yield return null;
                }

                Debug.Log("DONE GETTING APPROX RANK");
                tourServerData.doneFindingRank = false;

                //Get Leaderboard List
                tourServerData.Cloud_getLeaderboard(100, tourServerData.tourMeta.tourId, null);
                while(!tourServerData.doneGettingLB)
                {
                    yield return null;
                }

                Debug.Log("DONE GETTING LB");
                tourServerData.doneGettingLB = false;

                // If the player is in the top 100, their exact rank from the list replaces the
                // approximate one; otherwise the approximate rank stays.
                foreach (LeaderMeta leader in tourServerData.leaderboard)
                {
                    if (leader.userId == ServerData.Instance.my_player.playerObjectId)
                    {
                        tourServerData.playerRank = leader.rank;
                        break;
                    }
                }
            }
        }

        Debug.Log("DONE GETTING RANK");
        // Always opens the opponents tab at the end, whatever branch ran above.
        OnPress_Tournament();
    }
	
	void Update ()
	{
	    // beginLoad makes sure init starts only once, and only after server setup reports
	    // complete.
	    if(!beginLoad && Values.serverInitComplete())
        {
            beginLoad = true;
            StartCoroutine(init());
        }

        // A data callback finished: hide the loader, rebuild the active panel, and on the recent
        // tab show a message when history is empty.
        if (serverDataState == sd_done)
        {
            Debug.Log("SERVER DATA STATE DONE");
			loading.SetActive(false);
			serverDataState = sd_idle;
			PopulateOpponentWindow();

            if(currentWindow == activeWindowList.recentList && srvr.pvpServerData.pvpHistoryData.Count < 1)
            {
                messageText.gameObject.SetActive(true);
                messageText.text = "YOU HAVE NO PVP HISTORY";
            }
		}
		
        // Reacts to PVP states set elsewhere. Each branch moves currentPVPState on before acting,
        // so the action runs once, not every frame.
        if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_newHistory)
        {
            srvr.pvpServerData.currentPVPState = srvr.pvpServerData.pvp_pause;
            srvr.pvpServerData.CreateNewPVPHistory();
        }
        else if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_begin)
        {
            //deduct blood points here. if the player attacked
            srvr.my_player.SubtractBP(1);
            GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeBP();

            // True only right after the subtraction left the player one below max, e.g. max 5 and
            // current 4, so the countdown starts when points first drop from full.
            if (srvr.my_player.bloodPoints_current == srvr.my_player.bloodPoints_max - 1)
                GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().TriggerBPCountDown();

            // Moves the state off pvp_begin so this branch does not run again on the next frame.
            srvr.pvpServerData.currentPVPState = 4;
            // Clears held input before loading the battle scene.
            Input.ResetInputAxes();
            Util.loadBattleScene(isPVP: true);
        } else if (srvr.pvpServerData.currentPVPState == srvr.pvpServerData.pvp_notQualified)
        {
            //ON attacking pvp target
            srvr.pvpServerData.currentPVPState = 4;
            // Shows the server's qualification message in a confirmation panel that is destroyed
            // when OK is pressed.
            GameObject confPanel = Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
            confPanel.transform.SetParent(mainPanel.gameObject.transform, false);
            ConfirmationManager ConfirmScreen = confPanel.GetComponent<ConfirmationManager>(); //reference to ConfirmationManager class, which is attached to GameObject Confirmation Panel
            string message = srvr.pvpServerData.isQualifiedMessage;

            ConfirmScreen.Init(message, delegate { DestroyObject(confPanel); }, string.Empty, 0, "OK");
        }

        if (scrollBarSize < scrollBar.size)
			scrollBarSize = scrollBar.size;

		// Refresh fires when the scrollbar shrinks to 80% or less of its largest size, e.g. a
		// baseline of 0.5 triggers at 0.4 or below, and only on the opponents tab while canRefresh
		// is set.
		if (scrollBar.size <= scrollBarSize * 0.8 && !waitForScrollerToReturn && canRefresh && currentWindow == activeWindowList.tourList)
		{
			Debug.Log("scrollBar.size=" + scrollBar.size + "  scrollBarSize=" + scrollBarSize);
			Debug.Log("Refresh News");

			srvr.tourServerData.Cloud_getTourPVPList(this, false);

			canRefresh = false;
			loading.SetActive(true);
			waitForScrollerToReturn = true;
		}
		else
		{
			waitForScrollerToReturn = false;
		}

		// The registration callback only set a flag; the outcome is read from
		// isRegisteredForTournament here.
		if (registationComplete)
		{
			registationComplete = false;
			loading.SetActive(false);
			if (tourServerData.isRegisteredForTournament)
			{
				handleUserRegistered();
			}
			else
			{
				HandleUnsuccessfulRegister();
			}
		}

		// The rank tab button was disabled in OnPress_Rank to block repeated presses until rank
		// data is ready.
		if(doneUpdatingRank)
		{
			doneUpdatingRank = false;
			UIButtons[(int)activeWindowList.rankList].enabled = true;
			yourRankText.gameObject.transform.parent.gameObject.SetActive(true);
			if (tourServerData.tourUserMeta != null)
			{
				yourRankText.text = backToLeaderboardText;
			}
			else
			{
				yourRankText.text =  "YOUR RANK: N/A";
				yourRankText.gameObject.transform.parent.gameObject.SetActive(false);
			}
		}


	}
	
	/// <summary>
	/// Fetches the top-100 list on first use; later presses rebuild from cached data.
	/// </summary>
	public void OnPress_Rank ()
	{
		Debug.Log("<color=#ffa500ff>ORank Selected</color>");

	    if (sounds)
            sounds.PlayButtonSound();
				
		currentWindow = activeWindowList.rankList;
		rankScrollTitleBar.SetActive(true);
        messageText.gameObject.SetActive(false);
		UIButtons[(int)activeWindowList.rankList].enabled = false;
		if(!rankTopLoaded)
		{
            
            serverDataState = sd_loading;
            loading.SetActive(true);
			// For a finished tournament, init already fetched the leaderboard for registered
			// players, so only unregistered ones fetch here. The done flags are set at once
			// without waiting for the callback.
			if(!tournamentOver)
			{
				tourServerData.Cloud_getLeaderboard(100, tourServerData.tourMeta.tourId, CallbackLeaderboardTop);
			}
			else
			{
                if(tourServerData.tourUserMeta == null)
				{
				    tourServerData.Cloud_getLeaderboard(100, tourServerData.tourMeta.tourId, CallbackLeaderboardTop);
				}            
			    rankTopLoaded = true;
                doneUpdatingRank = true;
			    serverDataState = sd_done;
			}
		}
		else
		{
			doneUpdatingRank = true;
            messageText.gameObject.SetActive(false);
            PopulateOpponentWindow();
		}
	}

    /// <summary>
    /// Marks the top list as loaded and, for a registered player, takes their rank from it when
    /// they appear. Update then rebuilds the rank panel.
    /// </summary>
    public void CallbackLeaderboardTop()
    {
        rankTopLoaded = true;

        if (tourServerData.tourUserMeta != null)
        {
            foreach (LeaderMeta leader in tourServerData.leaderboard)
            {
                if (leader.userId == srvr.my_player.playerObjectId)
                {
                    tourServerData.playerRank = leader.rank;
                    break;
                }
            }
        }

        doneUpdatingRank = true;
        serverDataState = sd_done;
    }

    /// <summary>
    /// Prize panels are built only once, so later presses just show the existing ones.
    /// </summary>
    public void OnPress_Prizes()
    {
        Debug.Log("<color=#ffa500ff>Prizes Selected</color>");

        if (sounds)
            sounds.PlayButtonSound();

        currentWindow = activeWindowList.prizeList;
        rankScrollTitleBar.SetActive(false);
        yourRankText.gameObject.transform.parent.gameObject.SetActive(false);
        PopulateOpponentWindow();
    }

	public void OnPress_Recent()
	{
        Debug.Log("<color=#ffa500ff>RECENT Selected</color>");

        if (sounds)
            sounds.PlayButtonSound();

        currentWindow = activeWindowList.recentList;
	    rankScrollTitleBar.SetActive(false);
		if (tourServerData.tourUserMeta != null)
		{
			tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(true);
		}
		// Checked after the registered check, so a finished tournament hides the subheading even
		// for registered players.
		if(tournamentOver)
		{
			tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(false);
		}		
		yourRankText.gameObject.transform.parent.gameObject.SetActive(false);
		// Reloads when Values.tourRecentRefresh is set or nothing has been loaded yet; otherwise
		// rebuilds from cached history.
		if (Values.tourRecentRefresh || !recentLoaded)
        {
			LoadRecentServerData();
        }
        else
        {
            messageText.gameObject.SetActive(false);
            PopulateOpponentWindow();
        }
    }

    /// <summary>
    /// The callback only flips flags; Update then rebuilds the recent panel on the next frame.
    /// </summary>
    void LoadRecentServerData()
    {
        serverDataState = sd_loading;
        srvr.pvpServerData.PopulateRecentList(callBackRecentLoaded, srvr.tourServerData.tourMeta.tourId);
        
        loading.SetActive(true);
    }

    void callBackRecentLoaded()
    {
        recentLoaded = true;
        serverDataState = sd_done;
    }

	/// <summary>
	/// Chooses between three views: no tournament, the opponent list for a registered player in a
	/// running or ended tournament, or the registration panel.
	/// </summary>
	public void OnPress_Tournament()
	{
        Debug.Log("<color=#ffa500ff>Main Selected</color>");

        if (sounds)
            sounds.PlayButtonSound();

        messageText.gameObject.SetActive(false);
		currentWindow = activeWindowList.tourList;

	    loading.SetActive(false);
		rankScrollTitleBar.SetActive(false);
		yourRankText.gameObject.transform.parent.gameObject.SetActive(false);
        ActiveButtonSwap();
		bool unregisteredForTooLong = false;
		if (tourServerData.tourMeta != null)
		{
			// A registration start later than server time means registration is not open yet, and
			// that case is treated the same as no tournament.
			int rv = tourServerData.tourMeta.regStartDate.CompareTo(srvr.GetCurrentServerTime());
			if(rv > 0)
			{
				unregisteredForTooLong = true;
			}
		}

		// A missing tournament or a tourId of -1 also counts as no tournament; only the first tab
		// is left usable.
		if (tourServerData.tourMeta == null || unregisteredForTooLong || tourServerData.tourMeta.tourId == -1)
		{
			messageText.gameObject.SetActive(true);
			messageText.text = "There is currently no active Tournament. Please check back later.";
			tourRegisterPanel.SetActive(false);
			showButton.SetActive(false);
			tourTitleSubHeadingInfo.gameObject.transform.parent.gameObject.SetActive(false);
			EnableOneTab(0);
			return;
		}

		// Registered and running: a countdown to the end date shows in the subheading and calls
		// HandleTournamentOver when it reaches zero.
		if (tourServerData.isRegisteredForTournament && tournamentStarted && !tournamentOver)
		{
			tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(true);
			float remainingTimeInSec = Util.GetRemainingTimeInSeconds(tourServerData.tourMeta.endDate);
			StartCoroutine(Util.CountDown(remainingTimeInSec, tourTitleSubHeadingInfo, () => HandleTournamentOver(), "Time Left:\n"));
			EnableAllTabs();

			if (!tournamentLoaded) //load once.
			{
				showOpponentsList();
			}
			else
			{
				// The message was hidden at the top of this method, so it is shown again when the
				// stronger list is visible and empty.
				if (showButton.GetComponentInChildren<Text>().text == showWeakerText)
				{
					if (srvr.tourServerData.strongerTourPVPList.Count <= 0)
					{
						messageText.text = "No opponents found!";
						messageText.gameObject.SetActive(true);
					}
				}
			}

		}
		else if (tourServerData.isRegisteredForTournament && tournamentOver)
		{
			tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(false);
			EnableAllTabs();
			HandleTournamentOver();
		}
		else
		{
			loading.SetActive(false);
			tourTitleSubHeadingInfo.transform.parent.gameObject.SetActive(false);
			tourRegisterPanel.SetActive(true);
			showButton.SetActive(false);
			initRegistrationData();
			if (tourServerData.isRegisteredForTournament && !tournamentStarted)
			{
				showUserRegisteredButNotStated();
			}
			else
			{
				showUserNotRegistered();
			}
		}
	}

	/// <summary>
	/// Requests the default opponent list; false selects it rather than the stronger list.
	/// </summary>
	private void showOpponentsList()
	{
		Debug.Log("showOpponentsList " + srvr.runningTime);
		loading.SetActive(true);
		tourRegisterPanel.SetActive(false);
		showButton.SetActive(true);
		tourServerData.Cloud_getTourPVPList(this, false);
	}

	private void showUserRegisteredButNotStated()
	{
		registationBtn.SetActive(false);
		userRegisteredText.gameObject.SetActive(true);
		EnableOneTab(0, 3);
	}

	private void showUserNotRegistered()
	{	
		if(!tournamentOver)
		{
			registationBtn.SetActive(true);
			userRegisteredText.gameObject.SetActive(false);
			EnableOneTab(0, 3);
		}
		else
		{
			HandleTournamentOver();
		}
	}

	/// <summary>
	/// Runs when the start countdown ends. The end-time labels move to x = 0 as the start labels
	/// are cleared, and a registered player is switched to the opponent list.
	/// </summary>
	private void updateStartText()
	{
		Vector3 loc = tournamentEndTimeText.rectTransform.localPosition;
		loc.x = 0;
		tournamentEndTimeText.rectTransform.localPosition = loc;
		loc = tourEndTimeValue.rectTransform.localPosition;
		loc.x = 0;
		tourEndTimeValue.rectTransform.localPosition = loc;
		tournamentStartTimeText.text = "";
		tourStartTimeValue.text = "";
		tournamentStarted = true;
		if(srvr.tourServerData.isRegisteredForTournament && !tournamentOver)
		{
			showOpponentsList();
			EnableAllTabs();
		}	
	}

	private void updateEndText()
	{
		tournamentEndTimeText.text = "<color=#FF1212>Tournament Ended</color>";
		tourEndTimeValue.text = "";
	}

	/// <summary>
	/// Starts two countdowns, one to the start date calling updateStartText and one to the end date
	/// calling updateEndText.
	/// </summary>
	private void initRegistrationData()
	{
		tournamentTitleText.text = tourServerData.tourMeta.title;
		tournamentDescText.text = tourServerData.tourMeta.description;
		tournamentCostText.text = "" + tourServerData.tourMeta.goldFee;

		float remainingTimeInSec = Util.GetRemainingTimeInSeconds(tourServerData.tourMeta.startDate);
		StartCoroutine(Util.CountDown(remainingTimeInSec, tourStartTimeValue, () => updateStartText()));

		remainingTimeInSec = Util.GetRemainingTimeInSeconds(tourServerData.tourMeta.endDate);
		StartCoroutine(Util.CountDown(remainingTimeInSec, tourEndTimeValue, () => updateEndText()));
	}

	/// <summary>
	/// The callback only sets registationComplete, so the result is handled in Update.
	/// </summary>
	public void OnButton_RegisterForEvent()
	{
		loading.SetActive(true);
		tourServerData.Cloud_registerForTournament(tourRegisterCallback);
	}

	private void tourRegisterCallback()
	{
		registationComplete = true;
	}

	/// <summary>
	/// Deducts the fee locally and builds a local tourUserMeta from the tournament's settings with
	/// zero wins and losses. Code that checks tourUserMeta then treats the player as registered.
	/// </summary>
	private void handleUserRegistered()
	{
		loading.SetActive(false);
		isRegistered = true;
		srvr.my_player.gold -= tourServerData.tourMeta.goldFee;
		GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeGold();
		OpenRegisteredMessage();

		tourServerData.tourUserMeta = new TournamentUserMeta();
		tourServerData.tourUserMeta.tourId = tourServerData.tourMeta.tourId;
		tourServerData.tourUserMeta.userName = srvr.my_player.username;
		tourServerData.tourUserMeta.totalWins = 0;
		tourServerData.tourUserMeta.totalLosses = 0;
		tourServerData.tourUserMeta.targetIds = new List<string>();
		tourServerData.tourUserMeta.blackListedPlayerIds = new List<string>();
		tourServerData.tourUserMeta.battleRank = 0;
		tourServerData.tourUserMeta.gotReward = false;
		tourServerData.tourUserMeta.rewardId = string.Empty;
		tourServerData.tourUserMeta.deckId = 1;
		tourServerData.tourUserMeta.lb_id = tourServerData.tourMeta.lb_id;
		tourServerData.tourUserMeta.maxScore = tourServerData.tourMeta.maxScore;
		tourServerData.tourUserMeta.branchFactor = tourServerData.tourMeta.branchFactor;
		if(tournamentStarted)
		{
			showOpponentsList();
		}
		else
		{
			showUserRegisteredButNotStated();
		}
	}

	/// <summary>
	/// Only buttons with full alpha are restyled, so tabs dimmed to 0.5 by EnableOneTab keep their
	/// look. The active panel's content is found by GridLayoutGroup first, then
	/// VerticalLayoutGroup.
	/// </summary>
	void ActiveButtonSwap()
	{
        for (int i = 0; i < UIButtons.Count; i++)
        {
            if (i == (int)currentWindow)
            {
                if (UIButtons[i].gameObject.GetComponent<Image>().color.a >= 1)
                {
                    UIButtons[i].interactable = false;
                    UIButtons[i].image.overrideSprite = activeButtonImage;
                    UIButtons[i].GetComponentInChildren<Text>().color = Values.color_Fail;
                }

                scrollPanelList[i].SetActive(true);

				if (scrollPanelList [i].GetComponentInChildren<GridLayoutGroup>() != null)
					activeScrollRect = scrollPanelList [i].GetComponentInChildren<GridLayoutGroup>().gameObject.GetComponent<RectTransform> ();
				else if (scrollPanelList [i].GetComponentInChildren<VerticalLayoutGroup>() != null)
					activeScrollRect = scrollPanelList [i].GetComponentInChildren<VerticalLayoutGroup>().gameObject.GetComponent<RectTransform> ();
            }

            else
            {
                if (UIButtons[i].gameObject.GetComponent<Image>().color.a >= 1)
                {
                    UIButtons[i].interactable = true;
                    UIButtons[i].image.overrideSprite = inactiveButtonImage;
                    UIButtons[i].GetComponentInChildren<Text>().color = Values.color_Inactive;
                }

                scrollPanelList[i].SetActive(false);
            }
        }
	}

	/// <summary>
	/// strongerList has no branch here, so that value rebuilds nothing.
	/// </summary>
	void PopulateOpponentWindow()
	{
		ActiveButtonSwap();
        
		if (currentWindow == activeWindowList.tourList)
		{
			ShowTourList();
		}
		else if(currentWindow == activeWindowList.prizeList)
		{
			ShowPrizeList();
		}
		else if(currentWindow == activeWindowList.recentList)
		{
			ShowRecentPlayersList();
		}
		else if (currentWindow == activeWindowList.rankList)
		{
			ShowRankList();
		}
	}

	/// <summary>
	/// Skipped while the stronger list is showing, which is when the show button reads
	/// showWeakerText. Otherwise old cards are destroyed and one card is made per tourPVPList
	/// entry.
	/// </summary>
	void ShowTourList()
	{
		Debug.Log("<color=yellow>Called in tourlist</color>");
		if (srvr.tourServerData.isRegisteredForTournament)
		{
			if (showButton.GetComponentInChildren<Text>().text != showWeakerText)
			{
				foreach (PVP_cardUI ui in activeScrollRect.GetComponentsInChildren<PVP_cardUI>())
				{
					Destroy(ui.gameObject);
				}

				Debug.Log(activeScrollRect.name);
				foreach (CardData c in srvr.tourServerData.tourPVPList)
				{
					GameObject newCard = Instantiate(cardUI);
					newCard.transform.SetParent(activeScrollRect.transform, false);
					PVP_cardUI ui = newCard.GetComponent<PVP_cardUI>();

					Button button = newCard.GetComponentInChildren<Button>();
					if (button != null)
					{
						button.transition = Selectable.Transition.None;
						button.onClick.AddListener(delegate { ui.OnClick(); });
					}

					ui.AssignCardData(c, yesNoButton, rematchPanel, srvr.tourServerData.tourMeta.tourId);
				}
			}
		}

	}

	/// <summary>
	/// tempList ends up referring to the same history list, not a copy.
	/// </summary>
	void ShowRecentPlayersList()
	{
		foreach (Recent_cardUI ui in activeScrollRect.GetComponentsInChildren<Recent_cardUI>())
		{
			Destroy(ui.gameObject);
		}

		List<PVPHistoryData> tempList = new List<PVPHistoryData>();
		tempList = srvr.pvpServerData.pvpHistoryData;
		foreach (PVPHistoryData history in tempList)
		{
			//Do not show tutorial attacks
			if (history.targetObjectId != Values.tutorialPlayerID)
			{
				GameObject newCard = Instantiate(PVPRecentObject);
				newCard.transform.SetParent(activeScrollRect.transform, false);

				//Decide whether or not the player gets to rematch
				bool rematch = false;
				// rematch becomes true if any entry with the same target, or whose
				// attackerPlayerCardId equals this entry's attackerObjectId, has the player as
				// attacker. The loop includes this entry, so a battle the player started always
				// allows a rematch.
				for (int i = 0; i < tempList.Count; i++)
				{
					if (history.targetObjectId == tempList[i].targetObjectId || history.attackerObjectId == tempList[i].attackerPlayerCardId)
					{
						if (tempList[i].playerIsAttacker)
							rematch = true;
					}
				}
				newCard.GetComponent<Recent_cardUI>().AssignCardData(history, rematchPanel, rematch, srvr.tourServerData.tourMeta.tourId);
			}
		}
	}

	/// <summary>
	/// Rebuilds only while the top-list content is active. While the player-centred list is showing
	/// it only sets needToChangeRankText.
	/// </summary>
	void ShowRankList()
	{
		if(activeScrollRect == rankPanel.GetComponent<RectTransform>())
		{
			foreach (RankItem rItem in activeScrollRect.GetComponentsInChildren<RankItem>())
			{
				Destroy(rItem.gameObject);
			}
			if(tournamentOver && tourServerData.tourUserMeta == null)
			{
				ShowLeaderboard();
			}
			else
			{
				OpenLeaderboardAroundPlayer();
			}
		}
		else
		{
			needToChangeRankText = true;
		}
	}

	/// <summary>
	/// Prize panels go under prizeMainPanel rather than activeScrollRect, and prizeLoaded limits
	/// the build to once per scene.
	/// </summary>
	void ShowPrizeList()
	{
		if(!prizeLoaded)
		{
			prizeLoaded = true;
			foreach(TournamentAwardMeta award in tourServerData.tourMeta.awardList)
			{
				GameObject prizePanelObj = Instantiate(Resources.Load<GameObject>("Prefabs/Tournament/PrizePanel"));
				prizePanelObj.transform.SetParent(prizeMainPanel.transform, false);
				PrizePanel prizePanel = prizePanelObj.GetComponent<PrizePanel>();
				prizePanel.Init(award, tournamentOver);
			}
		}
	}

	/// <summary>
	/// Waits one second, takes the scrollbar size as the new baseline, then allows the next
	/// refresh.
	/// </summary>
	IEnumerator waitForItemsToAdd()
	{
		yield return new WaitForSeconds(1.0f);
		scrollBarSize = scrollBar.size;
		canRefresh = true;
	}

	public void AddFriendWindow(string name)
	{
		friendAddPanel.SetActive(true);
		friendAddText.text = "you have added " + name + " to your friend list";
	}

	/// <summary>
	/// Dims and disables every tab, then restores index and secondIndex. The default -1 matches no
	/// tab.
	/// </summary>
	public void EnableOneTab(int index, int secondIndex = -1)
	{
		for(int i = 0;i< UIButtons.Count;i++)
		{
			Button b = UIButtons[i].GetComponent<Button>();
			if(b != null)
			{
				b.interactable = false;
				b.gameObject.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			}

			if(i == index || i == secondIndex)
			{
				b.interactable = true;
				b.gameObject.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}
		}
	}

	public void HandleUnsuccessfulRegister()
	{
		OpenRegisteredMessage();
	}

	/// <summary>
	/// Used for both successful and failed registration; the text comes from
	/// tourServerData.registeredMessage. The close button is hidden, so only OK dismisses it.
	/// </summary>
	public void OpenRegisteredMessage()
	{
		GameObject confPanel = Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
		confPanel.transform.SetParent(mainPanel.gameObject.transform, false);
		ConfirmationManager ConfirmScreen = confPanel.GetComponent<ConfirmationManager>(); //reference to ConfirmationManager class, which is attached to GameObject Confirmation Panel
		ConfirmScreen.closeButton.gameObject.SetActive(false);
		string message = tourServerData.registeredMessage;
		ConfirmScreen.Init(message, delegate { DestroyObject(confPanel); }, string.Empty, 0, "OK");
	}

	public void DestroyObject(GameObject gO)
	{
		Destroy(gO);
	}

	/// <summary>
	/// Swaps the opponent panel for the registration panel to show tournament details. A registered
	/// player who has not claimed sees the claim button; otherwise a claimed note is shown.
	/// </summary>
	public void HandleTournamentOver()
	{
		tournamentOver = true;
		tourTitleSubHeadingInfo.gameObject.transform.parent.gameObject.SetActive(false);		
		if(tourOpponentPanel.activeInHierarchy)
		{
			tourOpponentPanel.SetActive(false);
			showButton.SetActive(false);
			tourRegisterPanel.SetActive(true);

		}
		initRegistrationData();
		if(registationBtn.activeInHierarchy)
		{
			registationBtn.SetActive(false);
		}
		if(tourServerData.tourUserMeta == null)
		{
		}
		else if(!tourServerData.tourUserMeta.gotReward)
		{
			claimRewardButton.gameObject.SetActive(true);
		}
		else
		{
			claimRewardButton.gameObject.SetActive(false);
			userRegisteredText.gameObject.SetActive(true);
			userRegisteredText.text = "Reward \n Claimed!";
		}
	}

	/// <summary>
	/// Only loads the home screen; no reward logic runs here.
	/// </summary>
	public void ClaimTournamentReward()
	{
		Util.loadScene(Values.scenes[Values.scn_homeScreen]);
	}

	/// <summary>
	/// Toggles by the label text: unless it already reads backToLeaderboardText, the player-centred
	/// list is shown, fetched once and reused after; otherwise the top list returns and the label
	/// shows the player's rank.
	/// </summary>
	public void OpenLeaderboardAroundPlayer()
	{
		if(yourRankText.text != backToLeaderboardText)
		{
			foreach(Transform child in playerRankPanel.transform)
			{
				Destroy(child.gameObject);
			}
			if(!playerLBLoaded)
			{
				StartCoroutine(GetLeaderboardAroundPlayer());
			}
			else
			{
				rankPanel.SetActive(false);
				playerRankPanel.SetActive(true);
				yourRankText.text = backToLeaderboardText;
				PopulateRanks();
			}
		}
		else
		{
			rankPanel.SetActive(true);
			playerRankPanel.SetActive(false);
			scrollPanelList[(int)activeWindowList.rankList].GetComponent<ScrollRect>().content = rankPanel.GetComponent<RectTransform>();
			ShowLeaderboard();
			yourRankText.text = "YOUR RANK: " + tourServerData.playerRank;
		}
	}

	/// <summary>
	/// The label button is disabled while fetching to stop repeated toggles. Ranks are renumbered
	/// around the player, e.g. rank 57 found at index 3 of abovePlayer gives that list ranks 54 to
	/// 58, and belowPlayer continues from 59.
	/// </summary>
	private IEnumerator GetLeaderboardAroundPlayer()
	{
		int playerRank = tourServerData.playerRank;
		Debug.Log("RANK: " + playerRank);
		LeaderMeta playerRankInfo = null;
		int playerIndex = -1;
		bool doneSorting = false;
		yourRankText.transform.parent.GetComponent<Button>().enabled = false;
		tourServerData.Cloud_getLeaderboardAroundPlayer();
		loading.SetActive(true);
		while(!tourServerData.doneGettingPlayerLB)
		{
			yield return null;
		}
		tourServerData.doneGettingPlayerLB = false;
		loading.SetActive(false);
		rankPanel.SetActive(false);
		playerRankPanel.SetActive(true);
		yourRankText.text = backToLeaderboardText;

		bool foundPlayerInLB = false;
		int playerLBIndex = 0;
		for(int i = 0; i < tourServerData.abovePlayer.Count; i++)
		{
			LeaderMeta leader = tourServerData.abovePlayer[i];
			if(leader.userId == ServerData.Instance.my_player.playerObjectId)
			{
				leader.rank = playerRank;
				playerRankInfo = leader;
				foundPlayerInLB = true;
				playerLBIndex = i;
				Debug.Log("FOUND AT:" + i);
				break;
			}
		}

		//If player is not in leaderboard
		if(!foundPlayerInLB)
		{
			playerRankInfo = new LeaderMeta();
			playerRankInfo.rank = playerRank;
			playerRankInfo.username = ServerData.Instance.my_player.username;
			playerRankInfo.userId = ServerData.Instance.my_player.playerObjectId;
			playerRankInfo.totalWins = tourServerData.tourUserMeta.totalWins;
			playerRankInfo.totalLosses = tourServerData.tourUserMeta.totalLosses;
			tourServerData.abovePlayer.Insert(0, playerRankInfo);
			playerLBIndex = 0;
		}

		for(int i = 0; i < tourServerData.abovePlayer.Count; i++)
		{
			tourServerData.abovePlayer[i].rank = playerRank - playerLBIndex  + i;
		}

		int lastAboveRank = playerRank;
		if(tourServerData.abovePlayer.Count > 0)
		{
			lastAboveRank = tourServerData.abovePlayer[tourServerData.abovePlayer.Count - 1].rank;
		}
		for(int i = 0; i < tourServerData.belowPlayer.Count; i++)
		{
			tourServerData.belowPlayer[i].rank = lastAboveRank + i + 1;
		}
		PopulateRanks();
		playerLBLoaded = true;
		yourRankText.transform.parent.GetComponent<Button>().enabled = true;
	}

	/// <summary>
	/// Adds abovePlayer then belowPlayer items to playerRankPanel and makes that the rank scroll
	/// content.
	/// </summary>
	private void PopulateRanks()
	{
		foreach(LeaderMeta leader in tourServerData.abovePlayer)
		{
			RankItem newRank = Instantiate(rankItem);
			newRank.gameObject.SetActive(true);
			newRank.gameObject.transform.SetParent(playerRankPanel.transform, false);
			newRank.init(leader);
		}

		foreach(LeaderMeta leader in tourServerData.belowPlayer)
		{
			RankItem newRank = Instantiate(rankItem);
			newRank.gameObject.SetActive(true);
			newRank.gameObject.transform.SetParent(playerRankPanel.transform, false);
			newRank.init(leader);
		}
		scrollPanelList[(int)activeWindowList.rankList].GetComponent<ScrollRect>().content = playerRankPanel.GetComponent<RectTransform>();
	}

	/// <summary>
	/// The OK callback destroys the panel and opens Values.tournamentRulesPage.
	/// </summary>
	public void OnPress_HelpButton()
	{
		GameObject confPanel = Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
		confPanel.transform.SetParent(mainPanel.gameObject.transform, false);
		ConfirmationManager ConfirmScreen = confPanel.GetComponent<ConfirmationManager>(); //reference to ConfirmationManager class, which is attached to GameObject Confirmation Panel
		ConfirmScreen.closeButton.gameObject.SetActive(true);
		string message = "This will direct you to Penny Dreadful:Demimonde Help Page. Do you want to proceed?";
		ConfirmScreen.Init(message, delegate { OpenTournamentRules(confPanel); }, string.Empty, 0, "OK");
	}

	public void OpenTournamentRules(GameObject gO)
	{
		Destroy(gO);
		Application.OpenURL(Values.tournamentRulesPage);
	}

	/// <summary>
	/// Restores full alpha so ActiveButtonSwap restyles every tab again.
	/// </summary>
	public void EnableAllTabs()
	{
		for (int i = 0; i < UIButtons.Count; i++)
		{
			Button b = UIButtons[i].GetComponent<Button>();
			if (b != null)
			{
				b.interactable = true;
				b.gameObject.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}
		}
	}

	/// <summary>
	/// Clears and refills the active content from the top-100 leaderboard.
	/// </summary>
	public void ShowLeaderboard()
	{
		foreach (RankItem rItem in activeScrollRect.GetComponentsInChildren<RankItem>())
		{
			Destroy(rItem.gameObject);
		}
		foreach(LeaderMeta leader in tourServerData.leaderboard)
		{
			RankItem newRank = Instantiate(rankItem);
			newRank.gameObject.SetActive(true);
			newRank.gameObject.transform.SetParent(activeScrollRect.transform, false);
			newRank.init(leader);
		}
	}

	/// <summary>
	/// After the first load it only swaps panels; the first press fetches through
	/// GetStrongerOpponents.
	/// </summary>
	public void ShowStrongerOpponent()
	{
		if(strongerLoaded)
		{
			showButton.GetComponentInChildren<Text>().text = showWeakerText;
			tourOpponentPanel.SetActive(false);
			strongerTourOpponentPanel.SetActive(true);
			scrollPanelList[(int)activeWindowList.tourList].GetComponent<ScrollRect>().content = strongerTourOpponentPanel.GetComponent<RectTransform>();
			if(srvr.tourServerData.strongerTourPVPList.Count <= 0)
			{
				messageText.text = "No opponents found!";
				messageText.gameObject.SetActive(true);
			}
		}
		else
		{
			loading.SetActive(true);
			StartCoroutine(GetStrongerOpponents());
		}
	}

	/// <summary>
	/// Waits until strongerLoaded becomes true, builds cards from the NewPlayer_Object prefab into
	/// the stronger panel, then switches the view and label.
	/// </summary>
	private IEnumerator GetStrongerOpponents()
	{
		tourServerData.Cloud_getTourPVPList(this, true);
		while(!strongerLoaded)
		{
			yield return null;
		}

		if (srvr.tourServerData.isRegisteredForTournament)
		{
			if (srvr.tourServerData.strongerTourPVPList.Count > 0)
			{
				foreach (PVP_cardUI ui in strongerTourOpponentPanel.GetComponentsInChildren<PVP_cardUI>())
				{
					Destroy(ui.gameObject);
				}

				foreach (CardData c in srvr.tourServerData.strongerTourPVPList)
				{
					GameObject newCard = Instantiate(Resources.Load<GameObject>("Prefabs/PVPMain/NewPlayer_Object"));
					newCard.transform.SetParent(strongerTourOpponentPanel.transform, false);
					PVP_cardUI ui = newCard.GetComponent<PVP_cardUI>();

					Button button = ui.cardButton;
					if (button != null)
					{
						button.transition = Selectable.Transition.None;
						button.onClick.AddListener(delegate { ui.OnClick(); });
					}

					ui.AssignCardData(c, yesNoButton, rematchPanel, srvr.tourServerData.tourMeta.tourId);
				}
			}
			else
			{
				messageText.text = "No opponents found!";
				messageText.gameObject.SetActive(true);
			}
		}

		showButton.GetComponentInChildren<Text>().text = showWeakerText;
		tourOpponentPanel.SetActive(false);
		strongerTourOpponentPanel.SetActive(true);
		scrollPanelList[(int)activeWindowList.tourList].GetComponent<ScrollRect>().content = strongerTourOpponentPanel.GetComponent<RectTransform>();
		loading.SetActive(false);
	}

	/// <summary>
	/// Restores the default opponent panel as scroll content and resets the label to
	/// showStrongerText.
	/// </summary>
	public void ShowDefaultOpponent()
	{
		messageText.gameObject.SetActive(false);
		showButton.GetComponentInChildren<Text>().text = showStrongerText;
		tourOpponentPanel.SetActive(true);
		strongerTourOpponentPanel.SetActive(false);
		scrollPanelList[(int)activeWindowList.tourList].GetComponent<ScrollRect>().content = tourOpponentPanel.GetComponent<RectTransform>();
	}

	/// <summary>
	/// The button's current label decides which list to switch to.
	/// </summary>
	public void OnShowOpponentButtonPressed()
	{
		if(showButton.GetComponentInChildren<Text>().text == showStrongerText)
		{
			ShowStrongerOpponent();
		}
		else
		{
			ShowDefaultOpponent();
		}
	}
}
