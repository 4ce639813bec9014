/*
 * Shows an animated end-of-round rewards window: it credits silver, gold and XP to the player,
 * then drops the window into view and counts the amounts up on screen. Callers run one of the init
 * overloads, and setQuestResults if needed, which settles the player's data and sets the state to
 * s_drop. Update then moves through states in order: drop, top bar fade, an optional level-up
 * animation, silver count, gold count, XP, optional card reveal, and done. From done,
 * CloseRewardsWindow or a replay tap raises the window, and s_end routes to the next scene, runs
 * callbacks and destroys the object. setState fires the one-time entry effects for each state, and
 * the state field is read every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class RewardsPF : MonoBehaviour {


	public CardObj rewardCard;
	
	public ParticleSortingFix cardParticlesTop, cardParticleBottom;
	public TextMesh silverAmt, goldAmt, congratsText;
	public SpriteRenderer cardGlare;
	public SpriteRenderer blackFade;
	public GameObject replayBtn;
	public Transform windowSilver, windowGold;

	public GameObject bMessageButton;
	public GameObject nextButton, speedUpButton, myCardButton;
	public GameObject[] starObjs;

	public GenericMsgScr genericMessage;
	public arrowBounce tutorialArrow;
	public BoxCollider2D cardObjCollider;

	public AudioClip a_silverReward;
	public string bragMessage;

	BackButton backBtn;
	TopBar_Canvas topBarScr;
	LevelUp levelUpScr;
	
	float rotate;

	ParticleSortingFix particleSmoke;

	PlayerData player;
	ServerData srvr;

	RaycastHit hit;

	/// <summary>
	/// State codes read by Update. state is never given a starting value, so it starts at 0, which
	/// equals s_wait. s_drop is -1, so any state set by init is not mistaken for s_wait.
	/// </summary>
	int state, s_wait, s_drop = -1, s_currencyGold = 1, s_currencySilver = 2, s_topBar = 3, s_cardAppear = 4, s_done = 5, 
		s_xpEarned = 7, s_raiseWindow = 8, s_end = 9, s_leveledUpAnimation = 10;
	/// <summary>
	/// Distance in front of the camera at which the window sits. Starter passes it to
	/// ScreenToWorldPoint and adds it to the camera's z.
	/// </summary>
	int viewZ = 18; 
	/// <summary>
	/// speed is recomputed from overallSpeed and deltaTime in the moving states. accelleratorInit
	/// is only its reset value in setState and Starter.
	/// </summary>
	float speed, accelleratorInit = .01f, accelleration = 1.01f;

	Vector3 centerPos, backBtnTarget, exitPos;
	/// <summary>
	/// Target local scale and positions that the silver and gold windows shrink and slide to while
	/// the card appears.
	/// </summary>
	Vector3 coinScale = new Vector3(.18f,.18f,.15f);
	Vector3 coinPosSilver = new Vector3(4.1f, .32f, 0f), coinPosGold = new Vector3(-4.1f, .32f, 0f);
	
	/// <summary>
	/// Totals to reach (final*) and the values shown so far (cur*), which Update counts up one
	/// frame at a time.
	/// </summary>
	int finalSilver, finalGold, curSilver, curGold, finalXP, subState;
	float alpha = 0;

	/// <summary>
	/// playSoundOnce makes the silver sound start on the first counting frame only, and it is set
	/// to true again when the drop finishes.
	/// </summary>
	bool showUserBar = false, playSoundOnce = true;
	/// <summary>
	/// rotateAmt is the reward card's current Y angle while it spins in s_done. It runs from -90 to
	/// 90 because of the flip at 90.
	/// </summary>
	float userBarHeight = 1.8f, rotateAmt = 0;
	bool leveledUp = false, userWon;

	int stars = 0;
	public float overallSpeed = 30f;
	public int currencyCountSpeed = 1;
	public int goldCountSpeed = 1;
	public float cardRotateSpeed = 100;
	public float starsSpeed = 2;
	Action replayFunction, playAgainFunction, nextFunction;
	bool replayPressed = false, isPVP = false, runOnce = false;

	float timer;

	public string combatMessage;
	public static bool isRewardScreenLoaded;

	/// <summary>
	/// Filled in order from server messages of type 3 by BuildDefeatMessages and holds six entries.
	/// </summary>
	string[] defeatMessages = new string[6]; //for reward in Battle

	/// <summary>
	/// PlayerPrefs key. Once it exists, CanShowRating returns false, and ratingRateCallback creates
	/// it.
	/// </summary>
	string rateString = "AlreadyRated";

	bool runAnimOnce = true;

	public bool canUpdatePVPHistory = true;

	public bool selectMessageShown;
	public bool isStore;

	public GameObject facebookButton;
	public GameObject twitterButton;

	public GameObject popUpMessage;

	bool ratingDialogOpened;

	GameSound sounds;

	GenericMsgScr ratingMsgScr;

	int questTutorial = 0;
	bool stopMessage = false;

	string tutorialText1 = "Congratulations! You won. A card has been given to you as a reward. You can tap on it to see more details";
	string tutorialText2 = "here you can see all the stats and description of your card";
	string tutorialText3 = "now let's move this card into your deck so you can be ready for a card battle. Tap on MY CARDS";
	string tutorialText4 = "hint: to use this card in battle, hit MY CARDS to drag it into your deck";

	/// <summary>
	/// Unity calls Start on the first frame after activation, which can be after init has already
	/// run. An init call has moved state to s_drop, so the check below then leaves the flag that
	/// Starter set untouched.
	/// </summary>
	void Start()
	{	
		if(GameObject.Find("soundObj") != null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
		if(state == s_wait)
			isRewardScreenLoaded = false;

		// The current field value is the fallback when the key is not stored.
		questTutorial = PlayerPrefs.GetInt("questTutorial", questTutorial);
	}

	/// <summary>
	/// Opens the two-button rating prompt at most once for this window. ratingDialogOpened blocks
	/// repeats, and clearing leveledUp also makes CanShowRating return false afterward.
	/// </summary>
	public void handleShowRatingDialog()
	{
		if(!ratingDialogOpened)
		{
			GameObject ratingMessageObject = Instantiate(Resources.Load("Prefabs/Utilities/2BtnGenericMessage")) as GameObject;	
			
			// The prompt sits at z -8 in the battle scene and at z 0 elsewhere. The memory scene
			// also scales it up.
			if(Application.loadedLevelName == Values.scenes[Values.scn_battle])
			{
				ratingMessageObject.transform.position = new Vector3(0,0,-8);
			}
			else
			{
				ratingMessageObject.transform.position = new Vector3(0,0,0);
			}



			if(Application.loadedLevelName == Values.scenes[Values.scn_memory])
			{
				ratingMessageObject.transform.localScale = new Vector3(2.3f,2.3f,2.3f);
			}
			ratingMsgScr = ratingMessageObject.GetComponent<GenericMsgScr>();

			ratingMsgScr.init(Values.rateMessage, "Later", "Rate", ratingCancelCallback, ratingRateCallback);	
		
			// The reward card stops taking taps while the prompt is open.
			if(cardObjCollider.enabled)
				cardObjCollider.enabled = false;

			ratingDialogOpened = true;
			leveledUp = false;
		}
	}

	void ratingCancelCallback()
	{
		//I dont need to rate the game... 
		Debug.Log("ratingCancelCallback");
		// Clearing leveledUp keeps CanShowRating false for the rest of this window's life.
		leveledUp = false;
	}

	void ratingRateCallback()
	{
		Debug.Log("ratingRateCallback");
		// Stores the flag that CanShowRating checks, so the player is not asked again.
		PlayerPrefs.SetInt(rateString, 1);

		Application.OpenURL("market://details?id=com.example.cardgame");
	}

	/// <summary>
	/// Sets up the scene for the drop and runs at the end of init, after the amounts and
	/// showUserBar are stored. It places the window just above the top of the screen, which is its
	/// exit position. It records a center target, creates the top bar and the smoke particles, and
	/// marks the screen as loaded.
	/// </summary>
	void Starter () {
		isRewardScreenLoaded = false;
		bMessageButton.SetActive(false);
		hit = new RaycastHit();
		// With the user bar shown, the back button's lowered position is recorded and a
		// transparent top bar is created. Update later fades that bar in.
		if(showUserBar){
			GameObject backBtnObj = GameObject.Find("backBtn");
			if(backBtnObj != null){
				backBtn = backBtnObj.GetComponent<BackButton>();
				backBtnTarget = Util.AssignVecY(backBtn.transform.position, backBtn.transform.position.y-userBarHeight);
			}

			// The name is set so that setState can find this bar again with
			// GameObject.Find("TopBar_Canvas").
			topBarScr = ((GameObject)Instantiate(Resources.Load("Prefabs/TopBar/TopBar_Canvas"))).GetComponent<TopBar_Canvas>();
			topBarScr.name = "TopBar_Canvas";
			topBarScr.panel.GetComponent<CanvasGroup>().alpha = 0f;
			topBarScr.panel.sprite = null;
			topBarScr.rewardsUp = true;

			if(Util.backButtonCurrentScene == Values.scenes[Values.scn_memory])
			{
				transform.localScale = new Vector3(1.69f,1.69f,1.48f);
			}

		}else{
			// Without the bar, the centering offset uses 1.6 instead of 1.8.
			userBarHeight = 1.6f;
		}
		float cameraZ = viewZ+Camera.main.transform.position.z;
		// The window stops half the bar height below the middle. For example, 1.8 gives y -0.9 and
		// 1.6 gives y -0.8.
		centerPos = new Vector3(0, -userBarHeight/2, cameraZ);
		rewardCard.pushToCustomLayer(Util.l_rewardsObjects);
		rewardCard.setAlpha(0);
		// World point of the top-right screen corner at viewZ depth. Adding half the window's
		// renderer height puts its lower edge on the top of the screen.
		Vector3 myScreenInWorld = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, viewZ));
		transform.position = Util.AssignVecY(transform.position, myScreenInWorld.y + GetComponent<Renderer>().bounds.size.y/2);
		transform.position = Util.AssignVecZ(transform.position, cameraZ);

		Debug.Log("myScreenInWorld.y"+myScreenInWorld.y);
		speed = accelleratorInit;

		particleSmoke = ((GameObject)Instantiate(Resources.Load("Prefabs/ParticleSmokeReward"))).GetComponent<ParticleSortingFix>();
		particleSmoke.GetComponent<ParticleSystem>().enableEmission = false;
		particleSmoke.setLayer(Util.layersArray[Util.l_rewardsParticles],0);
		particleSmoke.selfDestruct = false;
		cardParticlesTop.selfDestruct = false;
		cardParticleBottom.selfDestruct = false;

		cardGlare.color = Color.clear;

		// The raise state moves back to this spot before s_end runs.
		exitPos = transform.position;

		isRewardScreenLoaded = true;

		//defeat messages
		BuildDefeatMessages();
	}

	void BuildDefeatMessages()
	{
		int index = 0;
		foreach(battleMessage bm in srvr.battleMessages)
		{
			// Only type 3 messages are copied, packed from index 0 in server order.
			if(bm.type == 3) //defeat
			{
				defeatMessages[index] = bm.message;
				index++;
			}
		}
	}

	/// <summary>
	/// Runs the normal init with no card id, so CreateRewardCard is skipped. It then puts the
	/// stolen card on the existing reward card object and loads the image for the card's stage,
	/// where stage 1 maps to index 0.
	/// </summary>
	public void initStealing(int silverAmout, int goldAmt, int xpAmt, bool showUserBar, CardData stealingCard, int stars)
	{
		init (silverAmout, goldAmt, xpAmt, showUserBar, null, stars);

		if(stealingCard != null)
		{
			// The stolen card data goes through the server data's swap call before the reward card
			// is built from it.
			srvr.SwapCardData(stealingCard);

			Transform trans = rewardCard.transform;

			rewardCard.init(stealingCard);

		}
		
		if(stealingCard != null){
			rewardCard.cardMeta = srvr.cardsMetaList[stealingCard.cardMetaId];
			rewardCard.cardMeta.loadImageToSprite(rewardCard.GetComponent<SpriteRenderer>(), null, stealingCard.stage-1, null);
		}else{
			rewardCard.cardMeta = null;
		}
	}

	/// <summary>
	/// A negative stars value leaves this.stars unchanged, which is 0 unless setQuestResults set it
	/// earlier.
	/// </summary>
	public void init(int silverAmout, int goldAmt, int xpAmt, bool showUserBar, string cardMetaId, int stars)
	{
		isRewardScreenLoaded = false;
		init (silverAmout, goldAmt, xpAmt, showUserBar, cardMetaId);
		if(stars >= 0)
		{
			this.stars = stars;
		}
	}

	/// <summary>
	/// Applies every reward to the player and saves once before any animation starts. Gold includes
	/// any level-up bonus, so the counter shows the credited total. After saving, it sets counting
	/// speeds, hides the replay button, runs Starter and begins the drop 1.5 seconds later.
	/// </summary>
	public void init (int silverAmout, int goldAmt, int xpAmt, bool showUserBar, string cardMetaId = null)
	{
		gameObject.SetActive(true);
		srvr = ServerData.Instance;
		isRewardScreenLoaded = false;

		player = srvr.my_player;

		// XP is added first. Its level-up result controls the bonus gold, the refills and the
		// season unlock below.
		leveledUp = player.addXPAndCheckLevelup(xpAmt);

		if(leveledUp)
		{
			player.CheckAndUpdateDailyQuest(Values.dq_level,1);
			
			player.hasNewCollection = player.CheckNewCollections();

			string seasonString = "Season ";
			// Checks season numbers from 2 up to the season count minus the event offset. The
			// first one whose unlock level equals the new level is saved. For example, when level
			// matches season 3's value, "Season 3" is stored with the value 3.
			for (int i = 2; i <= srvr.seasonsDict.Count - srvr.eventSeasonCountOffset; i++) 
			{
				int seasonLevelUnlockIndex = Util.getSeasonLevelUnlockValue(i);
				if(player.level == seasonLevelUnlockIndex)
				{
					//Open Stage  1 for Season 2 etc. 
					//Open new stage based on the current season they're reaching
					seasonString+=i;
					Values.seasonString = seasonString;
					Debug.Log(Values.seasonString);

					PlayerPrefs.SetInt(Values.seasonString,i);
					break;
				}
			}

			// Achievements are reported only at exactly levels 10 and 20.
			if(player.level == 10)
			{
				GameCenterUtil.ReportAchievement(Values.ach_level10Android, 100);
			}
			if(player.level == 20)
			{
				GameCenterUtil.ReportAchievement(Values.ach_level20Android, 100);
			}
		}


		levelUpScr = GameObject.Find("levelUp").GetComponent<LevelUp>();

		bool found = false;
		// A level-up fills energy and blood points to their maximums. It adds the gold listed for
		// this exact level in levelUpIncentives, or the default level-up gold if no entry matches.
		if(leveledUp)
		{
			//if the player lvls up, full refill energy and BP
			ServerData.Instance.my_player.energy_current = ServerData.Instance.my_player.energy_max;
			ServerData.Instance.my_player.bloodPoints_current = ServerData.Instance.my_player.bloodPoints_max;
			foreach(KeyValuePair<int, LeveledUpIncentiveMeta> kvp in Values.levelUpIncentives)
			{
				if(ServerData.Instance.my_player.level == kvp.Key)
				{
					found = true;
					goldAmt+= kvp.Value.levelUpGold;
					break;
				}
			}

			if(!found)
			{
				goldAmt+=Values.levelUpGoldReward;
			}

		}

		// A card is built only for a non-empty id. Otherwise rewardCard.cardMeta stays as it is,
		// and later states skip the card reveal when it is null.
		if(!string.IsNullOrEmpty(cardMetaId))
		{
			CreateRewardCard(cardMetaId);
		}
		
		/*****************************ATTRIBUTES*******************************************/
		
		player.gold = player.gold + goldAmt;
		
		// Analytics are logged only for positive amounts, tagged with the scene the reward came
		// from.
		if(goldAmt > 0)
		{
			Dictionary<string,object> goldParams = new Dictionary<string,object>();

			//where did you accumulate the gold - battle, memory, etc
			string location = string.Empty;
			
			if(Application.loadedLevelName == Values.scenes[Values.scn_battle])
			{
				location = "battle";
			}
			else if(Application.loadedLevelName == Values.scenes[Values.scn_match3])
			{
				location = "match3";
			}
			else if(Application.loadedLevelName == Values.scenes[Values.scn_memory])
			{
				location = "memory";
			}
			else
			{
				location = "others";
			}
			
			goldParams.Add ("location",location);
			goldParams.Add("amount",goldAmt);
			
			Util.LogEvents(Values.al_goldEarned,goldParams);
		}
		
		
		player.silver = player.silver + silverAmout;
		
		if(silverAmout > 0)
		{
			Dictionary<string,object> silverParams = new Dictionary<string,object>();
			
			//where did you accumulate the silver - battle, memory, etc
			string location = string.Empty;
			
			if(Application.loadedLevelName == Values.scenes[Values.scn_battle])
			{
				location = "battle";
			}
			else if(Application.loadedLevelName == Values.scenes[Values.scn_match3])
			{
				location = "match3";
			}
			else if(Application.loadedLevelName == Values.scenes[Values.scn_memory])
			{
				location = "memory";
			}
			else
			{
				location = "others";
			}
			
			silverParams.Add ("location",location);
			silverParams.Add("amount",silverAmout);
			
			Util.LogEvents(Values.al_silverEarned,silverParams);
		}
		
		player.savePlayer();

		// Counting speed is one hundredth of the total, at least 1 per frame. For example, 250
		// silver counts by 2 and takes 125 frames, while 50 silver counts by 1 and takes 50
		// frames.
		finalSilver = silverAmout;
		currencyCountSpeed = finalSilver / 100;

		if(currencyCountSpeed < 1)
			currencyCountSpeed  = 1;

		finalGold = goldAmt;
		goldCountSpeed = finalGold / 100;

		if(goldCountSpeed <= 1)
			goldCountSpeed = 1;

		finalXP = xpAmt;
		this.showUserBar = showUserBar;

		//not yet but is capable to display it on init
		if(myCardButton != null)
		{
			myCardButton.GetComponent<BoxCollider2D>().enabled = false;
		}
		replayBtn.SetActive(false);
		// Starter needs showUserBar, which is set just above, and srvr, which is set at the top of
		// this method.
		Starter();
		timer = 1.5f;
		setState(s_drop);
	}

	/// <summary>
	/// Adds a card for the given meta id to the player and shows it. Type 3 metas get a new
	/// artifact card object that replaces the existing one and keeps its position, scale and
	/// parent.
	/// </summary>
	public void CreateRewardCard(string cardMetaId)
	{
		CardData cd = player.initPlayerCard(srvr.cardsMetaList[cardMetaId]);
		Transform trans = rewardCard.transform;

		if(cd.cardMeta.type == 3)
		{
			Destroy(rewardCard.gameObject);
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/artifactCardObj"));
			rewardCard = go.GetComponent<CardObj>();
			rewardCard.gameObject.transform.parent = this.transform;
			rewardCard.transform.position = trans.position;
			rewardCard.transform.localScale = trans.localScale;
		}

		rewardCard.init(cd);
		// The sprite is cleared before the image load. The XP state waits for the sprite to be
		// non-null before it reveals the card.
		rewardCard.GetComponent<SpriteRenderer>().sprite = null;

		if(cardMetaId != null){
			rewardCard.cardMeta = srvr.cardsMetaList[cardMetaId];
			rewardCard.cardMeta.loadImageToSprite(rewardCard.GetComponent<SpriteRenderer>(), null, 0, null);
		}else{
			rewardCard.cardMeta = null;
		}
	}

	public void SetState(int _state)
	{
		setState(_state);
	}

	/// <summary>
	/// Stores the round outcome and callbacks, and sets up the share, replay and message buttons
	/// for win or loss and PvP or not. It reads srvr, so init must have run first.
	/// </summary>
	public void setQuestResults(bool won, int stars, Action replayFunction, bool isPVP, Action playAgainFunction = null, Action nextFunction = null)
	{
		this.stars = stars;
		userWon = won;
		this.isPVP = isPVP;

		if(isPVP)
		{
			if(twitterButton != null)
				twitterButton.SetActive(true);
		}
		else
		{
			if(twitterButton != null)
				twitterButton.SetActive(false);
		}

		// On a PvP win, the Facebook button shows only for a logged-in player. Without it, the
		// Twitter button moves up to the Facebook button's Y.
		if(userWon) 
		{
			if(srvr.my_player.fb_loggedIn && isPVP)
			{
				this.facebookButton.SetActive(true);
			}
			else
			{
				if(twitterButton != null && isPVP)
				{
					twitterButton.transform.localPosition = new Vector3(twitterButton.transform.localPosition.x,this.facebookButton.transform.localPosition.y,twitterButton.transform.localPosition.z);
				}

				this.facebookButton.SetActive(false);
			}
			congratsText.text = "You Win";
		}
		else
		{
			if(twitterButton != null)
				twitterButton.SetActive(false);
			congratsText.text = "You Lose";
		}

		// The replay button is offered only outside PvP. In PvP, the win is recorded on the
		// opponent data and the message button is shown.
		if(!isPVP)
		{
			replayBtn.SetActive(true);
		}
		else
		{
			srvr.pvpServerData.pvpOpponentData.attackerWon = userWon;
			bMessageButton.SetActive(true);
			selectMessageShown = false;
		}
		this.replayFunction = replayFunction;
		this.playAgainFunction = playAgainFunction;
		this.nextFunction = nextFunction;
	}
	
	/// <summary>
	/// Runs one branch per frame for the current state. Moving states finish when
	/// Vector3.MoveTowards lands exactly on its target, which it does once the remaining distance
	/// is below the step.
	/// </summary>
	void Update()
	{
		// The animation prefab is made once per entry. This state is left only through
		// PrepareToDropWindow or SetState.
		if(state == s_leveledUpAnimation)
		{
			if(runAnimOnce)
			{
				PlayLeveledUpAnimation();
				runAnimOnce = false;
			}
		}
		else if(state == s_drop){

			// Waits 1.5 seconds (the timer set by init) and then drops at overallSpeed world units
			// per second.
			timer-=Time.deltaTime;

			if(timer <= 0f)
			{

				speed = overallSpeed*Time.deltaTime;
				transform.position = Vector3.MoveTowards(transform.position,centerPos,speed);
				if(showUserBar && backBtn != null)backBtn.gameObject.SetActive(false);
			
				if(transform.position == centerPos)
				{
					particleSmoke.transform.position = rewardCard.transform.position;
				
					// The star coroutine starts together with the top bar fade.
					setState(s_topBar);
					StartCoroutine(AnimateStars());
					playSoundOnce = true;
				}
			}


		}
		else if(state == s_topBar)
		{
		
			// Adds 0.03 alpha per frame, so the bar is fully shown after 34 frames and then
			// clamped to 1. The bar step is skipped without the user bar.
			if(showUserBar){
				if(alpha < 1){
					alpha+= .03f;
				}
				topBarScr.gameObject.SetActive(true);
				topBarScr.panel.GetComponent<CanvasGroup>().alpha = alpha;
				if(alpha >= 1){
					alpha = 1;
				
					if(leveledUp) {
						PrepareForLevelUpAnimation();
					}
					else{
						setState(s_currencySilver);
					}
				
				}
			}
			else
			{
				if(leveledUp) {
					PrepareForLevelUpAnimation();
				}
				else{
					setState(s_currencySilver);
				}
			}
		}
		else if(state == s_currencySilver){
			// A zero silver total skips straight to gold without sound or enabling My Cards.
			if(finalSilver <= 0){
				setState(s_currencyGold);
			}
			else
			{
				if(curSilver < finalSilver){
					if(playSoundOnce)
					{
						playSoundOnce = false;
						if(sounds){
							sounds.PlaySilverRewardSound(true);
						}
					}
					// The count can pass the total, for example 98 plus 2 on a total of 99, so the
					// next check clamps it before display.
					curSilver+=currencyCountSpeed;
				}

				if(curSilver > finalSilver){
					curSilver = finalSilver;
				}
				silverAmt.text = ""+curSilver;
				// My Cards becomes tappable once silver has finished counting.
				if(curSilver >= finalSilver){
					setState(s_currencyGold);
					if(sounds){
						sounds.StopSilverSound();
					}
					if(myCardButton != null)
					{
						myCardButton.GetComponent<BoxCollider2D>().enabled = true;
					}
				}
			}
		}
		else if(state == s_currencyGold){
			// Gold counts the same way. When it finishes after a level-up, the level-up screen is
			// told to show its glare.
			if(finalGold <= 0){
				setState(s_xpEarned);
				if(leveledUp)
				{
					levelUpScr.SetState(LevelUp.s_showGlare);
				}
			}
			else
			{
				if(curGold < finalGold)
				{
					curGold+=goldCountSpeed;
				}
				if(curGold >= finalGold){
					curGold = finalGold;
					setState(s_xpEarned);
					if(leveledUp)
					{
						levelUpScr.SetState(LevelUp.s_showGlare);
					}
				}

				goldAmt.text = ""+curGold;
			}
		}
		else if(state == s_xpEarned){
			// Runs every frame until a card is revealed or skipped. With no card meta it goes to
			// done. Otherwise it waits for the level-up screen to finish, if there was a level-up,
			// and for the card's sprite to be set.
			if(match3TutotialActive())
			{
				nextButton.SetActive(false);
			}
			else
			{
				nextButton.SetActive(true);

			}
			speedUpButton.SetActive(false);
			// Lets the done state run its one-time setup when it is entered.
			runOnce = true;
			if(rewardCard.cardMeta == null)
			{
				setState(s_done);
			}
			else if(!leveledUp || levelUpScr.isComplete()){
				if(rewardCard.GetComponent<SpriteRenderer>().sprite != null)
				{
					if(sounds){
						sounds.PlayCardRewardSound();
					}
					setState(s_cardAppear);
				}
			}
		}
		else if(state == s_cardAppear){
			// Windows move at overallSpeed/30, which is 1 unit per second by default. The card and
			// glare fade in at 0.01 alpha per frame, taking 100 frames.
			speed = overallSpeed/30f * Time.deltaTime;
			windowSilver.localPosition = Vector3.MoveTowards(windowSilver.localPosition,coinPosSilver,speed);
			windowSilver.localScale = Vector3.MoveTowards(windowSilver.localScale,coinScale,speed);

			windowGold.localPosition = Vector3.MoveTowards(windowGold.localPosition,coinPosGold,speed);
			windowGold.localScale = Vector3.MoveTowards(windowGold.localScale,coinScale,speed);
			speed*=accelleration;
			if(alpha< 1){
				RotateCardGlare();
				alpha+=.01f;
				rewardCard.setAlpha(alpha);
				AlphaCardGlare(alpha);
			}
			else if(windowSilver.localPosition == coinPosSilver){
				setState(s_done);
				cardObjCollider.enabled = true;
				if(myCardButton != null)
				{
					myCardButton.GetComponent<BoxCollider2D>().enabled = true;
				}
			}
		}
		else if(state == s_done)
		{
			// One-time setup: buttons, tutorial hints, the loss streak and store offers. Card
			// spinning and replay handling then run every frame.
			if(runOnce){
				EnableDisableButtons(true);
				if(match3TutotialActive() && rewardCard.GetComponent<SpriteRenderer>().sprite != null && userWon)
				{
					ShowRewardCardTutorial();
					nextButton.SetActive(false);
				}


				if(Application.loadedLevelName == Values.scenes[Values.scn_memory])
				{
					GameboardController gc = FindObjectOfType(typeof(GameboardController)) as GameboardController;
					if(gc != null)
					{
						if(gc.isTutorialMode && rewardCard != null && rewardCard.GetComponent<CardObj>().freeze != null)
						{
							ShowMemoryGameHint();
						}
					}
				}

				// In the store tutorial, My Cards is locked and the arrow points down at the Next
				// button.
				if(srvr.my_player.getTutorialState() == srvr.my_player.t_store) 
				{
					if(tutorialArrow != null)
					{
						RewardMyCardButton mycard = gameObject.GetComponentInChildren<RewardMyCardButton>();
						mycard.gameObject.GetComponent<BoxCollider2D>().enabled = false;
						tutorialArrow.gameObject.SetActive(true);
						tutorialArrow.transform.localEulerAngles = new Vector3(0,0,-90f);
						tutorialArrow.transform.localScale = Vector3.one;
						tutorialArrow.arrowPointingTo = arrowDirection.down;
						Vector3 tutPos = nextButton.transform.localPosition;
						tutPos.y += .5f;
						tutorialArrow.setPositon(tutPos);
					}
				}

				// A win resets the PvP loss streak in PvP and in non-PvP battle-scene rounds.
				if(userWon && isPVP)
				{
					player.pvpLossCount = 0;
				}

				if(userWon && !isPVP && Application.loadedLevelName == Values.scenes[Values.scn_battle])
				{
					player.pvpLossCount = 0;
				}

				// A second straight PvP loss resets the streak and offers one of two store packs.
				// Random.Range(0,2) on ints gives 0 or 1 with equal chance.
				if(!userWon && isPVP)
				{
					player.pvpLossCount++;
					if(player.pvpLossCount >= 2)
					{
						player.pvpLossCount = 0;
						if(topBarScr)
						{
							int randNum = UnityEngine.Random.Range(0,2);
							if(randNum < 1)
							{
								topBarScr.LoadStoreMessage(storePackType.hidden);
							}
							else
							{
								topBarScr.LoadStoreMessage(storePackType.cardpack);
							}
						}
					}
				}
				else if(!userWon && !isPVP && Application.loadedLevelName == Values.scenes[Values.scn_battle])
				{
					// Battle-scene non-PvP losses keep their own streak, and on the second loss
					// Random.Range(0,3) picks 0, 1 or 2 for three offers.
					player.pveLossCount++;
					if(player.pveLossCount >= 2)
					{
						player.pveLossCount = 0;
						if(topBarScr)
						{
							int randNum = UnityEngine.Random.Range(0,3);
							if(randNum == 0)
							{
								topBarScr.LoadStoreMessage(storePackType.hidden);
							}
							else if(randNum == 1)
							{
								topBarScr.LoadStoreMessage(storePackType.cardpack);
							}
							else
							{
								topBarScr.LoadStoreMessage(storePackType.powerUp);
							}
						}
					}
				}

				runOnce = false;
			}


			// At cardRotateSpeed 100, the card turns from 0 to 90 in 0.9 seconds, flips faces and
			// jumps to -90. Each later 180-degree half turn takes 1.8 seconds and shows the other
			// side.
			if(rewardCard.cardMeta != null)
			{
				RotateCardGlare();
				rotateAmt+=cardRotateSpeed*Time.deltaTime;
				if(rotateAmt>=90){
					rewardCard.flipSides();
					rotateAmt-= 180;
				}
				rewardCard.transform.localEulerAngles = new Vector3(0,rotateAmt,0);
			}

			handleButtonPress();
		}
		else if(state == s_raiseWindow){


			// The window goes back up to exitPos. With the user bar, the bar fades out as 1 minus
			// alpha at 0.03 per frame.
			speed = overallSpeed*Time.deltaTime;
			transform.position = Vector3.MoveTowards(transform.position,exitPos,speed);
			
			if(showUserBar)
			{
			
				if(alpha< 1){
					alpha+= .03f;
					topBarScr.panel.GetComponent<CanvasGroup>().alpha = 1-alpha;
				}
				else if(topBarScr.gameObject.activeSelf){
					topBarScr.gameObject.SetActive(true);
				}
			}
			if(transform.position == exitPos)
			{
				setState(s_end);
				isRewardScreenLoaded = false;
			}
		}
		else if(state == s_end)
		{
			// Cleanup and routing run in the single frame this state is reached, and the object is
			// destroyed at the end.
			isRewardScreenLoaded = false;
			if(showUserBar)
			{
				topBarScr.rewardsUp = false;
			}

			if(backBtn != null)backBtn.gameObject.SetActive(true);

			if(Application.loadedLevelName == Values.scenes[Values.scn_battle] || Application.loadedLevelName == Values.scenes[Values.scn_match3]
			   || Application.loadedLevelName == Values.scenes[Values.scn_memory])
			{
				// Game scenes go to the home screen during the PvP-attacked or store tutorial
				// modes, and otherwise follow the back-button logic.
				if(player.tutorialMode == player.t_pvpAttacked || player.tutorialMode == player.t_store)
				{
					Util.loadScene(Values.scenes[Values.scn_homeScreen]);
				}
				else
					BackButton.backButtonLogic();
			}
			else if(Application.loadedLevelName == Values.scenes[Values.scn_wheelOfFortune] && !player.cardStealingTutDone)
			{
				BackButton.backButtonLogic();
			}

			// When the rating prompt is allowed, it is shown and replayFunction is still called.
			if(replayPressed)
			{
				// replayPressed is set only by the replay branch of handleButtonPress, after
				// energy has been taken.
				if(CanShowRating())
				{
					handleShowRatingDialog();
				}
				replayFunction();
			}

			if(Application.loadedLevelName == Values.scenes[Values.scn_homeScreen])
			{
				GameObject canvasobject = GameObject.Find("Canvas");
				if(canvasobject != null)
				{
					canvasobject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
				}
			}

			// The object is destroyed in the same frame, so no state follows s_end.
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Runs the entry effects for a state and then stores it. The top bar counters animate in step
	/// with the matching window stage.
	/// </summary>
	void setState(int newState){
		Util.logD("newState="+newState);
		if(newState == s_currencySilver){
			if(showUserBar){
				topBarScr.ChangeSilver();
			}
		}
		else if(newState == s_currencyGold){
			if(showUserBar){
				topBarScr.ChangeGold();
			}
		}
		else if(newState == s_xpEarned){
			if(showUserBar){
				topBarScr.ChangeXP();
			}
		}
		else if(newState ==s_cardAppear){
			// Alpha goes back to 0 so the card fades in from transparent. The card flips here, and
			// the spin in s_done flips it again at each 90-degree crossing.
			alpha = 0;
			particleSmoke.GetComponent<ParticleSystem>().enableEmission = true;
			particleSmoke.GetComponent<ParticleSystem>().Play();
			if(rewardCard.cardMeta != null)
			{
				rewardCard.flipSides();
			}
			speed = accelleratorInit;
			// When the player holds more cards than their inventory slots and the user bar is
			// shown, the card-limit window opens. The top bar is found by name if the field is
			// empty.
			if(player.GetCardTotal() > ServerData.Instance.my_player.inventorySlot && showUserBar)
			{
				if(topBarScr || (topBarScr = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>())!=null)
				{
					topBarScr.cardMaxWindow.init();
				}
			}

		}
		else if(newState == s_done){
			// The card particles play only when there is a card.
			if(rewardCard.cardMeta != null)
			{
				cardParticlesTop.GetComponent<ParticleSystem>().Play();
				cardParticleBottom.GetComponent<ParticleSystem>().Play();
			}
		}
		else if(newState == s_raiseWindow){
			alpha = 0;
			speed = accelleratorInit;
		}

		state = newState;
	}

	/// <summary>
	/// True in the match-3 scene until the quest tutorial is done. It hides Next and triggers the
	/// reward-card tutorial.
	/// </summary>
	bool match3TutotialActive()
	{
		return  Application.loadedLevelName == Values.scenes[Values.scn_match3] && !srvr.my_player.questTutDone;
	}

	/// <summary>
	/// Starts the exit by moving to s_raiseWindow, then runs scene-specific cleanup. In battle this
	/// includes the PvP history update and notification. nextFunction runs last, in the same call.
	/// </summary>
	public void CloseRewardsWindow()
	{
		if(sounds){
			sounds.PlayCardDetailSound();
		}

		setState(s_raiseWindow);
		if(Application.loadedLevelName == Values.scenes[Values.scn_cardCollection])
		{
			CardCollectionsManager cardCollect = FindObjectOfType(typeof(CardCollectionsManager)) as CardCollectionsManager;
			if(cardCollect != null)
			{
				cardCollect.blocker.SetActive(false);
			}
		}
		else if(Application.loadedLevelName == Values.scenes[Values.scn_homeScreen])
		{
			HomeScreenManager hmCanvas = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
			if(hmCanvas != null)
			{
				hmCanvas.mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

				if(hmCanvas.playerTourAwards.Count > 0)
				{
					hmCanvas.HandleGettingAwards(hmCanvas.playerTourAwards[0]);
				}

				hmCanvas.RemoveBlocker();
			}
		}
		else if(Application.loadedLevelName == Values.scenes[Values.scn_battle])
		{
			OnNextButtonPressed();
		}

		if(nextFunction != null)
		{
			nextFunction();
		}
	}

	/// <summary>
	/// The glare is white, with alpha following the card's fade-in.
	/// </summary>
	void AlphaCardGlare(float a){
		cardGlare.color = new Color(1f,1f,1f,a);
	}

	/// <summary>
	/// Turns the glare by one degree per frame, so its speed depends on frame rate.
	/// </summary>
	void RotateCardGlare()
	{
		rotate++;
		cardGlare.transform.localEulerAngles = new Vector3(0, 0, (rotate));
	}

	/// <summary>
	/// Handles taps in the done state. Only colliders tagged "replay" react, found through
	/// Util.checkForHit with 40.
	/// </summary>
	void handleButtonPress()
	{

		if(Util.handleTouch())
		{
			if(Util.checkForHit(out hit, 40)){
				if(hit.collider.tag == "replay"){

					if(sounds){
						sounds.PlayButtonSound();
					}

					// Replay runs only for non-PvP rounds with the user bar and enough energy for
					// the current sub-location. It saves quest data, takes energy and raises the
					// window, and s_end then calls replayFunction.
					if(!isPVP && showUserBar && srvr.my_player.energy_current >= srvr.getCurSubLocation().xp_req)
					{
						srvr.my_player.saveOrCreatePlayerQuestDataOnStart(srvr.getCurSubLocation().questMapObjectId);

						srvr.my_player.SubtractEnergy(srvr.getCurSubLocation().xp_req);

						if(topBarScr != null)
						{
							// For example, with 50 max and a cost of 5, energy drops from 50 to
							// 45, and 45 plus 5 equals 50, so the countdown starts.
							topBarScr.ChangeEnergy();
							// The countdown starts when the deduction takes energy from full.
							if(srvr.my_player.energy_current + srvr.getCurSubLocation().xp_req == srvr.my_player.energy_max)
							{
								topBarScr.TriggerEnergyCountDown();
							}
						}
						replayPressed = true;
						setState(s_raiseWindow);
					}
					else
					{
						// Without enough energy, or in PvP, a special store offer is shown and
						// playAgainFunction is called if it was given.
						if(topBarScr != null)
						{
							topBarScr.LoadSpecialStoreMessage();
						}
						if(playAgainFunction != null)
						{
							playAgainFunction();
						}
					}
				}
			}
		}

	}
	
	/// <summary>
	/// Sends the fixed victory text with no brag prefix, after clearing the stored brag message.
	/// Stolen-card notes go to a non-NPC victim, and the chosen victim is then cleared.
	/// </summary>
	void SendDefaultMessage()
	{
		string message = srvr.my_player.username+"'s battle against "+srvr.pvpServerData.pvpOpponentData.targetName+" was victorious!";
		
		srvr.pvpServerData.pvpOpponentData.bragMessage = string.Empty;
		
		Debug.Log("SENDDEFAULTMESSAGE");
		if(srvr.my_player.chosenVictim != null)
		{
			//create stolen card notification here
			if(!srvr.my_player.chosenVictim.isNPC)
			{
				//message, card, cardmeta, player, opponent, win
				srvr.CreateNoti(srvr.my_player.chosenVictim.victimID, Values.n_stolenCard, message,
				                srvr.my_player.playerObjectId, srvr.my_player.username, !srvr.pvpServerData.pvpOpponentData.attackerWon,
				                srvr.my_player.chosenVictim.chosenCard.cardDataObjectId, srvr.my_player.chosenVictim.chosenCard.cardMetaId, string.Empty, string.Empty, 0);
			}
			
			srvr.my_player.chosenVictim = null;
		}
		else
		{
			// Without a stolen card, a battle note goes to the opponent unless it is an NPC.
			if(!srvr.pvpServerData.pvpOpponentData.isNPC)
			{
				//message, attacker , opponent, win
				srvr.CreateNoti(srvr.pvpServerData.pvpOpponentData.targetObjectId, Values.n_PVPBattle, message,
				                srvr.my_player.playerObjectId, srvr.my_player.username, !srvr.pvpServerData.pvpOpponentData.attackerWon, 
				                null, null, string.Empty, string.Empty, 0);
			}
		}
	}

	/// <summary>
	/// Shows up to three stars, one after another. Each scales from 1 down to 0.5 at starsSpeed per
	/// second, so 0.25 seconds each at 2. The holder is hidden when stars is 0 or less.
	/// </summary>
	IEnumerator AnimateStars()
	{
		int totalStars = stars;
		if(totalStars <= 0)
		{
			starObjs[0].transform.parent.gameObject.SetActive(false);
		}
		else
		{
			starObjs[0].transform.parent.gameObject.SetActive(true);
		}

		int curStar = 0;
		
		while(totalStars > 0)
		{
			GameObject star = starObjs[curStar];
			star.GetComponent<SpriteRenderer>().color = Color.white;
			star.transform.localScale = Vector3.one;
			
			while(star.transform.localScale.x > .5)
			{
				star.transform.localScale = Vector3.MoveTowards(star.transform.localScale, new Vector3(.5f,.5f,.5f), starsSpeed*Time.deltaTime);
				yield return null;
			}
			
			curStar++;
			// The loop ends after the third star, so stars = 5 animates only three.
			if(curStar > 2)
				break;
			totalStars--;
		}
	}

	/// <summary>
	/// Memory-tutorial hint for adding the card to the deck. It moves the message onto a higher
	/// sorting layer and puts the window on a lower layer.
	/// </summary>
	void ShowMemoryGameHint()
	{
		if(genericMessage != null)
		{
			genericMessage.init(tutorialText4); 
			genericMessage.transform.position = new Vector3(0, 2.41f, 0); 
			genericMessage.gameObject.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer7;
			foreach(Transform child in genericMessage.transform)
			{
				GetComponent<Renderer>().sortingLayerName = Util.sortingLayer7;
				foreach(Transform go in child.transform)
				{
					go.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer7;
				}
			}
		}
		GetComponent<SpriteRenderer>().sortingLayerName = Util.sortingLayer5;
	}

	/// <summary>
	/// Logs the tutorial event, then shows the first match-3 reward-card hint with all buttons
	/// disabled and the arrow visible.
	/// </summary>
	void ShowRewardCardTutorial()
	{
		Dictionary<string,object> hintParams = new Dictionary<string,object>();
		
		hintParams.Add ("Stage","Match3 Reward Card Tutorial");
		Util.LogEvents(Values.al_tutorialEvent,hintParams);

		if(genericMessage != null)
		{
			genericMessage.init(tutorialText1); 
			EnableDisableButtons(false);
			genericMessage.gameObject.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer7;
			foreach(Transform child in genericMessage.transform)
			{
				child.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer7;
				foreach(Transform go in child.transform)
				{
					go.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer7;
				}
			}

			if(tutorialArrow != null)
			{
				tutorialArrow.gameObject.SetActive(true);
				tutorialArrow.transform.localScale = new Vector3(1f,1f,1f);
			}
		}
		else
		{
			Debug.Log("NO GENERIC MESSAGE FOUND");
		}
	}

	/// <summary>
	/// Second tutorial step, run when card detail opens. It hides the arrow, starts any backup
	/// close button, and shows a message whose OK button calls NextTutorial.
	/// </summary>
	public void ShowOpenCardDetail()
	{
		if(tutorialArrow != null)
		{
			tutorialArrow.gameObject.SetActive(false);
		}

		GetCard cd = FindObjectOfType(typeof(GetCard)) as GetCard;
		if(cd!=null)
		{
			Debug.Log("FOUND CANVAS");
		}
		BackupCloseButton bcb = FindObjectOfType(typeof(BackupCloseButton)) as BackupCloseButton;
		if(bcb != null)
		{
			bcb.Init();
		}

		if(genericMessage != null)
		{
			genericMessage.init(tutorialText2, "OK", NextTutorial); 
			genericMessage.transform.position = new Vector3(0, -3.5f, 0); 
			genericMessage.gameObject.GetComponent<Renderer>().sortingLayerName = "BattleMessages";
			foreach(Transform child in genericMessage.transform)
			{
				child.GetComponent<Renderer>().sortingLayerName = "BattleMessages";
				foreach(Transform go in child.transform)
				{
					go.GetComponent<Renderer>().sortingLayerName = "BattleMessages";
				}
			}
		}
	}

	/// <summary>
	/// Ends the match-3 tutorial: it logs, re-enables buttons and marks the quest tutorial done.
	/// Unless pvpTutFirst is set, it locks My Cards, moves the tutorial to PvP-attacked and points
	/// at Next, then saves.
	/// </summary>
	public void ShowTapOnMyCard()
	{
		Dictionary<string,object> hintParams = new Dictionary<string,object>();
		
		hintParams.Add ("Stage","Match3 Tutorial Ended");
		Util.LogEvents(Values.al_tutorialEvent,hintParams);

		EnableDisableButtons(true);

		srvr.my_player.questTutDone = true;

		if(!srvr.my_player.pvpTutFirst)
		{
			myCardButton.GetComponent<BoxCollider2D>().enabled = false;
			srvr.my_player.setTutorialState(srvr.my_player.t_pvpAttacked);

			if(tutorialArrow != null)
			{
				tutorialArrow.gameObject.SetActive(true);
				tutorialArrow.transform.localEulerAngles = new Vector3(0,0,-90f);
				tutorialArrow.transform.localScale = Vector3.one;
				tutorialArrow.arrowPointingTo = arrowDirection.down;
				Vector3 tutPos = nextButton.transform.localPosition;
				tutPos.y += .5f;
				tutorialArrow.setPositon(tutPos);
			}
		}

		srvr.my_player.savePlayer();
	}

	/// <summary>
	/// Final step after OK: shows the card detail's own arrow if a GetCard is present.
	/// </summary>
	public void NextTutorial()
	{
		Debug.Log("Next Tut");
		GetCard cd = FindObjectOfType(typeof(GetCard)) as GetCard;
		if(cd!=null)
		{
			cd.tutorialArrow.SetActive(true);
		}
	}

	/// <summary>
	/// Turns the buttons on or off together. The replay collider is changed only when the replay
	/// button is active in the hierarchy.
	/// </summary>
	public void EnableDisableButtons(bool enable)
	{
		nextButton.SetActive(enable);
		
		if(replayBtn.activeInHierarchy)
			replayBtn.gameObject.GetComponent<BoxCollider>().enabled = enable;

		RewardMyCardButton mycard = gameObject.GetComponentInChildren<RewardMyCardButton>();
		if(mycard)
		{
			mycard.gameObject.GetComponent<BoxCollider2D>().enabled = enable;
		}
	}

	/// <summary>
	/// PvP only: updates history once, unless canUpdatePVPHistory is false, and then sends the
	/// opponent notification.
	/// </summary>
	public void OnNextButtonPressed()
	{
		if(isPVP)
		{
			//Update History First so the return value is right also
			if(canUpdatePVPHistory)
			{
				srvr.pvpServerData.UpdatePVPHistory(userWon);
				Debug.Log("UPDATING PVP HISTORY");

			}
			else
			{
				Debug.Log("PVP HISTORY ALREADY UPDATED");
			}
			
			
			CreateNotificationOnServer();
		}
	}

	/// <summary>
	/// Builds the notification text as the stored brag message followed by the victory line. It
	/// sends a stolen-card note when a victim was chosen, and otherwise a battle note, along with
	/// the opponent's card and level. The win flag sent is the negation of attackerWon.
	/// </summary>
	public void CreateNotificationOnServer()
	{
		string messageb4 = string.Empty;
		string message = string.Empty;
		if(!string.IsNullOrEmpty(srvr.pvpServerData.pvpOpponentData.bragMessage))
		{
			messageb4 = srvr.pvpServerData.pvpOpponentData.bragMessage;
		}
		
		message = srvr.my_player.username+"'s battle against "+srvr.pvpServerData.pvpOpponentData.targetName+" was victorious!";
		
		
		if(srvr.my_player.chosenVictim != null)
		{
			//create stolen card notification here
			Debug.Log("Create Stolen Card Notification");
			srvr.CreateNoti(srvr.my_player.chosenVictim.victimID,  Values.n_stolenCard, messageb4+message,
			                srvr.my_player.playerObjectId, srvr.my_player.username, !srvr.pvpServerData.pvpOpponentData.attackerWon,
			                srvr.my_player.chosenVictim.chosenCard.cardDataObjectId, srvr.my_player.chosenVictim.chosenCard.cardMetaId,
			                srvr.pvpServerData.pvpOpponentData.targetMetaId, srvr.pvpServerData.pvpOpponentData.targetPlayerCardId, srvr.pvpServerData.pvpOpponentData.targetLevel);
			
			// Clearing the victim keeps a later call from sending the stolen-card note again.
			srvr.my_player.chosenVictim = null;
		}
		else
		{
			//message, attacker , opponent, win
			srvr.CreateNoti(srvr.pvpServerData.pvpOpponentData.targetObjectId, Values.n_PVPBattle, messageb4+message,
			                srvr.my_player.playerObjectId, srvr.my_player.username, !srvr.pvpServerData.pvpOpponentData.attackerWon,
			                null, null, srvr.pvpServerData.pvpOpponentData.targetMetaId, 
			                srvr.pvpServerData.pvpOpponentData.targetPlayerCardId, srvr.pvpServerData.pvpOpponentData.targetLevel);
		}
	}

	/// <summary>
	/// True only when all of these hold: rating is enabled, the player leveled up in this window,
	/// the rated key is absent, and the level is from rateLevel through upperLimitRateLevel.
	/// </summary>
	public bool CanShowRating()
	{
		bool canShow = false;
		
		int curPlayerLevel = player.level;
		
		int rateLevel = Values.rateLevel;
		int upperLimitRateLevel = Values.upperLimitRateLevel;
		
		bool isRateAllowedPerPlatform = false;
		
		isRateAllowedPerPlatform = Values.rateAllowedAndroid;
		
		if(isRateAllowedPerPlatform && leveledUp && !PlayerPrefs.HasKey(rateString) && curPlayerLevel >= rateLevel && curPlayerLevel <= upperLimitRateLevel)
		{
			canShow = true;
		}

		return canShow;
	}

	/// <summary>
	/// Runs once on entering the level-up state. It disables every window button, relabels speed-up
	/// as Next, and creates the level-up prefab at a fixed spot.
	/// </summary>
	void PlayLeveledUpAnimation()
	{
		EnableDisableButtons(false);
		bMessageButton.GetComponent<BoxCollider2D>().enabled = false;
		replayBtn.GetComponent<BoxCollider>().enabled = false;

		twitterButton.GetComponent<BoxCollider2D>().enabled = false;
		this.facebookButton.GetComponent<BoxCollider2D>().enabled = false;

		speedUpButton.GetComponentInChildren<TextMesh>().text = "Next";
		speedUpButton.GetComponent<BoxCollider2D>().enabled = false;

		GameObject gos = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/StartingPointForCardSpread"));
		gos.transform.position = new Vector3(-8.97f,-9.88f,0);
	}

	/// <summary>
	/// Resumes the normal flow after the level-up animation by starting the silver count.
	/// </summary>
	public void PrepareToDropWindow()
	{
		setState(s_currencySilver);
	}

	/// <summary>
	/// runAnimOnce lets Update create the animation once. The window moves to a higher sorting
	/// layer, and the coin windows are hidden for the animation.
	/// </summary>
	public void PrepareForLevelUpAnimation()
	{
		runAnimOnce = true;
		setState(s_leveledUpAnimation);
		GetComponent<SpriteRenderer>().sortingLayerName = Util.sortingLayer9;
		GetComponent<SpriteRenderer>().sortingOrder = 100;
		if(Application.loadedLevelName == Values.scenes[Values.scn_memory])
		{
			transform.localScale = new Vector3(2.2f,2f,1.48f);
		}
		windowGold.gameObject.SetActive(false);
		windowSilver.gameObject.SetActive(false);
	}

	/// <summary>
	/// Restores the buttons and card taps that OnCardDetailOpen disabled.
	/// </summary>
	public void OnCardDetailClose()
	{
		EnableDisableButtons(true);
		cardObjCollider.enabled = true;
	}

	public void OnCardDetailOpen()
	{
		EnableDisableButtons(false);
		cardObjCollider.enabled = false;
	}
}
