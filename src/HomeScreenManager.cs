/*
 * Runs the home screen of a Unity card game. Start sizes the layout from the screen's aspect ratio
 * and launches OnLoading, a coroutine that waits for server initialisation, fades the loading
 * panel, resolves tournament awards, picks a tutorial branch and then runs a series of Check
 * methods. Those methods either add NotificationMeta entries to the player's list or spawn
 * NewsFeed prefabs straight into the scroll panel, and SortAndCreateNewsFeed then renders the
 * list. Update polls shared ServerData state every frame to drive the PvP state machine, the
 * pull-to-refresh gesture on the news scrollbar and the featured-card carousel timer. Most state
 * lives in ServerData.Instance and in static fields that outlive a scene load, and modal windows
 * switch the main canvas render mode and blocker objects to hold input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using ExitGames.Client.Photon.Chat;
using Facebook.MiniJSON;
using Security;

public class HomeScreenManager : MonoBehaviour{


	/// <summary>
	/// Static flag read by LoadEnhance, LoadEvolve, LoadArtifacts and the refill prompts; while it
	/// is true they do nothing, so a tap that ends a scroll gesture does not trigger navigation.
	/// </summary>
	public static bool isScrolling = false;
	/// <summary>
	/// CheckForceUpgrade strips the dots and parses the rest as an integer, so "1.3.6" is compared
	/// as 136 against the required version.
	/// </summary>
	public static string version = "1.3.6";
	/// <summary>
	/// Shown in the build label as "B" plus this number and written into support e-mails by
	/// SendSupportEmail.
	/// </summary>
	public static int buildNumber = 387;
	public static int fbBuildNumber = 48;
	public static string facebookBuild = "dev";
	public static Vector3 myCardButtonPos = Vector3.zero;
	public static Vector3 battleButtonPos = Vector3.zero;
	public static bool goToEvent = false;
	public static bool goToLimited = false;
	public static bool isFeaturedCardGood = false;
	/// <summary>
	/// Static, so it survives scene reloads: once OnLoading has faded the loading panel out, later
	/// visits to this scene skip the fade.
	/// </summary>
	public static bool loaded = false;
	public static bool showOnce = true; //to prevent multiple confirmation windows to show up when changing scene
	/// <summary>
	/// Cleared by CheckDailyReward the first time a reward is claimable with the tutorial off.
	/// </summary>
	public static bool showDailyReward = true;
	public static bool staticDrag = true;


	public RectTransform mainPanel;
	public RectTransform newsFeedScrollPanel;
	public RectTransform loadingPanelRect; 
	public LayoutElement dailyNewsLE;
	public Image loadingPanel;
	public Canvas topBarCanvas;

	public GameObject noNewsPanel;
	public GameObject loadingNewsPanel;

	public GameObject featuredCardMainPanel;
	public GameObject featuredCardDotsPanel;
	public Image featuredCardImg;
	
	public Text buildNumberText;
	public Text notiAmountText;
	public Text myCardNotiText;

	public Scrollbar dailyNewsScroll;
	public Text loadingText;

	public GameObject buttonPanels;
	public Text dailyTimerText;
	public Button dailyRewardButton;
	public GameObject dailyRewardNoti;

	/// <summary>
	/// Scrollbar handle size captured after the feed is built. Update compares the live handle size
	/// against it to detect an over-pull. It stays 0 until OnLoading records it, so the refresh
	/// condition cannot fire before then.
	/// </summary>
	private float baseScrollSize;

	/// <summary>
	/// Reference aspect ratio for InitLayOut: at exactly 1.33 every size below is used unchanged.
	/// </summary>
	private float baseRatio = 1.33f;
	private float baseHeight = 430f;
	private float baseDailyNewsHeight = 450f;
	private float baseDailyNewsWidth = 270f;
	private float baseLoadingScale = 1.25f;

    private PlayerData player;
    private CollectionMetaList allCollections;
    private ServerData server;
    /// <summary>
    /// Set once OnLoading has cached the player and built allPlayerCards.
    /// </summary>
    private bool dataLoaded = false;

	private CardMeta cardMeta;
	/// <summary>
	/// Inventory plus deck cards, rebuilt by GetAllPlayerCards in OnLoading. CheckCollection,
	/// CheckArtifacts, CheckLocks, CheckInventoryLimit and GetAmountOfCards read this snapshot
	/// instead of the live player data.
	/// </summary>
	private List<CardData> allPlayerCards = new List<CardData>();

	public TopBar_Canvas topBar;

	/// <summary>
	/// Set by InitLayOut and passed to FeaturedCard.Init, so InitLayOut must run before
	/// GrabFeatureCardInfo.
	/// </summary>
	private float featuredCardWidth;
	private float featuredCardHeight;

	public GameObject loadingWindow;
	private bool tokenSent = false;

	private string tutorialMsg = "welcome to penny dreadful demimonde";
	/// <summary>
	/// Shown by returnFromDialog and by the first main-menu tutorial branch in OnLoading, with the
	/// quest arrow visible.
	/// </summary>
	private string tutorialMsgb = "welcome to penny dreadful demimonde. tap on the quest button to explore victorian london";
	private string tutorialMsg2 = "You have been attacked! select BATTLE";
	private string tutorialMsg3 = "Let's go to My Cards to organize your deck";
	private string tutorialMsg4 = "500 gold has been given to you as a reward. let's go to the STORE to get some new cards for your adventure.";
	private string tutorialMsg5 = "one of your card has been stolen. let's learn how to protect those precious cards. Tap on the COLLECT button";

	public GenericMsgScr genericMsgScr;
	public CanvasGroup tutorialGroupMain;
	public CanvasGroup tutorialGroupPvP;
	public GameObject tutorialGroupTop;
	public GameObject topBarTutorialMask2;

	public GameObject tutorialArrow;
	public GameObject tutorialArrow2;
	public GameObject tutorialArrow3;
	public GameObject storeButtonArrow;

	public arrowBounce arrow;
	public arrowBounce myCardArrow;

	public Button collectButton;

	public GameObject questBubble;

	public GameObject blocker;
	public Button facebookLikeButton;

	private string forceUpgradeMessage = "Great News! A new version is available. To continue playing you will need to update it to the latest version";

	public GameObject tournamentBubble;

	public LoadingTimeWindow loadingTimeWindow;

	public GameObject profileArrow;

	public GameObject dailyQuestNoti;
	public Button helpButton;
	private bool debugMode = false;
	/// <summary>
	/// Written by CheckCollection with the number of collections that are currently available.
	/// </summary>
	private int previousCollAmount = 0;

	/// <summary>
	/// Cap used by SortAndCreateNewsFeed. Its counter counts every entry examined, rejected ones
	/// included, and the loop stops only when a displayed entry is the twentieth one examined.
	/// </summary>
	private int dailyNewsLimit = 20;

	//featured cards variable
	private float autoRotateTimer;
	/// <summary>
	/// Seconds between automatic carousel steps; Update compares autoRotateTimer against it.
	/// </summary>
	private float autoRotateFrequency = 5f;
	/// <summary>
	/// Sibling index of the featured card currently shown. Update uses it to choose the next card,
	/// and RotateFeaturedCard updates it when a transition finishes.
	/// </summary>
	private int currentFeatureIndex = 0;
	/// <summary>
	/// Stays false until EnableAutoRotate runs five seconds after GrabFeatureCardInfo, so the
	/// carousel does not move while the screen is still loading.
	/// </summary>
	private bool canRotateFeatures = false;
	private bool doneRotating = false;

	/// <summary>
	/// Switched on in Start.
	/// </summary>
	[SerializeField] private GameObject[] bottomButtons;   

	/// <summary>
	/// Action types the customer-service cloud function may return. RetrieveCustomerServiceMessage
	/// treats any value outside the range of these three as "no message" and clears the player's
	/// message type.
	/// </summary>
	private int cs_specialAward = 1;
	private int cs_hackedAccount = 2;
    private int cs_regular = 3;
    private bool customerServiceClosed = false;

	private GameSound sounds;

	/// <summary>
	/// Sibling index of the first card created by GrabFeatureCardInfo. Earlier siblings are
	/// deactivated leftovers, and RotateFeaturedCard rejects targets below this index.
	/// </summary>
	private int minFeaturedCardChildIndex;

	private string facebookLink = "https://www.facebook.com/pennydreadfuldemimonde";

	/// <summary>
	/// Position of the quest found by CheckNextQuest, stored by setupQuestNotification.
	/// LoadNewQuest copies these values into the player before loading the quest scene. Only the
	/// most recent notification's values are kept.
	/// </summary>
	private int newQuestSeason;
	private int newQuestEpisode;
	private int newQuestLocation;
	private int newQuestSubLocation;
	private string newQuestMapObjectID;
    private int currentDotIndex = 0;

	/// <summary>
	/// Colour name inserted into the rich-text color tags of every feed message built here.
	/// </summary>
	private string newsFeedColor = "red";
	/// <summary>
	/// 24 × 60 × 60. Used as the daily-reward cooldown and as the divisor for whole days in
	/// DailyRewardGiven.
	/// </summary>
	private float secondsInDay = 86400f;//in seconds

	void Start () {

		// Reset on each scene entry because the field is static.
		isFeaturedCardGood = false;
		loadingPanelRect = loadingPanel.gameObject.GetComponent<RectTransform> ();
		topBar = topBarCanvas.gameObject.GetComponent<TopBar_Canvas> ();

		// Label reads "V" plus the bundle version, a space, then "B" plus buildNumber;
		// UpdateBuildNumber may append one more character.
		buildNumberText.text = "V" + CurrentBundleVersion.version + " B" + buildNumber;

		// Overlay mode is what CanClaimDaily treats as "no modal open". Tutorials and dialogs
		// switch to ScreenSpaceCamera and back.
		mainPanel.gameObject.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceOverlay;

		// Caches the ServerData singleton in server; the check just below and every later method
		// read that field.
		InitServer ();
		// UpdateBuildNumber takes the first character of this string, so it is only called when
		// the string is non-empty.
		if (server.backendService != string.Empty) {
			UpdateBuildNumber();	
		}

		// Must run before OnLoading, because OnLoading's first step after the wait,
		// GrabFeatureCardInfo, uses the card sizes computed here.
		InitLayOut ();

		StartCoroutine (OnLoading ());

		// Both lookups tolerate a scene without the persistent audio objects; sounds then stays
		// null and ChangeToScene skips the click sound.
		if (GameObject.Find ("musicObj") != null) {
			GameObject.Find ("musicObj").GetComponent<GameMusic> ().StartMusic (Values.musicNames.mainTitle);
		}

		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}


		for(int i = 0 ; i < bottomButtons.Length ; i++){
			bottomButtons[i].SetActive (true);
		}
	}
	
	// Update is called once per frame
	void Update () {

		// The "no news" panel appears only when attackers have been fetched, the loading panel is
		// gone and the feed has no children. Every other frame hides it, so adding any feed entry
		// hides it on the next frame.
		if (ServerData.Instance.doneGettingAllAttackers && !loadingNewsPanel.activeInHierarchy && newsFeedScrollPanel.gameObject.transform.childCount == 0) {
			noNewsPanel.SetActive(true);
		}
		else{
			noNewsPanel.SetActive(false);
		}


		// Any victim chosen elsewhere is cleared every frame while the home screen is open.
		if(ServerData.Instance.my_player.chosenVictim != null)
			ServerData.Instance.my_player.chosenVictim = null;
				
		// The state is moved to pause before CreateNewPVPHistory, so the next frame does not
		// create a second history.
		if (server.pvpServerData.currentPVPState == server.pvpServerData.pvp_newHistory) {
			server.pvpServerData.currentPVPState = server.pvpServerData.pvp_pause;
			server.pvpServerData.CreateNewPVPHistory();
		}
		else if (server.pvpServerData.currentPVPState == server.pvpServerData.pvp_begin) {
			
			// The state is overwritten before the battle scene is requested.
			server.pvpServerData.currentPVPState = 4;
			
			// Clears all input axes and button states so a touch still held from this screen does
			// not carry into the battle scene.
			Input.ResetInputAxes ();
			Util.loadBattleScene(true);
		}
		else if (ServerData.Instance.pvpServerData.currentPVPState == ServerData.Instance.pvpServerData.pvp_notQualified) {
			ServerData.Instance.pvpServerData.currentPVPState = 4;
			// Shows the server's not-qualified message; the confirm callback destroys its own
			// panel.
			GameObject confPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			string message = ServerData.Instance.pvpServerData.isQualifiedMessage;
			confManager.Init(message, delegate() {
				DestroyObject(confPanel);
			});
		}

		// Pull-to-refresh check: the handle must sit in the 0.8 to 1 value range and have shrunk
		// by at least a fifth of baseScrollSize. For example, with a base of 0.5 it fires once the
		// size is 0.4 or less. canRefresh closes at once, and only PullDownRefreshNews reopens it.
		if (dailyNewsScroll.value >= 0.8f && dailyNewsScroll.value <= 1f && dailyNewsScroll.size <= baseScrollSize - ((baseScrollSize/5f))){
			if(canRefresh){

				Debug.Log("Refresh News");
				StartCoroutine(PullDownRefreshNews());
				canRefresh = false;
			}	
		}

		// The timer runs on every frame, but a step only starts when canRotateFeatures is true.
		// StartCoroutine runs RotateFeaturedCard up to its first yield immediately, which resets
		// the timer to 0, so only one step starts per interval.
		autoRotateTimer += Time.deltaTime;
		if(autoRotateTimer >= autoRotateFrequency && canRotateFeatures){
			// Not on the last card yet: slide to the next sibling.
			if(currentFeatureIndex < (featuredCardMainPanel.transform.childCount - 1) ){
				StartCoroutine(RotateFeaturedCard(currentFeatureIndex , currentFeatureIndex +1));
			}
			else{
				// Wrap-around. With children A, B, C and C showing, C is moved to the front (C, A,
				// B) and rotated into A with reset set. RotateFeaturedCard then moves C, now at
				// index 0, to the end, restoring A, B, C with A showing.
				FeaturedCard card = featuredCardMainPanel.transform.GetChild(featuredCardMainPanel.transform.childCount - 1).GetComponent<FeaturedCard>();
				card.MoveToFirstSibling();
				StartCoroutine(RotateFeaturedCard(card.transform.GetSiblingIndex() , card.transform.GetSiblingIndex()+1, true));
			}
		}
	}

	/// <summary>
	/// Sizes layout from how far the aspect ratio is from 1.33, in steps of 0.1. Each step removes
	/// 11 units of height and adds 4.4 units to the news width. At 16:9 (about 1.778) there are
	/// about 4.48 steps: featured height 430 becomes about 380.7, news height 450 becomes about
	/// 400.7, and news width 270 becomes about 289.7.
	/// </summary>
	private void InitLayOut(){


		float screenRatio = (float)Screen.width / (float) Screen.height;

		float featuredCardHeight = baseHeight - ((screenRatio  - baseRatio) / 0.1f *11f);
		// Fixed width. Only the first featured card receives it; the others start at width 0 and
		// grow during rotation.
		float featuredCardWidth  = 280f;

		float dailyNewsHeight = baseDailyNewsHeight -  ((screenRatio  - baseRatio) / 0.1f *11f);
		float dailyNewsWidth = baseDailyNewsWidth + ((screenRatio - baseRatio) / 0.1f *4.4f);


		// About 0.06 less scale per 0.1 step. At 16:9 the result is about 0.98, so the clamp below
		// makes it 1.
		float loadingScale = baseLoadingScale -  ((screenRatio  - baseRatio) / 0.1f *0.06f);
		if(loadingScale < 1f){
			loadingScale = 1f;
		}

		// The locals above shadow the fields with the same names, so the fields are written
		// explicitly here.
		this.featuredCardWidth = featuredCardWidth;
		this.featuredCardHeight = featuredCardHeight;

		// Setting both min and preferred sizes fixes the news panel at the computed size under the
		// layout group.
		dailyNewsLE.minWidth = dailyNewsWidth;
		dailyNewsLE.minHeight = dailyNewsHeight;
		dailyNewsLE.preferredWidth = dailyNewsWidth;
		dailyNewsLE.preferredHeight = dailyNewsHeight;



	}

	private void InitServer(){

		server = ServerData.Instance; 

	}

	/// <summary>
	/// Dialog callback that passes itself back to genericMsgScr, so the quest prompt and arrow
	/// reappear each time the dialog closes while the tutorial state is still main menu.
	/// </summary>
	void returnFromDialog(){
		if (player.getTutorialState () == player.t_mainMenu) {
			GreyOutButtons (1);
			tutorialArrow.SetActive (true);

			genericMsgScr.init (tutorialMsgb, null, this.returnFromDialog);
		}
	}


	/// <summary>
	/// Main load sequence, started once from Start. player and allCollections are only assigned
	/// partway through, so methods that read player must not run before that point.
	/// </summary>
	IEnumerator OnLoading(){

		// Collected before any feed prefabs exist; exactly these buttons are re-enabled further
		// down.
		Button[] buttons = mainPanel.gameObject.transform.GetComponentsInChildren<Button> ();

		if (!loaded) {
			loadingPanel.gameObject.SetActive (true);
			// A sorting order of -1 puts the top bar behind the loading panel during the first
			// load; it is restored to 10 after the fade.
			topBarCanvas.sortingOrder = -1;
		}


		if (!server.internetConnected) {
			server.CheckInternetConnected ();
		}

		// Waits for server initialisation, re-checking connectivity each frame so
		// internetConnected is current when the wait ends.
		while(!Values.serverInitComplete())
		{
			if (!server.internetConnected) {
				server.CheckInternetConnected ();
			}

			yield return null;
		}


		if (!server.internetConnected) {
			// The top-bar blocker stays on while offline; the local blocker is switched off again
			// further down regardless.
			topBar.blocker.SetActive(true);
			blocker.SetActive(true);
		}


		GrabFeatureCardInfo (Values.totalFeaturedCards);

		// First visit only. Children are hidden so only the panel colour fades. Alpha drops by 1
		// per second, so a fade from full alpha takes about one second, and the loop ends once
		// alpha goes below 0.
		if (!loaded) {
			foreach(Transform child in loadingPanel.transform){
				child.gameObject.SetActive(false);
			}
			Color fadeColor = loadingPanel.color;
			while(fadeColor.a >= 0f){
				fadeColor.a -= 1f * Time.deltaTime;
				loadingPanel.color = fadeColor;
				yield return null;
			}

			loadingPanel.gameObject.SetActive(false);
			topBarCanvas.sortingOrder = 10;

			// Children are re-enabled before the panel is destroyed, so its hierarchy is left as
			// it was found.
			foreach(Transform child in loadingPanel.transform){
				child.gameObject.SetActive(true);
			}

			if (loadingPanel.gameObject != null) {
				Destroy (loadingPanel.gameObject);
			}
			loaded = true;
		}

		// On later visits, when loaded is already true, the panel is removed at once without a
		// fade.
		if (loadingPanel.gameObject != null) {
			Destroy (loadingPanel.gameObject);
		}


		blocker.SetActive (false);

		// First point at which player is set; CheckTournamentAwards and every Check method below
		// depend on it.
		player = ServerData.Instance.my_player;
		allCollections = ServerData.Instance.all_collections;

		foreach (Button button in buttons) {
			button.interactable = true;
		}


		StartCoroutine (CheckTournamentAwards ());

		// CheckTournamentAwards may make several cloud calls; playerTourAwards is complete and
		// sorted once this flag is set.
		while (!doneCheckingAward) {
			yield return null;
		}

		// Main-menu tutorial: quest tutorial not done, online, and the PvP tutorial not taken
		// first.
		if((!player.questTutDone && server.internetConnected)){
			
			if(!player.pvpTutFirst){
				mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
				tutorialGroupMain.gameObject.SetActive(true);
				tutorialGroupTop.gameObject.SetActive(true);
				GreyOutButtons(1);
				tutorialArrow.SetActive(true);
				genericMsgScr.init(tutorialMsgb, null);
				// Positions of the buttonPanels children at indices 2 and 0 are stored in static
				// fields, where code outside this class can read them.
				myCardButtonPos = buttonPanels.transform.GetChild(2).transform.position;
				battleButtonPos = buttonPanels.transform.GetChild(0).transform.position;

                Dictionary<string, object> myDict = new Dictionary<string, object>();
                myDict.Add("Stage", "Match3 Tutorial");
                Util.LogEvents(Values.al_tutorialEvent, myDict);
			}
		}
		else if(player.getTutorialState() == player.t_pvpAttacked && server.internetConnected)
		{
			// Attacked-tutorial branch: a fake defeat entry is added to the feed and only the
			// button at index 0 stays active.
			mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;

			CreateTutorialFeeds();

			tutorialGroupPvP.gameObject.SetActive(true);
			GreyOutButtons(0);
			tutorialGroupTop.gameObject.SetActive(true);
			tutorialArrow2.SetActive(true);

			genericMsgScr.init(tutorialMsg2, null);

            Dictionary<string, object> myDict = new Dictionary<string, object>();
            myDict.Add("Stage", "Battle Tutorial");
            Util.LogEvents(Values.al_tutorialEvent, myDict);
		}
		else if(player.getTutorialState() == player.t_myCards && server.internetConnected){
		}
		else if(player.getTutorialState() == player.t_store && server.internetConnected)
		{
			mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
			topBarTutorialMask2.SetActive(true);
			// -1 matches no sibling index, so every button in buttonPanels is disabled and only
			// the store arrow guides the player.
			GreyOutButtons(-1);
			tutorialGroupMain.gameObject.SetActive(true);
			
			storeButtonArrow.SetActive(true);
			
			genericMsgScr.init(tutorialMsg4, null);
		}
		else{
			//not on tutorial but internet is good
			if(server.internetConnected){
				// Not in a tutorial and online: the canvas returns to overlay mode, which lets
				// CanClaimDaily report true.
				mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

				GameCenterUtil.ReportAchievement(Values.ach_tutorialAndroid, 100); //just in case
			}
		}

		// Must run before the checks below, since several of them read allPlayerCards.
		allPlayerCards = GetAllPlayerCards ();
		dataLoaded = true;

		// Order matters for display: checks that spawn NewsFeed prefabs directly append them now.
		// Entries added to listOfNotis are only rendered by SortAndCreateNewsFeed after all
		// checks, so they appear below the directly spawned ones.
		CheckForceUpgrade ();
		CheckTournamentButton ();
		CheckFacebookInvites ();
		CheckDailyQuest ();
		CheckLocks ();
		CheckSeasonUnlock ();
		CheckDailyReward ();
		CheckInventoryLimit ();
		CheckNextQuest (1);
		CheckEvolvedCard ();
		CheckEnhancedCard ();
		CheckCollection ();
		CheckNewCollection ();
		CheckCollectionButton ();
		CheckArtifacts ();
		CheckBloodPoint ();
		CheckEnergy ();

		SortAndCreateNewsFeed ();

		// The level-2 profile hint is shown only when no daily reward is claimable.
		if (!CanClaimDaily ()) {
			ShowProfileTutorial();
		}

		if (player.getTutorialState () == player.t_off && !blocker.activeInHierarchy){
			// A message of the day with no pending customer-service message uses type 100 as a
			// marker. CloseCustomerService recognises 100 and turns off the message of the day
			// without saving the player.
			if(ServerData.Instance.my_player.customerServiceMessageType > 0 || Values.enableMotD){
				if(ServerData.Instance.my_player.customerServiceMessageType == 0 && Values.enableMotD){
					ServerData.Instance.my_player.customerServiceMessageType = 100;
				}
				StartCoroutine(RetrieveCustomerServiceMessage());
			}

			// Parks this coroutine until the message type returns to 0. In this class that happens
			// in RetrieveCustomerServiceMessage for out-of-range action types, and in
			// CloseCustomerService and ClaimGrandPrize.
			while(ServerData.Instance.my_player.customerServiceMessageType != 0)
				yield return null;

			// Only the oldest award is offered here; playerTourAwards is sorted by end date and
			// OpenRewardWindow removes each award once claimed.
			if(playerTourAwards.Count > 0){
				HandleGettingAwards(playerTourAwards[0]);
			}


		}


		OpenDailyQuestWindowAutomatically ();

		// The half-second wait lets the layout rebuild with the new feed entries before the
		// scrollbar size is recorded as the pull-to-refresh baseline.
		yield return new WaitForSeconds (.5f);

		baseScrollSize = dailyNewsScroll.size;
	}

	/// <summary>
	/// Re-enters the tutorial prompts for the current tutorial state. Each branch switches to
	/// camera render mode and leaves only the button for that step active.
	/// </summary>
	public void TutorialStates(){
		if(player.getTutorialState() == player.t_mainMenu){
			mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
			tutorialGroupMain.gameObject.SetActive(true);
			tutorialGroupTop.gameObject.SetActive(true);
			GreyOutButtons(1);
			
			// Passing returnFromDialog makes the follow-up prompt appear when this first greeting
			// is dismissed.
			genericMsgScr.init (tutorialMsg, string.Empty, this.returnFromDialog);
		}
		else if(player.getTutorialState() == player.t_pvpAttacked){
			mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
			CreateTutorialFeeds();
			tutorialGroupMain.gameObject.SetActive(true);
			GreyOutButtons(0);
			tutorialGroupTop.gameObject.SetActive(true);
			
			tutorialArrow2.SetActive (true);
			
			genericMsgScr.init(tutorialMsg2, null);
		}
		else if(player.getTutorialState() == player.t_myCards ){
			mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
			tutorialGroupTop.gameObject.SetActive(true);
			tutorialGroupMain.gameObject.SetActive(true);
			tutorialArrow3.SetActive(true);
			GreyOutButtons(2);
			genericMsgScr.init(tutorialMsg3, null);
		}
	}


	/// <summary>
	/// Loads Values.scenes at the given index, playing the click sound when an audio object was
	/// found in Start.
	/// </summary>
	public void ChangeToScene(int sceneChange)
	{
		Debug.Log ("----- CHANGING TO SCENE " + Time.timeSinceLevelLoad + " -----");
		if(sounds){
			sounds.PlayButtonSound();
		}
		
		// Index 17 also resets the store tab to 0 before loading.
		if (sceneChange == 17)
		{
			Values.currStoreTab = 0;
		}

		Util.loadScene (Values.scenes[sceneChange]);
	}

	/// <summary>
	/// Static so other components can call it. The navigation is skipped while isScrolling is true,
	/// and the destination flag is set right after the load is requested.
	/// </summary>
	public static void LoadEnhance(){

		if (!isScrolling) {
			Util.loadScene (Values.scenes [Values.scn_deckBuilder]);
			EnhanceStatusDisplay.goToEnhanceStatus = true;
		}
	}

	public static void LoadEvolve(){

		if (!isScrolling) {
			Util.loadScene (Values.scenes [Values.scn_deckBuilder]);
			CardEvolutionDisplay.backFromEvolveScreen = true;
		}
	}

	public static void LoadArtifacts(){

		if (!isScrolling) {
			Util.loadScene (Values.scenes [Values.scn_deckBuilder]);
			DeckBuilder.goToArtifactsTab = true;
		}
	}

	public void LoadBloodPointRefill(){

		if (!isScrolling) {
			// Opens the top bar's gold purchase prompt at the refill cost; topBar.PurchaseBP runs
			// when the player confirms.
			topBar.purchaseMessage.init(storePriceTypes.gold, storePackType.bp, Values.bp_refillCost, topBar.PurchaseBP);
		}

	}

	public void LoadEnergyRefill(){


		if (!isScrolling) {
			topBar.purchaseMessage.init(storePriceTypes.gold, storePackType.energy, Values.energy_refillCost, topBar.PurchaseEnergy);
		}
	}

	public void Quit()
	{
	
		Application.Quit();
	}

    /// <summary>
    /// Adds one notification per evolving card: "has evolved" when EvolutionManager reports no time
    /// left, otherwise "is being evolved". createdAt is the card's last update time.
    /// SortAndCreateNewsFeed removes these entries after showing them, so they are rebuilt on every
    /// pass.
    /// </summary>
    private void CheckEvolvedCard() {

        bool isEvolved = false;

        foreach(KeyValuePair<string, CardData> data in player.myCards)
        {
				CardData aCard = data.Value;
        	if(aCard.isEvolving)
        	{
				int remainingTime = EvolutionManager.GetRemainingTime(aCard, player);
				if(remainingTime <= 0)
				{
					NotificationMeta nM = new NotificationMeta();
					nM.type = Values.n_evolvedCard;
					nM.message = "Your <color=" + newsFeedColor + ">" + aCard.name + "</color> card has evolved. Equip it now!";
					nM.createdAt = aCard.updatedAt;
					nM.cardDataID = aCard.cardDataObjectId;
					nM.cardMetaID = aCard.cardMetaId;

					// A fresh object is built each time, so whether this duplicate check matches
					// depends on how NotificationMeta defines equality.
					if(!player.listOfNotis.Contains(nM))
						player.listOfNotis.Add(nM);
				
				}
				else
				{
					NotificationMeta nM = new NotificationMeta();
					nM.type = Values.n_evolvedCard;
					nM.message = "Your <color=" + newsFeedColor +">" + aCard.name + "</color> card is being evolved. speed up the process now!";
					nM.createdAt = aCard.updatedAt;
					nM.cardDataID = aCard.cardDataObjectId;
					nM.cardMetaID = aCard.cardMetaId;
					
					if(!player.listOfNotis.Contains(nM))
						player.listOfNotis.Add(nM);
				}

        }

    }
}

    /// <summary>
    /// Same pattern as CheckEvolvedCard, but only finished enhancements produce a notification.
    /// </summary>
    private void CheckEnhancedCard(){
        bool isEnhanced = false;
		foreach(KeyValuePair<string, CardData> data in player.myCards)
		{
				CardData aCard = data.Value;
				if(aCard.isEnhancing)
				{
				int remainingTime = EnhancementManager.GetRemainingTime(aCard, player);
				if(remainingTime <= 0)
				{
					NotificationMeta nM = new NotificationMeta();
					nM.type = Values.n_enhancedCard;
					nM.message = "Your <color=" + newsFeedColor + ">" + aCard.name + "</color> card has been enhanced. Equip it now!";
					nM.createdAt =  aCard.updatedAt;
					nM.cardDataID = aCard.cardDataObjectId;
					nM.cardMetaID = aCard.cardMetaId;
					
					
					if(!player.listOfNotis.Contains(nM))
						player.listOfNotis.Add(nM);
				}

        }}

    }

	/// <summary>
	/// For each available collection, counts its non-null slots and how many of those card metas
	/// the player owns at least one copy of. The inner break stops duplicate copies from counting
	/// twice. For example, 5 slots with 4 owned gives numLeft 1 and "(1/5 left)". A collection with
	/// no non-null slots has 0 of 0 owned and gets the "complete" message.
	/// </summary>
	private void CheckCollection(){
		List<CollectionsMeta> newCollectionMetas = new List<CollectionsMeta> ();

		newCollectionMetas = GetAvailableCollections ();

		previousCollAmount = newCollectionMetas.Count;

		if (newCollectionMetas.Count > 0) {

			foreach (CollectionsMeta meta in newCollectionMetas) {

				int numOfCards = 0;

				int tempNumInBag = 0;

				for (int i=0; i<meta.cards.Length; i++) {
					if (meta.cards [i] != null) {
						numOfCards++;

						for (int j = 0; j < allPlayerCards.Count; j++) {
							if (allPlayerCards [j].cardMetaId == meta.cards [i]) {			
								tempNumInBag++;
								break;
							}
						}
					}

				}
			
				int numLeft = numOfCards - tempNumInBag;
				// More than one card missing: any existing collection notice is removed through
				// NotificationUtil.
				if (numLeft > 1) {
					NotificationUtil.CheckAndRemoveCollectionNoti(meta.name);
				}
				if (numLeft == 1) {			

					string message = "Your Collection <color=" + newsFeedColor+">" + meta.name + "</color> is almost complete (" + numLeft + "/" + numOfCards + " left)";
					NotificationUtil.CheckAndCreateCollection(meta.name, message);
				}
				if (tempNumInBag == numOfCards) {

					string message = "Your Collection <color=" + newsFeedColor+">" + meta.name + "</color> is complete. Go Claim the reward";
					NotificationUtil.CheckAndCreateCollection(meta.name, message);

				} 
			}
	}
	}

	/// <summary>
	/// Returns collections the player has no collectionsDict entry for yet. Limited collections
	/// qualify at any level; the others need player level ≥ unlockLevel. Order follows
	/// all_collections, and the Contains check keeps each meta at most once.
	/// </summary>
	public static List<CollectionsMeta> GetAvailableCollections(){

        CollectionMetaList collectionMetas = ServerData.Instance.all_collections;
		int numOfCollections = collectionMetas.Count ();
		int playerLevel = ServerData.Instance.my_player.level;
		
		List<CollectionsMeta> metaList = new List<CollectionsMeta> ();
		for (int i = 0; i < numOfCollections; i++){
			
			CollectionsMeta meta = (CollectionsMeta)collectionMetas.cardCollections[i];
			int collLvl = meta.unlockLevel;

			int unlockSeason = meta.unlockSeason;

			if(meta.isLimited){
				bool isMatch = false;

				// Linear scan over the player's collections comparing keys with objectID.
				foreach(KeyValuePair<string, PlayerCollectionData> data in ServerData.Instance.my_player.collectionsDict){
					if(meta.objectID == data.Key){
						isMatch = true;
						break;
					}
				}
				
				
				if (!isMatch) {
					if(!metaList.Contains(meta))
						metaList.Add (meta);
				}

			}
			else{
			if (playerLevel >= collLvl) {
					bool isMatch = false;

					foreach(KeyValuePair<string, PlayerCollectionData> data in  ServerData.Instance.my_player.collectionsDict){
						if(meta.objectID == data.Key){
							isMatch = true;
							break;
						}
					}

					
	            	if (!isMatch) {

						if(!metaList.Contains(meta))
	                   		metaList.Add (meta);

					}
	            }
        }}
		
		
		return metaList;
    }

    /// <summary>
    /// Inventory cards first, then deck cards, as one flat list.
    /// </summary>
    private List<CardData> GetAllPlayerCards() {
        List<CardData> allCards = new List<CardData>();

        foreach(KeyValuePair<string, CardData> data in player.myCards.Cards)
		{
			CardData aCard = data.Value;
			allCards.Add(aCard);
		}
	
		foreach (KeyValuePair<string, CardData> data in player.myDeck.Cards)
		{
			CardData aCard = data.Value;
			allCards.Add(aCard);
		}


        return allCards;
    }



	/// <summary>
	/// Rebuilds the carousel. Existing children are only deactivated, not destroyed, so they stay
	/// as earlier siblings; that is why the first new card's sibling index is saved in
	/// minFeaturedCardChildIndex. Features are sorted by priority, and card i uses featuresList[i],
	/// or null when there are fewer features than amount.
	/// </summary>
	private void GrabFeatureCardInfo(int amount = 1){

		foreach(Transform child in featuredCardMainPanel.transform)
		{
			if(child.gameObject.activeInHierarchy)
				child.gameObject.SetActive(false);

		}

		List<CardMeta> metaList = server.cardsMetaCharsList;

		//Sort/Arrange in priority
		SortFeaturesByPriority ();
		GameObject featuredCardObj;
		FeaturedCard featuredCard;

		for (int i = 0; i < amount; i++){

			featuredCardObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/Feature Card Image"));
			featuredCardObj.transform.SetParent(featuredCardMainPanel.transform, false);

			featuredCard = featuredCardObj.GetComponent<FeaturedCard>();
			int rad = UnityEngine.Random.Range(0,metaList.Count);
			FeaturedMeta newMeta = null;
			int featuredCount = ServerData.Instance.featuresList.Count;
			if(i <= featuredCount - 1){ 
				newMeta = ServerData.Instance.featuresList[i];	
			}else{
				newMeta = null;
			}
			// Only the first card gets full width and visible text; the others start collapsed
			// with text hidden, and RotateFeaturedCard widens them one at a time.
			if(i == 0){
				featuredCard.Init(newMeta,featuredCardWidth, featuredCardHeight);
				minFeaturedCardChildIndex = featuredCardObj.transform.GetSiblingIndex();
				// featuredCardImg is later used by EnableFeatureCard and TestTwitter.
				featuredCardImg = featuredCardObj.GetComponent<Image>();

				featuredCard.EnableText();
			}else{
				featuredCard.Init(newMeta,0, featuredCardHeight);
				featuredCard.DisableText();
			}
		}

		GenerateDots(amount);
		// Invoke calls the method by name, so renaming EnableAutoRotate would leave auto-rotation
		// off without any compile error.
		Invoke("EnableAutoRotate" , 5f);
		currentFeatureIndex = minFeaturedCardChildIndex;
    }

	private void EnableAutoRotate(){
		canRotateFeatures = true;

	}

	/// <summary>
	/// Sets the static ids that OpenCardDetail reads, with an empty card-data id and the meta id
	/// from cardMeta, then opens the detail panel on this same object.
	/// </summary>
	public void OpenFeaturedCard(){
		OpenCardDetail.cardDataObjectID = string.Empty;
		OpenCardDetail.cardMetaObjectID = cardMeta.objectID;
		gameObject.GetComponent<OpenCardDetail>().OpenCardDetailPanel();
	}

	/// <summary>
	/// Builds a fixed attacker record, looks up its avatar card meta when the avatar id is
	/// non-empty, and opens a rematch panel under the object named "Canvas" whose confirm action
	/// loads the battle scene.
	/// </summary>
	public void ShowRematchPanelForSeb1(){

		AttackerMeta meta = new AttackerMeta();
		meta.objectID = "NoULwqsYau";
		meta.name = "TestPlayer1";
		meta.avatarCardID = "YgCQ4nbLlq";
		
		GameObject rematchPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/PVPMain/Rematch_Panel"));
		rematchPanel.transform.SetParent (GameObject.Find ("Canvas").transform, false);
		Rematch_panel rm = rematchPanel.GetComponent<Rematch_panel> ();
		
		CardMeta cardMeta = null;
		if (meta.avatarCardID != string.Empty) {
			cardMeta = ServerData.Instance.cardsMetaList [meta.avatarCardID];		
		} else {
			cardMeta = null;
		}
		
		CardData avatarData = new CardData ();
		avatarData.playerObjectId = meta.objectID;
		avatarData.name = meta.name;
		avatarData.cardMetaId = meta.avatarCardID;
		
		rm.CreateRematchPanel (meta, delegate() {
			Util.loadScene (Values.scenes [Values.scn_battle]);
		}, cardMeta);
		
		
	}

    /// <summary>
    /// Stops and restarts LoadNotifications to rebuild the feed from the server.
    /// </summary>
    public void RefreshDailyNews(){
        StopCoroutine("LoadNotifications");
        StartCoroutine(LoadNotifications());
    }

    /// <summary>
    /// Clears the feed and the notification list, then polls two server flags in turn: daily news
    /// first, then attackers. The feed is cleared again after the waits before BP and energy
    /// warnings and the list are rendered. Unlike OnLoading, the other Check methods are not run
    /// here.
    /// </summary>
    private IEnumerator LoadNotifications() {

        foreach (Transform child in newsFeedScrollPanel.transform) {
            Destroy(child.gameObject);
        }
		loadingText.gameObject.SetActive (true);

        ServerData.Instance.my_player.listOfNotis = new List<NotificationMeta>();
        ServerData.Instance.LoadDailyNews();
        while (!ServerData.Instance.doneLoadingDailyNews){
            yield return null;
        }
		StartCoroutine(ServerData.Instance.GetAttackers());
		while (!ServerData.Instance.doneGettingAllAttackers)
		{
			yield return null;
		}

        foreach (Transform child in newsFeedScrollPanel.transform) {
            Destroy(child.gameObject);
        }
		loadingText.gameObject.SetActive (false);
		loadingNewsPanel.SetActive(false);

		CheckBloodPoint ();
		CheckEnergy ();
		SortAndCreateNewsFeed ();

    }

	/// <summary>
	/// Gate for pull-to-refresh: Update closes it when a refresh starts, and PullDownRefreshNews
	/// reopens it when the drag is released.
	/// </summary>
	private bool canRefresh = true;
	/// <summary>
	/// Puts a 50-unit, imageless placeholder entry at the top while news reloads. Every child,
	/// placeholder included, is then destroyed and most of the OnLoading checks run again. The
	/// force-upgrade, tournament, daily-quest, lock and collection checks are skipped.
	/// </summary>
	private IEnumerator PullDownRefreshNews(){

		loadingText.gameObject.SetActive (true);
		GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
		newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
		newsFeedObj.transform.SetAsFirstSibling();
		newsFeedObj.GetComponent<Image>().enabled = false;
		newsFeedObj.GetComponent<LayoutElement>().minHeight = 50f;
		NewsFeedManager nfManager = newsFeedObj.GetComponent<NewsFeedManager>();
		nfManager.whiteLineImage.SetActive(false);
		nfManager.CreateNormalNewsFeed(string.Empty, null);



		// Clears the attacker list only; listOfNotis is kept, so previous notifications are shown
		// again along with the rebuilt ones.
		ServerData.Instance.my_player.finalListOfAttackers = new List<AttackerMeta>();
		ServerData.Instance.LoadDailyNews();
		while (!ServerData.Instance.doneLoadingDailyNews){
			yield return null;
		}

		foreach (Transform child in newsFeedScrollPanel.transform) {
			Destroy(child.gameObject);
		}
		loadingText.gameObject.SetActive (false);


		CheckFacebookInvites ();
		CheckSeasonUnlock ();
		CheckDailyReward ();
		CheckInventoryLimit ();
		CheckNextQuest (1);
		CheckEvolvedCard ();
		CheckEnhancedCard ();
		CheckNewCollection ();
        CheckArtifacts();
		CheckBloodPoint ();
		CheckEnergy ();


		SortAndCreateNewsFeed ();
		// After 0.2 s the baseline is taken again. The gate reopens only once the handle is back
		// to at least five sixths of it; with a base of 0.6 it waits while the size is below 0.5.
		// A drag still held past the one-fifth trigger therefore cannot start a second refresh.
		yield return new WaitForSeconds (.2f);
		baseScrollSize = dailyNewsScroll.size;
		while(dailyNewsScroll.size < baseScrollSize - ((baseScrollSize/6f))){
			yield return null;
		}
		canRefresh = true;
	}

	
	/// <summary>
	/// Adds an "out of usage" notification for every card of meta type 3 with no consumable uses
	/// left. These entries are removed after display and rebuilt on each check.
	/// </summary>
	public void CheckArtifacts(){

		foreach(CardData card in allPlayerCards){
			
			CardMeta meta = card.cardMeta;
			if(meta.type == 3 && card.numConsumable == 0  && card.numConsumable == 0){
				NotificationMeta nM = new NotificationMeta();
				nM.type = Values.n_artifactsUsage;
				nM.message = "Your <color=" + newsFeedColor + ">" + card.name + "</color> Card Is Out of Usage";
				nM.createdAt = card.updatedAt;
				nM.cardDataID = card.cardDataObjectId;
				nM.cardMetaID = card.cardMetaId;
				
				
				if(!player.listOfNotis.Contains(nM))
					player.listOfNotis.Add(nM);
				
			}
		}}
	


	/// <summary>
	/// Spawns a feed entry directly, not through listOfNotis, when current blood points are exactly
	/// 0. Tapping the entry opens the refill prompt.
	/// </summary>
	public void CheckBloodPoint(){
		if (player.bloodPoints_current == 0) {
		
			GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
			newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
		
			NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
		
			nf.CreateNormalNewsFeed("You ran out of <color=" + newsFeedColor +">Bloodpoints</color>. Refill Now!", delegate() {
				LoadBloodPointRefill();
			}, Values.n_bpAndEnergyShortage, string.Empty);
		}
	}

	/// <summary>
	/// Same as CheckBloodPoint for energy, with the word hard-coded in green instead of
	/// newsFeedColor.
	/// </summary>
	public void CheckEnergy(){

		if (player.energy_current == 0) {
			

			GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
			newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
			
			NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
			
			nf.CreateNormalNewsFeed("You ran out of <color=green>Energy</color>. Refill Now!", delegate() {
				LoadEnergyRefill();
			}, Values.n_bpAndEnergyShortage, string.Empty);
		}
	}

	/// <summary>
	/// Union of the card metas named by every available collection. Null slots are skipped, null
	/// lookups are dropped, and Contains keeps each meta at most once.
	/// </summary>
	public static List<CardMeta> GetAllCardsInCollection(){
		List<CardMeta> allCardsInCollection = new List<CardMeta> ();
		
		List<CollectionsMeta> collections = new List<CollectionsMeta> ();

		collections = GetAvailableCollections ();

		for (int i = 0; i < collections.Count; i++) {
			string[] cards = collections [i].cards;
			foreach(string cardMetaObjectId in cards){

				if(cardMetaObjectId != null){
					CardMeta cardMeta = ServerData.Instance.cardsMetaList[cardMetaObjectId];
					
					if(cardMeta != null){
						if(!allCardsInCollection.Contains(cardMeta)){
							allCardsInCollection.Add(cardMeta);
						}
						
					}
				}
				

			}
			
		}
		
		return allCardsInCollection;
	}
	
    /// <summary>
    /// Sets two badges. myCardNoti shows the number of new cards. During any tutorial that list is
    /// first rebuilt as every deck card except the avatar. notiAmount shows how many distinct new
    /// card metas, owned at most once, belong to an available collection. For example, new cards A,
    /// A and B with A owned twice leaves only B, which counts if it is in a collection. Badges are
    /// only switched on here.
    /// </summary>
    private void CheckCollectionButton() {
		
		List<CardMeta> cardsInCollByMetaID = new List<CardMeta> ();
		
		cardsInCollByMetaID = GetAllCardsInCollection ();
		
		
		List<CardData> newCards = new List<CardData>();
		if (player.getTutorialState () != player.t_off) {
			player.newCards = new List<CardData>();
			foreach(KeyValuePair<string, CardData> data in player.myDeck.Cards)
			{
				if(data.Value.cardDataObjectId != player.avatarCardID)
				{
					if(!player.newCards.Contains(data.Value))
					{
						player.newCards.Add(data.Value);
					}
				}
			}
		}

		newCards = player.newCards;

		if (newCards.Count > 0) {
			myCardNotiText.gameObject.transform.parent.gameObject.SetActive(true);
			myCardNotiText.text = newCards.Count.ToString();
		}
		
		List<string> newCardCGs = new List<string>();
		
		foreach (CardData newCardData in newCards) {
			int cardAmount = 0;
			cardAmount = GetAmountOfCards(newCardData.cardMetaId);
			// Only metas owned at most once count, so a duplicate copy does not raise the
			// collection badge.
			if (cardAmount <= 1){
				
				if(!newCardCGs.Contains(newCardData.cardMetaId))
					newCardCGs.Add(newCardData.cardMetaId);
			}
		}		

		int num = 0;
		for (int i = 0; i < newCardCGs.Count; i++) {
			for (int j = 0; j < cardsInCollByMetaID.Count; j++) {
				
				if (newCardCGs[i] == cardsInCollByMetaID[j].objectID) {
					num++;
				}
			}
		}
		
		if (num > 0) {
			notiAmountText.gameObject.transform.parent.gameObject.SetActive(true);
			notiAmountText.text = num.ToString();
		}
	}

    /// <summary>
    /// Linear count of cards with this meta id in the allPlayerCards snapshot.
    /// </summary>
    private int GetAmountOfCards(string cardMetaID) {

		int numOfCards = 0;

		foreach(CardData d in allPlayerCards){
			if(d.cardMetaId == cardMetaID){
				numOfCards ++;
			}
		}
        return numOfCards;
    }

	/// <summary>
	/// Sorts listOfNotis newest first by repeated adjacent swaps, then a second pass checks whether
	/// any pair is still ascending. For example, times 1, 3, 2 become 3, 1, 2 after the first swap
	/// and 3, 2, 1 after the second. The local player reads ServerData directly, so it does not
	/// rely on OnLoading having set the field.
	/// </summary>
	private void SortDailyNews(){
		PlayerData player = ServerData.Instance.my_player;
		bool finishedSorting = false;
		if (player.listOfNotis.Count > 0) {
			while(!finishedSorting)
			{
			for (int i = 0; i < player.listOfNotis.Count - 1; i++)
			{
				int cCol = player.listOfNotis[i].createdAt.CompareTo(player.listOfNotis[i+1].createdAt );
				if (cCol < 0) {
					NotificationMeta tempNotiMeta = player.listOfNotis[i+1];
						
					player.listOfNotis[i+1] = player.listOfNotis[i];
					player.listOfNotis[i] = tempNotiMeta;
				}
			}
				finishedSorting = true;

				for (int i = 0; i < player.listOfNotis.Count - 1; i++)
				{
					int cCol = player.listOfNotis[i].createdAt.CompareTo(player.listOfNotis[i+1].createdAt );
					if (cCol < 0) {
						finishedSorting = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Renders listOfNotis in its current order. PvP, stolen-card and bot-battle entries missing
	/// either avatar id are deleted through DeleteNotification and skipped. Artifact, evolved and
	/// enhanced entries are shown once and then dropped. Removals are collected and applied after
	/// the loop because changing a List during foreach throws InvalidOperationException.
	/// </summary>
	private void SortAndCreateNewsFeed(){

		int num = 0;

		List<NotificationMeta> nMetaToBeDeleted = new List<NotificationMeta>();

		
		foreach(NotificationMeta nMeta in player.listOfNotis){
			num++;
			bool success = true;
			if(nMeta.type == Values.n_PVPBattle || nMeta.type == Values.n_stolenCard || nMeta.type == Values.n_BotBattle){
				
				if(nMeta.attackerAvatarID == string.Empty || nMeta.attackerAltAvatarID == string.Empty){
					nMeta.DeleteNotification();
					
					if(!nMetaToBeDeleted.Contains(nMeta))
						nMetaToBeDeleted.Add(nMeta);
					
					success = false;
				}
			}
			if(success){
				GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
				newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);

				NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
				nf.CreateNewsFeed (nMeta);
			
				// These types are rebuilt by their Check methods on each pass, so keeping them
				// would show duplicates.
				if(nMeta.type == Values.n_artifactsUsage || nMeta.type == Values.n_evolvedCard || nMeta.type == Values.n_enhancedCard){
					if(!nMetaToBeDeleted.Contains(nMeta))
						nMetaToBeDeleted.Add(nMeta);
				}
				
				if(num == dailyNewsLimit){
					break;
				}
			}
		}


		if (nMetaToBeDeleted.Count > 0) {
			foreach(NotificationMeta data in nMetaToBeDeleted){
				if(player.listOfNotis.Contains(data))
					player.listOfNotis.Remove(data);
			}
		
		}
	}

    /// <summary>
    /// Appends a fixed defeat entry with no card attached, used only to stage the attacked
    /// tutorial.
    /// </summary>
    public void CreateTutorialFeeds() {
             // temp creation of feed
		NotificationMeta nMeta = new NotificationMeta();
		nMeta.attackerName = "V.Ives";
        nMeta.message = "\"a glorious battle\" " + nMeta.attackerName + " has defeated you";
		nMeta.playerWon = false;
		nMeta.cardDataID = string.Empty;

		GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
		newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
		NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
        nf.CreatePVPFeeds(nMeta, null);

    }

	/// <summary>
	/// Like CreateTutorialFeeds but with a card id and an empty avatar id, and it is inserted at
	/// the top of the feed.
	/// </summary>
	public void CreateTestFeeds(){
		NotificationMeta nMeta = new NotificationMeta();
		nMeta.attackerName = "D.Gray";
		nMeta.message = "\"a glorious battle\" " + nMeta.attackerName + " has defeated you";
		nMeta.playerWon = false;
		nMeta.cardDataID = "EC0xdXYvlC";
		nMeta.attackerAvatarID = string.Empty;

		GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
		newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
		newsFeedObj.transform.SetAsFirstSibling();
		NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
		nf.CreatePVPFeeds(nMeta, null);
	}

	/// <summary>
	/// Every direct child of buttonPanels must carry a Button. The child whose sibling index equals
	/// the argument is made interactable and all others are not; -1 disables them all.
	/// </summary>
	public void GreyOutButtons(int excludingButtonIndex){

		Color greycolor = new Color(0.33f,0.33f,0.33f,1f);

		foreach(Transform child in buttonPanels.transform){

			if(child.GetSiblingIndex() != excludingButtonIndex){
				child.GetComponent<Button>().interactable = false;
			}
			else{
				child.GetComponent<Button>().interactable = true;
			}

		}
	}

	public void SettingsButton(){
		
		// Scene index 15 is loaded only while the application is playing.
		if(Application.isPlaying){
			ChangeToScene(15);
		}
	}

	/// <summary>
	/// When the reward is claimable, it shows the badge and appends a feed entry that opens the
	/// daily-reward window. Otherwise it destroys the first daily-reward entry it finds; every feed
	/// child must carry a NewsFeedManager.
	/// </summary>
	public void CheckDailyReward(){
		
		if (CanClaimDaily()) {

			dailyRewardNoti.SetActive(true);
			
			if(showDailyReward && player.getTutorialState() == player.t_off)
			{
				showDailyReward = false;
			}
			
			GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
			newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);

			NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();

			nf.CreateNormalNewsFeed("Your <color=" + newsFeedColor+">daily reward</color> is ready. Claim it now!", delegate()
			                        {
				OpenDailyReward();
			}, Values.n_dailyReward, string.Empty);
			
		} else {

			foreach(Transform child in newsFeedScrollPanel)
			{
				
				if(child.GetComponent<NewsFeedManager>().newsFeedType == Values.n_dailyReward)
				{
					Destroy(child.gameObject);
					break;
				}
			}
		}

		
	}

	/// <summary>
	/// Claims the reward: the button is disabled, gold and silver come from the streak, and the
	/// claim time is set to the current server time. A full-day countdown then re-enables the
	/// button. With a streak of 2 after the call, silver is 3 × (int)(dailySilver × dailyRate).
	/// </summary>
	public void ReceiveDailyReward()
	{
		System.DateTime currentDate = ServerData.Instance.GetCurrentServerTime();
		dailyRewardButton.interactable = false;

		// DailyRewardGiven advances or resets consDailyReceived, so it is called once and silver
		// is computed from the same streak.
		int gold = DailyRewardGiven ("gold");
		int silver = ((player.consDailyReceived+1) * (int)(Values.dailySilver * Values.dailyRate));
		
		if (player.consDailyReceived >= 5) {
			player.consDailyReceived = 0;
			
		}
		// Written after DailyRewardGiven has read the previous date, because that gap decides the
		// streak.
		player.dailyReceivedDate = currentDate;
		
		OpenReward (gold, silver);
		
		dailyTimerText.gameObject.SetActive(true);
		
		StartCoroutine (Util.CountDown (secondsInDay, dailyTimerText, delegate() {
			EnableDailyReward ();
		} , string.Empty, false, null, true, true));
	}

	/// <summary>
	/// Counts whole days since the last claim by integer division; for example, 30 hours gives 1
	/// day. Up to 1 day extends the streak, and more resets it to 0. A streak reaching 5 wraps to
	/// 0, so the multiplier (streak + 1) runs from 1 to 5. A negative gap also counts as at most
	/// one day. Each call changes the player's streak, whichever currency is requested.
	/// </summary>
	public int DailyRewardGiven(string currencyType){
		int gold = 0;
		int silver = 0;
		System.DateTime currentDate = ServerData.Instance.GetCurrentServerTime();
		System.DateTime prevDate = player.dailyReceivedDate;
		System.TimeSpan diff = currentDate.Subtract(prevDate);
		
		double elapsedTillLastDaySeconds = diff.TotalSeconds;
		
		int days = (int)elapsedTillLastDaySeconds / (int)secondsInDay;
		
		if (days <= 1) {
			player.consDailyReceived ++;
		}
		else if(days > 1){
			player.consDailyReceived = 0;
		}
		
		if (player.consDailyReceived >= 5) {
			player.consDailyReceived = 0;
			
		}	
		gold = ((player.consDailyReceived+1) * (int)(Values.dailyGold * Values.dailyRate));
		silver = ((player.consDailyReceived+1) * (int)(Values.dailySilver * Values.dailyRate));
		
		if (currencyType == "gold") {
			return gold;
		} else {
			return silver;
		}
	}
	
	/// <summary>
	/// Countdown callback from ReceiveDailyReward: re-enables the claim button and hides the timer.
	/// </summary>
	public  void EnableDailyReward(){
		dailyRewardButton.interactable = true;
		dailyTimerText.gameObject.SetActive(false);
		
	}
	
	/// <summary>
	/// Seconds left until the next claim, which is 86400 minus the seconds since the last claim. A
	/// claim 20 hours ago leaves 14400; zero or less means a claim is due.
	/// </summary>
	public float GetRemainingTimeOnDaily()
	{
		float timeAvail = 0;
		System.DateTime currentDate = ServerData.Instance.GetCurrentServerTime();
		System.TimeSpan diff = currentDate.Subtract(player.dailyReceivedDate);
		
		float elapsedTillLastDaySeconds = (float)diff.TotalSeconds;
		
		timeAvail = secondsInDay - elapsedTillLastDaySeconds;
		
		
		return timeAvail;
	}

	public void OpenReward(int gold, int silver)
	{
		// Switches the main canvas to camera mode, which also makes CanClaimDaily return false
		// while the window is up.
		mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;

		GameObject window = (GameObject)Instantiate(Resources.Load("Prefabs/Reward/rewardWindow"));
		window.transform.localScale = Vector3.one;
		window.transform.position = new Vector3(0,11f,0);
		window.GetComponent<RewardsPF>().init(silver , gold , 0 , false);
	}


	public void OpenDailyReward()
	{
		GameObject dailyRewardWindow = (GameObject)Instantiate (Resources.Load ("Prefabs/HomeScreen/DailyReward"));
		dailyRewardWindow.transform.SetParent (mainPanel.gameObject.transform, false);

		DailyReward dailyRewardManager = dailyRewardWindow.GetComponent<DailyReward> ();
		dailyRewardManager.Init (7);
	}
	

	/// <summary>
	/// True only when the cooldown has run out and the main canvas is in overlay mode. Any
	/// camera-mode state, such as a tutorial, dialog, reward window or loading window, counts as a
	/// modal being open and blocks the claim.
	/// </summary>
	public bool CanClaimDaily()
	{

		float timeAvail = GetRemainingTimeOnDaily ();
		bool onlyMainMenuCan = false;
		
		if(mainPanel.gameObject.GetComponent<Canvas>().renderMode != RenderMode.ScreenSpaceOverlay){
			onlyMainMenuCan = true;
		}
		
		if(timeAvail <= 0 && !onlyMainMenuCan)
		{
			return true;
			
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Looks for a type-2 card whose meta id is in the available tarot collection list and which
	/// IsStealable accepts. Inventory is searched first and the deck only if nothing qualifies.
	/// Each card stops at its first matching id, but any qualifying card makes the result true.
	/// </summary>
	public static bool CanStartLockTutorial(){

		List<string> cardMetasInCollection = CardCollectionsManager.GetAllAvailableTarotCardsInCollection();
		PlayerData playerData = ServerData.Instance.my_player;
		bool proceed = false;
		
		foreach(KeyValuePair<string, CardData> data in playerData.myCards.Cards){

			if(data.Value.cardMeta.type == 2){ //if tarot
				
				for(int i = 0 ; i < cardMetasInCollection.Count; i++){
				
					if(data.Value.cardMetaId == cardMetasInCollection[i]){
						bool canBeStolen = data.Value.IsStealable();
						if(canBeStolen)
							proceed = true;
						else
							Debug.Log("CARD FOUND: CARD IS PROTECTED");
						break;
					}
				}
				
			}

		}
		
		if(!proceed){//not found in inventory
			
			foreach(KeyValuePair<string, CardData> data in playerData.myDeck.Cards){
				
				if(data.Value.cardMeta.type == 2){ //if tarot
					
					for(int i = 0 ; i < cardMetasInCollection.Count; i++){
						
						if(data.Value.cardMetaId == cardMetasInCollection[i]){
							bool canBeStolen = data.Value.IsStealable();
							if(canBeStolen)
								proceed = true;
							else
								Debug.Log("CARD FOUND: CARD IS PROTECTED");
							break;
						}
					}
				}

			}
		}
		return proceed;
	}

	/// <summary>
	/// Shows the lock prompt near the bottom, points the arrow 1.5 units to the right of the
	/// collect button and leaves only index 3 active. The static lockTut flag is set on
	/// CardCollectionsManager.
	/// </summary>
	public void StartLockTutorial(){
		mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
		genericMsgScr.init(tutorialMsg5, null);
		genericMsgScr.transform.position = new Vector3 (0f, -3.19f, 0f);
		arrow.gameObject.SetActive (true);
		
		Vector3 collectButtonPos = collectButton.transform.position;
		collectButtonPos.x += 1.5f;
		
		arrow.setPositon (collectButtonPos);
		
		GreyOutButtons (3);
		tutorialGroupTop.SetActive (true);
		tutorialGroupMain.gameObject.SetActive (true);
		CardCollectionsManager.lockTut = true;
		
	}



	/// <summary>
	/// Warns once the snapshot count reaches ten below the slot limit: with 100 slots, 90 cards
	/// shows "90/100". With 10 slots or fewer the threshold is at most 0, so the warning always
	/// appears.
	/// </summary>
	public void CheckInventoryLimit(){
		int numCards = allPlayerCards.Count;
		int invenLimit = player.inventorySlot - 10;
		if (numCards >= invenLimit) {
		
			Debug.Log("CREATING FEEDS");
			GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
			newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
			
			NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
			
			nf.CreateNormalNewsFeed("Your inventory is at <color=" +  newsFeedColor + ">" + numCards + "/" + player.inventorySlot + "</color> cards. Sacrifice or sell some of them", delegate() {

				Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
			}, Values.n_inventoryExceed, string.Empty);
		}
	}

	/// <summary>
	/// One-shot flag: it is cleared once the notification is created, so the notice is raised once
	/// per flag set.
	/// </summary>
	public void CheckNewCollection(){

		if (player.hasNewCollection) {
			Debug.Log("NEW COLLECTION ACQUIRED");
			string message = "New Collection <color=" +  newsFeedColor + ">" + player.newCollName + "</color> is available. Check it out";
			NotificationUtil.CheckAndCreateCollection(player.newCollName, message);
			player.hasNewCollection = false;
		}
		else{
			Debug.Log("NO NEW COLLECTION");
		}

	}
	

	/// <summary>
	/// Finds the next quest for one season in three episode tiers. Episodes 0 to
	/// questEpisodeLockIdx1 come first, then up to questEpisodeLockIdx2, then the rest, with both
	/// indices clamped to the last episode. The first sublocation with no record or an empty
	/// rewardsArray gets a notification and the search ends, so at most one quest is announced.
	/// </summary>
	public void CheckNextQuest(int seasonIdx)
	{
		PlayerQuestData pData;
		string tempQuestId;
		int tempEpisodeLockIdx1 = System.Math.Min(Values.questEpisodeLockIdx1,server.seasonsDict[seasonIdx].myEpisodes.Count-1);
		int tempEpisodeLockIdx2 = System.Math.Min(Values.questEpisodeLockIdx2,server.seasonsDict[seasonIdx].myEpisodes.Count-1);
		for (int i=0; i<=tempEpisodeLockIdx1; i++) {
			for(int x=0; x<server.seasonsDict[seasonIdx].myEpisodes[i].locationsList.Count; x++) {
				for(int y=0; y< server.seasonsDict[seasonIdx].myEpisodes[i].locationsList[x].subLocations.Count; y++) {
					tempQuestId = server.seasonsDict[seasonIdx].myEpisodes[i].locationsList[x].subLocations[y].questMapObjectId;
					if (player.questsDict.ContainsKey(tempQuestId)) {
						pData = player.questsDict[tempQuestId];
						if (pData.rewardsArray.Count == 0) {
							setupQuestNotification (seasonIdx, i, x, y, tempQuestId);
							return;
						}
					} else {
						setupQuestNotification (seasonIdx, i, x, y, tempQuestId);
						return;
					}
				}
			}
			
		}
		
		// Gate: if any recorded quest in the first tier has fewer than 2 rewards, the second tier
		// is not offered.
		for (int i=0; i<=tempEpisodeLockIdx1; i++) {
			for (int x=0; x < server.seasonsDict[seasonIdx].myEpisodes[i].locationsList.Count; x++) {
				for (int y=0; y< server.seasonsDict[seasonIdx].myEpisodes[i].locationsList[x].subLocations.Count; y++) {
					tempQuestId = server.seasonsDict[seasonIdx].myEpisodes[i].locationsList[x].subLocations[y].questMapObjectId;
					if (player.questsDict.ContainsKey(tempQuestId)) {
						pData = player.questsDict[tempQuestId];
						if (pData.rewardsArray.Count < 2) {							
							return;
						}
					}
				}
			}
		}
		
		// Second tier, searched only after the first tier is fully played and every record there
		// has at least 2 rewards.
		for (int x=tempEpisodeLockIdx1+1; x<=tempEpisodeLockIdx2; x++) {
			for (int y=0; y < server.seasonsDict[seasonIdx].myEpisodes[x].locationsList.Count; y++) {
				Debug.Log(seasonIdx + " " + x + " " + y);
				for (int w=0; w< server.seasonsDict[seasonIdx].myEpisodes[x].locationsList[y].subLocations.Count; w++) {
					tempQuestId = server.seasonsDict[seasonIdx].myEpisodes[x].locationsList[y].subLocations[w].questMapObjectId;
					if (player.questsDict.ContainsKey(tempQuestId)) {
						pData = player.questsDict[tempQuestId];
						if (pData.rewardsArray.Count == 0) {
							setupQuestNotification (seasonIdx, x, y, w, tempQuestId);
							return;
						}
					} else {
						setupQuestNotification (seasonIdx, x, y, w, tempQuestId);
						return;
					}
				}
			}
		}
		
		// Gate for the last tier: every recorded quest in tiers one and two needs at least 3
		// rewards.
		for (int i=0; i<=tempEpisodeLockIdx2; i++) {
			for(int x=0; x<server.seasonsDict[seasonIdx].myEpisodes[i].locationsList.Count; x++) {
				for(int y=0; y< server.seasonsDict[seasonIdx].myEpisodes[i].locationsList[x].subLocations.Count; y++) {
					tempQuestId = server.seasonsDict[seasonIdx].myEpisodes[i].locationsList[x].subLocations[y].questMapObjectId;
					if (player.questsDict.ContainsKey(tempQuestId)) {
						pData = player.questsDict[tempQuestId];
						if (pData.rewardsArray.Count < 3) {
							return;
						}
					}
				}
			}
		}
		
		for (int x=tempEpisodeLockIdx2+1; x<server.seasonsDict[seasonIdx].myEpisodes.Count; x++) {
			for (int y=0; y < server.seasonsDict[seasonIdx].myEpisodes[x].locationsList.Count; y++) {
				for (int w=0; w< server.seasonsDict[seasonIdx].myEpisodes[x].locationsList[y].subLocations.Count; w++) {
					tempQuestId = server.seasonsDict[seasonIdx].myEpisodes[x].locationsList[y].subLocations[w].questMapObjectId;
					if (player.questsDict.ContainsKey (tempQuestId)) {
						pData = player.questsDict [tempQuestId];
						if (pData.rewardsArray.Count == 0) {
							setupQuestNotification (seasonIdx, x, y, w, tempQuestId);
							return;
						}
					} else {
						setupQuestNotification (seasonIdx, x, y, w, tempQuestId);
						return;
					}
				}
			}
		}
		
		// Nothing to announce in this season, so the search moves on to the next season, stopping
		// before the event seasons counted by eventSeasonCountOffset.
		if (seasonIdx < server.seasonsDict.Count - server.eventSeasonCountOffset) { // take out events (the the ones on the last 2)
			CheckNextQuest (seasonIdx + 1);
		}
	}

	/// <summary>
	/// Records the quest's indices for LoadNewQuest, appends a feed entry that calls it, and shows
	/// the quest bubble.
	/// </summary>
	private void setupQuestNotification(int seasonIdx, int i, int x, int y, string questMapObjectID){
		string questName = string.Empty;
		questName = server.seasonsDict [seasonIdx].myEpisodes [i].locationsList [x].subLocations [y].locationName;
		newQuestSeason = seasonIdx;
		newQuestEpisode = i;
		newQuestLocation = x;
		newQuestSubLocation = y;
		newQuestMapObjectID = questMapObjectID;
		
		GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
		newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
		
		NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
		
		nf.CreateNormalNewsFeed("New  quest <color=" + newsFeedColor + ">" + questName + "</color> has been unlocked. Play now!", delegate() {
			LoadNewQuest();	
		}, Values.n_nextQuest, string.Empty);

		questBubble.SetActive(true);
	}

	private void LoadNewQuest(){
		player.seasonIdx = newQuestSeason;
		player.episodeIdx = newQuestEpisode;
		player.locationIdx = newQuestLocation;
		player.subLocationIdx = newQuestSubLocation;
		player.suggestedQuestMapObjectId = newQuestMapObjectID;
		
		Util.loadScene(Values.scenes[Values.scn_quests]);
	}

	/// <summary>
	/// true deletes the five tutorial PlayerPrefs keys and false writes 1 under each. Only the
	/// presence of each key changes here.
	/// </summary>
	public static void ActivateOtherTutorials(bool enable){
		if (enable) {
			if(PlayerPrefs.HasKey("ActivateCCTutorial")){
				PlayerPrefs.DeleteKey("ActivateCCTutorial");
			}
			
			if(PlayerPrefs.HasKey("ActivateBFCTutorial")){
				PlayerPrefs.DeleteKey("ActivateBFCTutorial");
			}
			
			if(PlayerPrefs.HasKey("ActivateLockTutorial")){
				PlayerPrefs.DeleteKey("ActivateLockTutorial");
			}
			
			if(PlayerPrefs.HasKey("ActivateEvolveTutorial")){
				PlayerPrefs.DeleteKey("ActivateEvolveTutorial");
			}
			
			if(PlayerPrefs.HasKey("ActivateEnhanceTutorial")){
				PlayerPrefs.DeleteKey("ActivateEnhanceTutorial");
			}
			
		} else {
			
			PlayerPrefs.SetInt ("ActivateCCTutorial", 1);
			PlayerPrefs.SetInt ("ActivateBFCTutorial", 1);
			PlayerPrefs.SetInt ("ActivateLockTutorial", 1);
			
			PlayerPrefs.SetInt ("ActivateEvolveTutorial", 1);
			PlayerPrefs.SetInt ("ActivateEnhanceTutorial", 1);
			
		}
	}

	/// <summary>
	/// "1.3.6" becomes 136 and is compared with the required version. When lower, both blockers go
	/// on and a centered dialog with an UPDATE button opens the store link and quits. int.Parse
	/// throws FormatException if the version has any non-digit character other than dots.
	/// </summary>
	public void CheckForceUpgrade(){
		int versionRequired = 0;
		int myVersion = 0;
		versionRequired = Values.forceUpgradeVersionAndroid;
		
		string appVersion = version;
		string tempStr =appVersion.Replace(".",string.Empty);   
		myVersion = int.Parse(tempStr);
		
		if(myVersion < versionRequired){
			
			mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
			topBar.blocker.SetActive(true);
			blocker.SetActive(true);
			
			genericMsgScr.init(forceUpgradeMessage, "UPDATE", this.OpenURL);

			genericMsgScr.transform.position = Vector3.zero;
		}
	}


	private void OpenURL(){
		
		Application.OpenURL(Values.forceUpgradeAndroidURL);

		Application.Quit ();
	}

	/// <summary>
	/// When not signed in, it starts sign-in instead, so the leaderboard does not open on that tap.
	/// </summary>
	public void LeaderboardButton(){
		if(Social.localUser.authenticated){
			GameCenterUtil.ShowLeaderboard();
		}
		else{
			GameCenterUtil.GPGSignIn();
		}


	}
	
	public void AchievementButton(){

		Debug.Log ("HIT");

		if(Social.localUser.authenticated){
			GameCenterUtil.LoadAchievement();
		}
		else{
			GameCenterUtil.GPGSignIn();
		}
	}

    /// <summary>
    /// Leaves modal mode and re-enables the featured card's button after 0.5 s. The method is
    /// invoked by name, so it must keep its name.
    /// </summary>
    private void ReturnHomeScreenToNormal()
    {
        mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        blocker.SetActive(false);
        Invoke("EnableFeatureCard", 0.5f);
    }

    private void EnableFeatureCard()
    {
        featuredCardImg.GetComponent<Button>().enabled = true;
    }

	public void TestTwitter(){
		// EncodeToPNG requires the sprite's texture to be readable, or Unity throws.
		byte[] pngData = featuredCardImg.sprite.texture.EncodeToPNG ();
	}



	public void OpenLikeOnFacebook(){
		Application.OpenURL(facebookLink);
	}

	public void CheckFacebookButton(){
		if (player.fb_loggedIn) {
			facebookLikeButton.gameObject.SetActive (false);
		} else {
			facebookLikeButton.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Cross-fades two carousel cards by moving 20 units of minWidth per frame from card1 to card2
	/// until card1 reaches 0, so a 280-wide card needs 14 frames. The timer is reset and rotation
	/// re-enabled at the start. Targets outside minFeaturedCardChildIndex to childCount − 1 do
	/// nothing. Afterwards the dots and currentFeatureIndex follow card2's sibling index.
	/// </summary>
	public IEnumerator RotateFeaturedCard(int curIndex, int newIndex , bool reset= false){

		autoRotateTimer = 0;
		canRotateFeatures = true;
		doneRotating = false;
		if(newIndex < featuredCardMainPanel.transform.childCount && newIndex >= minFeaturedCardChildIndex){
			bool rotateLeft = false;
			
			if(curIndex - newIndex < 0){
				rotateLeft = true;
			}else if(curIndex - newIndex > 0){
				rotateLeft = false;
			}
			
			LayoutElement card1 = featuredCardMainPanel.transform.GetChild(curIndex).GetComponent<LayoutElement>();
			LayoutElement card2 = featuredCardMainPanel.transform.GetChild(newIndex).GetComponent<LayoutElement>();

			// The target card's first child is tinted red during the slide and set back to white
			// at the end.
			Image img = card2.transform.GetChild(0).GetComponent<Image>();
			img.color = Color.red;
			card1.GetComponent<FeaturedCard>().EnableText();
			card2.GetComponent<FeaturedCard>().EnableText();


			while(card1.minWidth > 0){
				card1.minWidth -= 20f;
				card2.minWidth += 20f;
				yield return null;
			}

			card1.GetComponent<FeaturedCard>().DisableText();

			img.color = Color.white;
			// Wrap-around clean-up: a card that was pulled to index 0 for the slide goes back to
			// the end, keeping the original order.
			if(reset){
				if(curIndex == 0){
					card1.GetComponent<FeaturedCard>().MoveToLastSibling();
				}else{
					card1.GetComponent<FeaturedCard>().MoveToFirstSibling();
				}
			}		
				
			SetAlphaForDots(card2.transform.GetSiblingIndex());
			doneRotating = true;
			currentFeatureIndex = card2.transform.GetSiblingIndex();

		}
	}

	/// <summary>
	/// One dot per featured card, added under the dots panel, with dot 0 highlighted.
	/// </summary>
	public void GenerateDots(int amount){
		for(int i =0 ; i < amount ; i++){
			GameObject dot1 = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/FeaturedCard Dots"));
			dot1.transform.SetParent(featuredCardDotsPanel.transform,false);	
		}
		SetAlphaForDots(0);
	}

	/// <summary>
	/// Full alpha for the dot at this sibling index and half alpha for the rest; an out-of-range
	/// index dims them all.
	/// </summary>
	public void SetAlphaForDots(int index){
		foreach(Transform child in featuredCardDotsPanel.transform){
			if(child.transform.GetSiblingIndex() == index){
				child.gameObject.GetComponent<Image>().color = new Color(1f,1f,1f,1f);
			}
			else{
				child.gameObject.GetComponent<Image>().color = new Color(1f,1f,1f,0.5f);	
			}	
		}	
		currentDotIndex = index;
	}
	/// <summary>
	/// Steps the highlighted dot by one without wrapping.
	/// </summary>
	private void RotateDots(bool left){
		if(left){
			currentDotIndex += 1;
		}else{
			currentDotIndex -= 1;
		}
		SetAlphaForDots(currentDotIndex);
		
	}

	/// <summary>
	/// Sorts the shared features list in place by ascending priority, so lower values come first.
	/// List.Sort is not stable, so equal priorities may change order.
	/// </summary>
	private void SortFeaturesByPriority(){
		ServerData.Instance.featuresList.Sort(delegate(FeaturedMeta x, FeaturedMeta y) {						
			return x.priority.CompareTo(y.priority);
		});
	}

	private void JumpFeatures(int curIndex , int newIndex, bool resetFeatures){

		int size = featuredCardMainPanel.transform.childCount - 1;
			StartCoroutine(RotateFeaturedCard(curIndex , newIndex, resetFeatures));
	}

	public int GetMinFeaturedCardChildIndex(){
		return minFeaturedCardChildIndex;
	}

	/// <summary>
	/// One feed entry per invite whose gold is unclaimed, whose invitee id is non-empty and whose
	/// invitee object is present.
	/// </summary>
	public void CheckFacebookInvites(){
		Debug.Log ("Total Invites :" + ServerData.Instance.my_player.fbInvitesMetas.Count);
		Debug.Log ("Total Invited:" + ServerData.Instance.my_player.fbInvites.Count);
		foreach (FacebookInviteMeta meta in ServerData.Instance.my_player.fbInvitesMetas) {

			if(!meta.goldClaimed && meta.inviteeID != string.Empty && meta.inviteePO != null){
				Debug.Log(meta.inviteeFacebookID);
				Debug.Log(meta.recordPO.ObjectId);
				GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
				newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
				
				NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
				
				nf.CreateNewsFeed(meta);
			}

		}
	}

	/// <summary>
	/// Scans seasons 2 up to the last non-event season for a PlayerPrefs key "Season i". GetInt
	/// returns 0 for a missing key, so only stored values of 1 or more create a notice. The stored
	/// value, not i, picks the label and the navigation target.
	/// </summary>
	public void CheckSeasonUnlock(){
		
		for(int i = 2 ; i <= server.seasonsDict.Count - server.eventSeasonCountOffset ; i++){
			
			string str = "Season " + i;
			int season = PlayerPrefs.GetInt(str);
			if(season >= 1){
				GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
				newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
				
				NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
				
				nf.CreateNormalNewsFeed("<color=" + newsFeedColor+ ">" +ServerData.Instance.seasonsDict [season].myEpisodes [0].locationsList [0].subLocations [0].season_label + "</color> has been unlocked. Explore now!", delegate() {
					LoadEpisodeSelection(season, str);
				}, Values.n_seasonUnlock, string.Empty);
			}
			
		}
		
	}
	
	/// <summary>
	/// Deleting the key means the unlock notice keeps appearing until it is tapped.
	/// </summary>
	public void LoadEpisodeSelection(int seasonNum, string str){
		ServerData.Instance.my_player.seasonIdx = seasonNum;
		PlayerPrefs.DeleteKey (str);
		Util.loadScene (Values.scenes [Values.scn_epiSelection]);
	}

	/// <summary>
	/// Sends the player's message details and message-of-the-day settings, plus global parameters,
	/// to the GetCustomerServiceMessage cloud function and polls until the callback runs. Missing
	/// response keys keep their defaults: empty text and action type 0. Action types 1 to 3 each
	/// open a confirmation panel with the close button hidden and both blockers on, so only the
	/// action button dismisses it.
	/// </summary>
	public IEnumerator RetrieveCustomerServiceMessage(){
		Dictionary<string, object> myDict = new Dictionary<string, object>();
		
		myDict.Add("userId", ServerData.Instance.my_player.playerObjectId);
		myDict.Add("messageType", ServerData.Instance.my_player.customerServiceMessageType);
		myDict.Add("message", ServerData.Instance.my_player.customerServiceMessage);
		myDict.Add("isMessageOfTheDay", Values.enableMotD);
		myDict.Add("messageOfTheDay", Values.messageOfTheDay);
		
		server.addCloudGlobalParameters(myDict);
		
		bool doneGettingMessage = false;
		string message = string.Empty;
		string buttonText = string.Empty;
		int actionType = 0;
		bool disableGame = false;
		
		// The callback parses JSON with MiniJSON and sets doneGettingMessage last, after any
		// fields are read.
		RestAPI.CallFunctionAsync ("GetCustomerServiceMessage", myDict, delegate (bool success, string jsonData, string error){
			if(success){
				Dictionary<string, object> response = Json.Deserialize(jsonData) as Dictionary<string, object>;
				
				
				if (response.ContainsKey("message")){
					message = response["message"].ToString();
				}
				
				if (response.ContainsKey("buttonText")){
					buttonText = response["buttonText"].ToString();
				}
				
				if (response.ContainsKey("actionType")){
					actionType = int.Parse(response["actionType"].ToString());
				}
				
				if (response.ContainsKey("disableGame")){
					disableGame = bool.Parse(response["disableGame"].ToString());
				}
				
				
			}
			else{
				Debug.Log(error);
			}
			
			doneGettingMessage = true;
			
		});
		
		while(!doneGettingMessage){
			yield return null;
		}
		
		// Any type outside 1 to 3, including a failed call, clears the message type, which
		// releases the wait in OnLoading.
		if(actionType < cs_specialAward || actionType > cs_regular){
			ServerData.Instance.my_player.customerServiceMessageType = 0;
		}
		if(actionType == cs_specialAward){
			blocker.SetActive(true);
			topBar.blocker.SetActive(true);
			GameObject confPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			confManager.closeButton.gameObject.SetActive(false);
			
			confManager.Init(message, delegate() {
				ClaimGrandPrize(confPanel);
			},string.Empty, 0, buttonText);
		}
		else if(actionType == cs_hackedAccount){
			blocker.SetActive(true);
			topBar.blocker.SetActive(true);
			GameObject confPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			confManager.closeButton.gameObject.SetActive(false);
			
			// This path opens a support e-mail but neither closes the panel nor resets the message
			// type.
			confManager.Init(message, delegate() {
				ContactUs();
			},string.Empty, 0, buttonText);
			
		}
		else if(actionType == cs_regular){
			blocker.SetActive(true);
			topBar.blocker.SetActive(true);
			GameObject confPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			confManager.closeButton.gameObject.SetActive(false);
			
			confManager.Init(message, delegate() {
				CloseCustomerService(confPanel);
			},string.Empty, 0, buttonText);
			
		}
		
	}

	/// <summary>
	/// Removes the blockers 0.5 s later by name and destroys the panel. Type 100, the
	/// message-of-the-day marker, only disables the message for this session; any other type is
	/// reset to 0 and the player is saved.
	/// </summary>
	public void CloseCustomerService(GameObject g0){
		Invoke ("RemoveBlocker", 0.5f);
		Destroy (g0);
		if(ServerData.Instance.my_player.customerServiceMessageType != 0)
		{
			bool isSave = true;
			if(ServerData.Instance.my_player.customerServiceMessageType == 100){
				Values.enableMotD = false;
				isSave = false;
			}
			ServerData.Instance.my_player.customerServiceMessageType = 0;
			if(isSave){
				ServerData.Instance.my_player.savePlayer();
			}
		}
	}
	
	public void ContactUs(){
		SendSupportEmail (null, null);
	}
	
	/// <summary>
	/// Opens a support e-mail with the grand-prize subject and extra text, resets the message type,
	/// saves the player and removes the panel.
	/// </summary>
	public void ClaimGrandPrize(GameObject gO){
		Invoke ("RemoveBlocker", 0.5f);
		string earlyTourMessage = ". Please provide your email address so we can proceed with the award.";
		string tournamentGrandPrize = "Claim Penny Dreadful Tournament Grand Prize";
		SendSupportEmail (tournamentGrandPrize, earlyTourMessage);
		ServerData.Instance.my_player.customerServiceMessageType = 0;
		ServerData.Instance.my_player.savePlayer();
		
		Destroy (gO);
	}

	public void RemoveBlocker(){
		blocker.SetActive (false);
		topBar.blocker.SetActive (false);
	}

	public void SendSupportEmail(string subjectText = null, string message = null)
	{
		string email = "support@studio.example";
		string subject = string.Empty;
		if(subjectText == null)
			subject = WWW.EscapeURL("Penny Dreadful Demimonde Support - " + ServerData.Instance.my_player.playerObjectId).Replace("+","%20");
		else
			subject = WWW.EscapeURL(subjectText + " - " + ServerData.Instance.my_player.playerObjectId).Replace("+","%20");

		string thanks = string.Empty;
		if(message == null)
			thanks = "\nThank you for taking the time to write to us. <u>Please enter your message below</u>";
		else
			thanks = message;
		
		string userInfo = "UserName: " + ServerData.Instance.my_player.username;
		                   
		userInfo += "\nD_Name: " + SystemInfo.deviceName + ", D_Model: " + SystemInfo.deviceModel + ", OS: " + SystemInfo.operatingSystem + ", UID: " + SystemInfo.deviceUniqueIdentifier + ", Build: " + CurrentBundleVersion.version + " " + HomeScreenManager.buildNumber;

		userInfo += thanks;
		string body = WWW.EscapeURL (userInfo).Replace("+","%20");
		Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
	}

	/// <summary>
	/// Polled by OnLoading; set once CheckTournamentAwards has finished.
	/// </summary>
	private bool doneCheckingAward = false;
	/// <summary>
	/// Counter for OpenLoadingTimeWindow.
	/// </summary>
	private int tapCount = 0;
	/// <summary>
	/// Gathers past tournaments, plus the current one if registered and already ended. For each
	/// record without a reward, it fetches the player's rank through a cloud call and polling, then
	/// matches it against the tournament's award tiers and queues a PlayerTourAward. The flags
	/// doneFindingRank and doneGettingLB are reset after each wait so the next call waits again.
	/// </summary>
	public IEnumerator CheckTournamentAwards(){


        List<TournamentMeta> allTours = new List<TournamentMeta>();
        List<TournamentUserMeta> allToursUser = new List<TournamentUserMeta>();

        foreach (TournamentMeta pastTour in server.tourServerData.pastTourMeta)
        {
            allTours.Add(pastTour);
        }
        foreach (TournamentUserMeta pastTourUser in server.tourServerData.pastTourUserMeta)
        {
            allToursUser.Add(pastTourUser);
        }

        if (server.tourServerData.isRegisteredForTournament) {
			
			System.DateTime currentTime = server.GetCurrentServerTime();
			System.DateTime tourEndDate = server.tourServerData.tourMeta.endDate;

			if(currentTime.CompareTo(tourEndDate) > 0 ){
                allTours.Add(server.tourServerData.tourMeta);
                allToursUser.Add(server.tourServerData.tourUserMeta);
            }
        }

		Debug.Log("ALL TOURS: " + allTours.Count);
        Debug.Log("ALL TOURS USERS:" + allToursUser.Count);
		if(allToursUser.Count > 0){

            foreach (TournamentUserMeta tourUser in allToursUser)
            {
               
                if (!tourUser.gotReward)
                {
                    server.tourServerData.Cloud_getRank(tourUser.totalWins, tourUser.tourId);
                    while (!server.tourServerData.doneFindingRank)
                    {
                        yield return null;
                    }
                    server.tourServerData.doneFindingRank = false;

                    int rank = server.tourServerData.playerRank;

					// Below 150 the top-100 leaderboard is fetched, and the exact rank is taken
					// from it when the player appears there; the leaderboard is then cleared.
					if(rank < 150){

						server.tourServerData.Cloud_getLeaderboard(100, tourUser.tourId, null, -1);
						while(!server.tourServerData.doneGettingLB){
							yield return null;
						}
						server.tourServerData.doneGettingLB = false;
						
						foreach(LeaderMeta leader in server.tourServerData.leaderboard){
							
							if(leader.userId == ServerData.Instance.my_player.playerObjectId){
								server.tourServerData.playerRank = leader.rank;
								rank = leader.rank;
								break;
							}
						}
						
						server.tourServerData.leaderboard = new List<LeaderMeta>();	
					}

                    TournamentMeta curTour = null;

                    foreach (TournamentMeta pastTour in allTours)
                    {
                        if (pastTour.tourId == tourUser.tourId)
                        {
                            curTour = pastTour;
                            break;
                        }
                    }
                    
                    // Tiers are checked in list order and the first match wins. A positive bottom
                    // means rank between top and bottom; a bottom of 0 or less means rank ≥ top.
                    // With tiers 1–1, 2–10 and 11–0, rank 7 takes the second tier and rank 500 the
                    // third.
                    foreach (TournamentAwardMeta award in curTour.awardList)
                    {
                        int lowerLimit = award.rankTierTop;
                        int upperLimit = award.rankTierBottom;
                        if (upperLimit > 0)
                        {
                            if (rank >= lowerLimit && rank <= upperLimit)
                            {
                               PlayerTourAward playerAward = new PlayerTourAward();
                               playerAward.tourId = tourUser.tourId;
                               playerAward.endDate = curTour.endDate;
                               playerAward.rank = rank;
                               playerAward.goldAward = award.goldReward;
                               playerAward.silverAward = award.silverReward;
								// Only the first reward card of a tier is carried over.
								if(award.cardIdRewards.Count > 0)
                               	playerAward.awardedCardId = award.cardIdRewards[0];
								
                                playerTourAwards.Add(playerAward);
         
                           		break;
                               
                            }
                               
                        }
                        else
                        {
                            if (rank >= lowerLimit)
                            {
                                PlayerTourAward playerAward = new PlayerTourAward();
                                playerAward.tourId = tourUser.tourId;
                                playerAward.endDate = curTour.endDate;
                                playerAward.rank = rank;
                                playerAward.goldAward = award.goldReward;
                                playerAward.silverAward = award.silverReward;
								if(award.cardIdRewards.Count > 0)
                                	playerAward.awardedCardId = award.cardIdRewards[0];
								
                                playerTourAwards.Add(playerAward);

                            	break;
                            }
                               
                        }
                    }

                    server.tourServerData.playerRank = -1;
                }
            }

        }
        
		// The flag is set before the sort, but both run in the same step with no yield, so
		// OnLoading sees the sorted list. Oldest end date comes first.
		doneCheckingAward = true;
		if(playerTourAwards.Count > 1){
			playerTourAwards.Sort(delegate(PlayerTourAward x, PlayerTourAward y) {						
				return x.endDate.CompareTo(y.endDate);
			});
		}
	}

	/// <summary>
	/// Pending awards; OnLoading offers the first, and OpenRewardWindow removes each one when
	/// claimed.
	/// </summary>
	public List<PlayerTourAward> playerTourAwards = new List<PlayerTourAward>();

	/// <summary>
	/// Blocks input and opens a panel with no close button whose Claim action opens the reward
	/// window.
	/// </summary>
	public void HandleGettingAwards(PlayerTourAward playerAward){
		
		blocker.SetActive (true);
		topBar.blocker.SetActive (true);
		GameObject confPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/UI_Utilities/Confirmation Panel"));
		confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
		ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
		confManager.closeButton.gameObject.SetActive(false);
		string message = "Congratulations! You have achieved rank " + playerAward.rank + " in the last tournament. Claim your reward now!";
		string buttonText = "Claim";
		confManager.Init(message, delegate() {
			
			OpenRewardWindow(playerAward, confPanel);
		},string.Empty , 0, buttonText);
		
	}

	/// <summary>
	/// Shows the reward, then marks the matching tournament record as rewarded and saves it with
	/// the card and rank. The current tournament record is checked first, then the past ones.
	/// </summary>
	public void OpenRewardWindow(PlayerTourAward playerAward, GameObject gO = null){
		if (gO != null) {
			Destroy(gO);
		}
		CreateRewardWindow (playerAward.silverAward, playerAward.goldAward, 0, false, playerAward.awardedCardId);

		if (server.tourServerData.tourUserMeta != null) {
			if(server.tourServerData.tourUserMeta.tourId == playerAward.tourId){
				server.tourServerData.tourUserMeta.gotReward = true;
				server.tourServerData.tourUserMeta.SaveToServer(playerAward.awardedCardId, playerAward.rank);
			}
			else{
				foreach(TournamentUserMeta pastUser in server.tourServerData.pastTourUserMeta){
					if(pastUser.tourId == playerAward.tourId){
						pastUser.gotReward = true;
						pastUser.SaveToServer(playerAward.awardedCardId, playerAward.rank);
						break;
					}
				}
			}
			
		} else {
			foreach(TournamentUserMeta pastUser in server.tourServerData.pastTourUserMeta){
				if(pastUser.tourId == playerAward.tourId){
					pastUser.gotReward = true;
					pastUser.SaveToServer(playerAward.awardedCardId, playerAward.rank);
					break;
				}
			}
		}

		playerTourAwards.Remove (playerAward);
	}

	/// <summary>
	/// Turns on both blockers and camera mode, then opens a reward window at 0.9 scale.
	/// </summary>
	public void CreateRewardWindow(int silver, int gold, int xp, bool showTopBar, string rewardCardId)
	{
		blocker.SetActive (true);
		topBar.blocker.SetActive (true);
		mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
		GameObject window = (GameObject)Instantiate(Resources.Load("Prefabs/Reward/rewardWindow"));
		window.transform.localScale = new Vector3(.9f, .9f, .9f);
		window.GetComponent<RewardsPF>().init(silver, gold, xp, showTopBar, rewardCardId);	
	}

	/// <summary>
	/// Shows the bubble when the current server time is within the tournament's start and end
	/// dates, both inclusive. It is only ever switched on here.
	/// </summary>
	public void CheckTournamentButton(){
		if (server.tourServerData.tourMeta != null && server.tourServerData.tourMeta.startDate.CompareTo(server.GetCurrentServerTime()) <= 0 && server.tourServerData.tourMeta.endDate.CompareTo(server.GetCurrentServerTime()) >= 0) {
			tournamentBubble.SetActive (true);
		}
	}

	/// <summary>
	/// Calls the cloud function once per iteration, waiting for each callback before sending the
	/// next, so requests never overlap.
	/// </summary>
	private IEnumerator AddRandomPlayerToTournament(int amount){


		bool doneAddingOne = false;
		
		for(int i = 0; i < amount; i++){
			
			doneAddingOne = false;
			
			Dictionary<string, object> myDict = new Dictionary<string, object>();
			
			myDict.Add("userId", ServerData.Instance.my_player.playerObjectId);
			myDict.Add("tourId", 3);
			myDict.Add("lb_id", "leaderboard3");
			myDict.Add("maxScore", 1000);
			myDict.Add("branchFactor", 3);
			
			RestAPI.CallFunctionAsync ("Test_AddRandomPlayersToTournament", myDict, delegate (bool success, string jsonData, string error){
				
				doneAddingOne = true;
				
				if(success){

					Debug.Log(jsonData);
				}
				else{

					Debug.Log(error);
				}
			});
			
			while(!doneAddingOne){
				
				yield return null;
			}
		}
		
	}

	/// <summary>
	/// Hidden trigger: every twentieth tap opens the loading-time window and the count starts over.
	/// </summary>
	public void OpenLoadingTimeWindow(){
		tapCount++;
		if (tapCount >= 20) {

			tapCount = 0;

			loadingTimeWindow.Init();
		}
	}

	/// <summary>
	/// The slide-in coroutine runs on this component, so it stops if this object is disabled or
	/// destroyed.
	/// </summary>
	public void OpenChatWindow(){

		GameObject chatPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/Chat/Chat Panel"));
		
		chatPanel.transform.SetParent (mainPanel.transform, false);
		
		ChatManager chatManager = chatPanel.GetComponent<ChatManager> ();
		
		chatManager.Init (0);
		
		StartCoroutine (chatManager.MoveChatPanel ());
	}
	
	
	
	/// <summary>
	/// Runs once per device: only at exactly level 2 and only while the "ProfileTut" key is unset,
	/// which the method then writes.
	/// </summary>
	public void ShowProfileTutorial() {
		
		if (ServerData.Instance.my_player.level == 2
		    && !PlayerPrefs.HasKey("ProfileTut")) {
			topBarCanvas.sortingOrder = 10;
			
			GameObject confPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/UI_Utilities/Confirmation Panel"));
			confPanel.transform.SetParent (mainPanel.gameObject.transform, false);
			ConfirmationManager confManager = confPanel.GetComponent<ConfirmationManager> ();
			
			string message = "you can open your profile window by tapping on your name on the top bar";
			confManager.Init (message, delegate() {
				RemoveProfileTut(confPanel);
			});
			confManager.closeButton.gameObject.SetActive(false);
			
			if(profileArrow != null){
				profileArrow.SetActive(true);
			}
			PlayerPrefs.SetInt("ProfileTut", 1);
		}
	}
	
	public void RemoveProfileTut(GameObject obj){
		
		DestroyObject(obj);
		
		if(profileArrow != null){
			profileArrow.SetActive(false);
		}
	}
	
	/// <summary>
	/// Points the shared arrow upward from 0.8 units below the top bar's XP text.
	/// </summary>
	private void PlaceArrowAtProfile(){
		TopBar_Canvas topbar = FindObjectOfType (typeof(TopBar_Canvas)) as TopBar_Canvas;
		Vector3 pos = topbar.xpText.transform.position;
		pos.y -= 0.8f;
		
		arrow.gameObject.SetActive (true);
		arrow.transform.eulerAngles = new Vector3 (0f, 0f, 90f);
		arrow.arrowPointingTo = arrowDirection.up;
		arrow.setPositon (pos);

	}

	/// <summary>
	/// Shows a re-lock notice for type-2 cards whose lock ended within the last lockAmount seconds,
	/// counting only lock dates after 2015. With lockAmount at 86400, a lock that ended 3 hours ago
	/// (−10800 s) qualifies, but one that ended 2 days ago does not.
	/// </summary>
	public void CheckLocks(){

		foreach (CardData data in allPlayerCards) {
		
			if(data.cardMeta.type == 2 && data.lockedUntil.Year > 2015){
				System.TimeSpan diff = data.lockedUntil.Subtract(ServerData.Instance.GetCurrentServerTime());
				
				int timePassed = (int) diff.TotalSeconds;
				if(timePassed < 0  && timePassed > -Values.lockAmount){
					// A per-iteration copy, so each feed callback opens its own card.
					CardData currentCardData = data;
					GameObject newsFeedObj = (GameObject)Instantiate(Resources.Load("Prefabs/HomeScreen/NewsFeed"));
					newsFeedObj.transform.SetParent(newsFeedScrollPanel.gameObject.transform, false);
					
					NewsFeedManager nf = newsFeedObj.GetComponent<NewsFeedManager>();
					
					nf.CreateNormalNewsFeed("<color=" + newsFeedColor + ">" + currentCardData.name +"</color>'s lock is expired. Re-lock it now!", delegate() {
						OpenCard(currentCardData);
					}, Values.n_lockExpired, currentCardData.cardDataObjectId);
				}
			}
		
			
		}
	}

	/// <summary>
	/// Sets the static ids read by OpenCardDetail and opens the first such component in the scene;
	/// does nothing if there is none.
	/// </summary>
	public void OpenCard(CardData cardData){
		


		OpenCardDetail.cardDataObjectID = cardData.cardDataObjectId;
		OpenCardDetail.cardMetaObjectID = cardData.cardMeta.objectID;

		OpenCardDetail ocd = FindObjectOfType(typeof(OpenCardDetail)) as OpenCardDetail;
		
		if(ocd != null){
			ocd.OpenCardDetailPanel();
		}
	}

	public void EnableDisableAutoRotate(bool enable){
		canRotateFeatures = enable;
	}



	/// <summary>
	/// Badge count is the number of daily quests whose progress has reached amountCompleted, plus
	/// one if the daily reward is claimable. dailyQuestProgress is indexed alongside dailyQuestMeta
	/// and needs at least as many entries.
	/// </summary>
	public void CheckDailyQuest(){

		int count = 0;
		for(int i = 0 ; i < player.dailyQuestMeta.Count ; i ++){
			if(player.dailyQuestProgress[i] >= player.dailyQuestMeta[i].amountCompleted){
				count ++;
			}
		}

		if(CanClaimDaily()){
			count ++;
		}

		if(count > 0){
			dailyQuestNoti.SetActive(true);
			dailyQuestNoti.GetComponentInChildren<Text>().text = count.ToString();
		}
		else{
			dailyQuestNoti.SetActive(false);
		}
	}

	public void OpenDailyQuest(){
		GameObject dailyQuestPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/DailyQuest/DailyQuestPanel"));
		
		dailyQuestPanel.transform.SetParent (mainPanel.transform, false);
		
		DailyQuestManager dailyQuestManager = dailyQuestPanel.GetComponent<DailyQuestManager> ();
		
		dailyQuestManager.Init (player.dailyQuestMeta, player.dailyQuestProgress, false);
	}

	/// <summary>
	/// Opens the daily-quest panel on its own only outside tutorials, with no blocker and the quest
	/// tutorial done. The first time it opens at once; after that only when dailyQuestWindowTimer
	/// hours have passed since the stored time (a value of 12 means 43200 s). Server time is stored
	/// in round-trip "O" format.
	/// </summary>
	public void OpenDailyQuestWindowAutomatically(){
		if(player.getTutorialState() == player.t_off && !blocker.activeInHierarchy && player.questTutDone){

			if(!PlayerPrefs.HasKey("TimeSaved")){
				OpenDailyQuest();
				PlayerPrefs.SetString("TimeSaved", ServerData.Instance.GetCurrentServerTime().ToString("O"));
			}else{
				DateTime prevDateTime = DateTime.Parse( PlayerPrefs.GetString("TimeSaved"));
				var diff = ServerData.Instance.GetCurrentServerTime().Subtract(prevDateTime);
				
				var elapsedTillLastDaySeconds = diff.TotalSeconds;
				
				if(elapsedTillLastDaySeconds >= (Values.dailyQuestWindowTimer*3600f)){
					OpenDailyQuest();
					PlayerPrefs.SetString("TimeSaved", ServerData.Instance.GetCurrentServerTime().ToString("O"));
				}
				
			}
			
		}
	}

	//##############################################################
	//								FEATURED CARD
	//##############################################################
	public void RemoveFeaturedCardUsingPackId(string packId)
	{
		Debug.Log("PACK ID: " + packId);
		// Every child of the carousel must carry a FeaturedCard. They are gathered into a list
		// first, then those matching the pack and limited to one per user are marked bought,
		// removed from the shared features list and reset.
		List<FeaturedCard> cardsToBeRemoved = new List<FeaturedCard> ();

		foreach (Transform child in featuredCardMainPanel.transform) {
			FeaturedCard featuredCard = child.GetComponent<FeaturedCard>();

			cardsToBeRemoved.Add(featuredCard);
		}

		string otherfpurchased = string.Empty;
		
		foreach(FeaturedCard card in cardsToBeRemoved){

			if(card.featuredPackId == packId && card.featuredMeta.limitOnePerUser){

				ServerData.Instance.my_player.starterPackBought.Add(packId);
	
				ServerData.Instance.featuresList.Remove(card.featuredMeta);
			
				card.ResetFeaturedCard();
			}
		}
		
	}

	//################################################################
	//			FAQ PANEL
	//################################################################

	
	public void OpenFAQ ()
	{
		
		// Disabled here and re-enabled by ShowError on failure. On first use the help page is
		// loaded from the server behind a loading indicator; later uses open the window directly.
		helpButton.interactable = false;
		
		if (server.helpPage == null)
		{
            Util.showLoading(mainPanel.gameObject.GetComponent<Canvas>());

            server.LoadHelpPage(delegate ()
            {
                OpenFAQWindow(true);
            }, delegate ()
            {
                ShowError();
            });
			
		}
		else
		{
			
			OpenFAQWindow(false);
		}
		
		
	}
	
	/// <summary>
	/// The flag is false when no loading indicator was shown, so there is nothing to hide.
	/// </summary>
	private void OpenFAQWindow(bool canHideLoading = true)
	{
		if(canHideLoading)
        	Util.hideLoading(mainPanel.gameObject.GetComponent<Canvas>());
		
		GameObject faqPanel = (GameObject)Instantiate (Resources.Load ("Prefabs/HomeScreen/FAQ Panel"));
		
		faqPanel.transform.SetParent (mainPanel.gameObject.transform, false);
		
		faqPanel.GetComponent<FAQManager>().Init(server.helpPage.homeScreenFAQList);
	}

	private void ShowError(){



		// The help button is re-enabled here on failure. On success the FAQ's close re-enables it
		// through the HelpButton the button carries.
		helpButton.interactable = true;
        Util.hideLoading(mainPanel.gameObject.GetComponent<Canvas>());
		
		// The retry message is shown only if an object named "TopBar_Canvas" exists.
		if(GameObject.Find("TopBar_Canvas")){
			GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().InitMessage("PLEASE TRY AGAIN", false);
		}
	}

	//###################################################
	//				LOADING THINGY THAT CAN BE TRIGGERED
	//###################################################

	public void ShowLoading(){
		// The render-mode switch also makes CanClaimDaily return false while the window is shown;
		// HideLoading restores overlay mode.
		if(loadingWindow){
			loadingWindow.SetActive(true);
			mainPanel.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
		}
	}

	public void HideLoading(){
		if(loadingWindow){
			loadingWindow.SetActive(false);
			mainPanel.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
		}
	}

	public void UpdateBuildNumber(){
		// Appends the first character of the backend service name to the build label; Substring
		// throws on an empty string, which Start checks for first.
		buildNumberText.text += server.backendService.Substring(0,1);
	}







}
