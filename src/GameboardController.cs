/*
 * Runs a memory-match card game in which the player turns cards two at a time, keeps each matching
 * pair and loses a turn on every miss. Cards report picks through SelectedCard, which fills
 * firstCard and then secondCard. The second pick drives CompareCards into FoundMatch or LoseTurn
 * and then VictoryCheck, which opens the win or lose result. Update is a small state machine over
 * the int state: state 0 waits for server data and loads the quest, background and tutorial, state
 * 3 fades the lost heart, and state 2 tints the game-over panel, with both animations sharing the
 * time field. Power-up methods spend the player's stock and run glow coroutines that lock the
 * power-up buttons while isAnimating is true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;



public class GameboardController : MonoBehaviour {
	ServerData srvr;
	/// <summary>
	/// Left null when the player has no quest entry for the current sub-location; the win and lose
	/// paths check for that before saving.
	/// </summary>
	PlayerQuestData playerQuestData;
	SubLocationMeta subLocationMeta;
	PlayerData player;
	public RewardsPF rewardWindow;
	/// <summary>
	/// Becomes true on the second pick of a pair and is cleared by ResetStoredCards, so
	/// CompareCards acts only on complete pairs.
	/// </summary>
	private bool allCardsSelected;
	public List<CardController> activeCards = new List<CardController>();
	public int cardTotal;
	/// <summary>
	/// Grows by 2 per match; the game is won when it equals cardTotal.
	/// </summary>
	int cardsRevealed;
	/// <summary>
	/// Turns left, and also the index of the heart to fade: after LoseTurn decrements it,
	/// counters[totalTurns] is the heart just lost.
	/// </summary>
	public int totalTurns;
	public GameObject turnCounters;
	public float animTime;
	/// <summary>
	/// Heart images in hierarchy order, so list index i is turn slot i.
	/// </summary>
	List<Image> counters = new List<Image>();
	bool isAnimating;
	/// <summary>
	/// Progress value shared by AnimateLoseTurn and AnimateGameOverBackground; each resets it to 0
	/// when its animation ends.
	/// </summary>
	float time;
	bool playerWin;
	CardController firstCard;
	CardController secondCard;
	private bool gameOver;
	public TextMesh gameOverText;
	public SpriteRenderer gameOverBkg;
	public Color loseColor;
	public Color winColor;
	public Color textLoseColor;
	public Color textWinColor;
	Color backgroundColor;
	Color textColor;
	/// <summary>
	/// Update switches on the literal values 0 to 3, which match s_init, s_idle, s_gameOver and
	/// s_loseTurn below.
	/// </summary>
	int state;
	int s_idle = 1;
	int s_gameOver = 2;
	int s_loseTurn = 3;
	int s_init = 0;
	/// <summary>
	/// Lets Update apply afterLoadingColor only on the first frame a background sprite is present.
	/// </summary>
	bool changeColorOnce = true;
	public GameObject targetMemoryCard;
	public Image imgBG;
	public GenericMsgScr[] tutorial;

	/// <summary>
	/// Static, so it keeps its value across instances and scene loads until TutorialState case 4
	/// clears it.
	/// </summary>
	public static bool isTutorial;
	public GameObject tutorialArrow;
	public bool isTutorialMode;

	private GameSound sounds;
	public AudioClip loseTurnClip;
	public AudioClip successClip;
	public AudioClip youLoseClip;
	public AudioClip youWinClip;
	public AudioClip revealCardsClip;
	public Color afterLoadingColor;
	public Button faqButton;
	// Use this for initialization
	void Start () {
		srvr = ServerData.Instance;
		SetupCounters ();
		// A missing key is written as 1, so only a stored value of 0 makes Update state 0 start
		// the tutorial.
		if (!PlayerPrefs.HasKey ("tutorialMemoryMatch")) {
			PlayerPrefs.SetInt ("tutorialMemoryMatch", 1);
		}
		if (tutorialArrow.activeSelf) {
			tutorialArrow.SetActive (false);
		}

		if (GameObject.Find ("musicObj") != null) {
			GameObject.Find ("musicObj").GetComponent<GameMusic> ().StartMusic (Values.musicNames.grandGuinol);
		}

		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
	}
		
	/// <summary>
	/// Tutorial step: 0 shows the intro with an OK callback back into TutorialState, and 1 enables
	/// the cards. SelectedCard sets 2 on the first pick, which locks the cards and shows the arrow.
	/// Step 3 closes that message once OK is pressed.
	/// </summary>
	int tutorialState;
	public void TutorialState(){
		if (faqButton) {
			faqButton.gameObject.SetActive (false);
		}
		switch (tutorialState) {
		case 0:
			isTutorial = true;
			tutorialState = 1;
			// Passing TutorialState as the button callback is what advances the step, now that
			// tutorialState has been set to 1.
			tutorial [0].init ("to win this game you will have to find all of the matching tarot cards", "OK", TutorialState);
			break;
		case 1:
			tutorial [0].close ();
			// DisableCards assigns its argument straight to each collider, so true here lets the
			// cards be clicked.
			DisableCards (true);
			tutorial [1].init ("select one card and then search for the match");
			break;
		case 2:
			tutorial [1].close ();
			DisableCards (false);
			tutorialArrow.SetActive (true);
			tutorialState = 3;
			tutorial [2].init ("The hearts on the top of the screen show how many turns you have left to find all the matches.", "OK", TutorialState);
			break;
		case 3:
			tutorialArrow.SetActive (false);
			tutorial [2].close ();
			break;
		case 4:
			Debug.Log ("END MATCHING TUTORIAL");
			PlayerPrefs.SetInt ("tutorialMemoryMatch", 1);
			tutorialArrow.SetActive (false);
			isTutorial = false;
			break;
		}
	}

	/// <summary>
	/// Sets every active card's BoxCollider.enabled to isEnabled; false stops the cards from taking
	/// clicks.
	/// </summary>
	public void DisableCards(bool isEnabled){
		foreach (CardController card in activeCards) {
			card.gameObject.GetComponent<BoxCollider> ().enabled = isEnabled;	
		}
	}



	// Update is called once per frame
	void Update () {
		if (imgBG.sprite != null && changeColorOnce) {
			imgBG.color = afterLoadingColor;
			changeColorOnce = false;
		}
		// While the tutorial sits at step 3, every disabled collider is switched back on, because
		// step 2 turned them off.
		if (tutorialState == 3 && isTutorial) {
			
			// tutorialState ends at 4 whenever the last card in the list was already enabled. For
			// example, with cards A (disabled) and B and C (enabled), the loop enables A and still
			// ends at 4, so the last card decides the value.
			foreach (CardController card in activeCards) {

				tutorialState = 4;
				if (!card.gameObject.GetComponent<BoxCollider> ().enabled) {
					tutorialState = 3;
					card.gameObject.GetComponent<BoxCollider> ().enabled = true;

				}
			}
		}
		switch (state) {
		case 0:
			// Nothing advances until the server reports init complete. After that the state moves
			// to idle even when there is no current sub-location, which leaves subLocationMeta and
			// player null.
			if (Values.serverInitComplete ()) {
				if (srvr.getCurSubLocation () != null) {
					subLocationMeta = srvr.getCurSubLocation ();
					player = srvr.my_player;
					if (player.questsDict.ContainsKey (subLocationMeta.questMapObjectId)) {
						playerQuestData = player.questsDict [subLocationMeta.questMapObjectId];
					}
					if (PlayerPrefs.GetInt ("tutorialMemoryMatch") == 0) {
						tutorialState = 0;
						TutorialState ();
						isTutorialMode = true;
					}
					// A bundled sprite named by bgImgName is preferred; only when none is found is
					// the image loaded from bgImgUrl.
					Sprite testImg = Resources.Load<Sprite> ("Sprites/Quests/subLocations/" + srvr.getCurSubLocation ().bgImgName);
					if (testImg != null) {
						imgBG.sprite = testImg;
					} else {
						srvr.loadImageToObj (true, null, imgBG, srvr.getCurSubLocation ().bgImgUrl);
					}
					StartCoroutine (FadeInBackground ());
					//log event
					Dictionary<string,object> eventProperties = new Dictionary<string, object>{
						{ "questResult",  "S_MM_" + subLocationMeta.episode + "_" + subLocationMeta.locationName }
					};
					// Counts the rewards already earned for this quest, when a quest record
					// exists.
					if (playerQuestData != null && playerQuestData.rewardsArray != null) {
						eventProperties.Add ("thisReward", playerQuestData.rewardsArray.Count);
					}
					Util.LogEvents (Values.al_quest, eventProperties);
				}
				setState (s_idle);
			}
			break;
		case 1:
			break;
		case 2:
			AnimateGameOverBackground ();
			break;
		case 3:
			AnimateLoseTurn ();
			break;
		}
	}

	void setState(int newState){
		state = newState;
	}
		
	/// <summary>
	/// Keeps all heart images but hides those past totalTurns; for example, totalTurns 5 with 8
	/// images leaves indexes 0 to 4 shown and 5 to 7 hidden.
	/// </summary>
	private void SetupCounters(){
		int i = 0;
		foreach (Image counter in turnCounters.GetComponentsInChildren<Image>()) {
			if (i > totalTurns - 1) {
				counter.enabled = false;
			}
			counters.Add (counter);
			i++;
		}
	}
	/// <summary>
	/// Re-enables up to i hidden hearts in hierarchy order and adds one turn for each. Because
	/// hearts are hidden from the end, the first hidden one is at the current totalTurns index:
	/// with 5 of 8 and one turn lost, index 4 is shown again and totalTurns goes back to 5. The
	/// image is appended to counters again, but lookups by totalTurns use the leading entries.
	/// </summary>
	private void AddCounters(int i){
		int j = 0;
		foreach (Image counter in turnCounters.GetComponentsInChildren<Image>()) {
			if (!counter.enabled) {
				j++;
				counter.enabled = true;
				counter.color = Color.white;
				counters.Add (counter);
				// The particle is created at the origin and is not destroyed here.
				GameObject particle = Instantiate (healthParticle) as GameObject;
				particle.transform.localPosition = Vector3.zero;
				totalTurns++;
			}
			// Checked after each image, so with i = 1 the loop stops right after the first heart
			// it turns back on.
			if (j >= i) {
				break;
			}
		}
	}
		
	/// <summary>
	/// Runs after every pick but acts only once a pair is complete; a win or loss is checked after
	/// each pair, matched or not.
	/// </summary>
	private void CompareCards(){
		if(AllCardsSelected){
			if (firstCard.value == secondCard.value) {
				FoundMatch ();
			} else {
				LoseTurn ();
			}
			VictoryCheck ();
		}	
	}



	/// <summary>
	/// A miss costs one turn. The two cards turn back over only while turns remain; on the last
	/// turn they stay face up and VictoryCheck then ends the game.
	/// </summary>
	void LoseTurn()
	{
		totalTurns--;
		if (totalTurns > 0) {
			if (sounds) {
				sounds.PlaySound (loseTurnClip);
			}
			firstCard.HideCard ();
			secondCard.HideCard ();
		}
		ResetStoredCards ();
		// VictoryCheck runs after this, so on the last turn state is overwritten with s_gameOver
		// before the heart fade can run.
		state = s_loseTurn;
	}


	void FoundMatch()
	{
		if (sounds) {
			sounds.PlaySound (successClip);
		}
		cardsRevealed += 2;
		firstCard.AnimateSuccess ();
		secondCard.AnimateSuccess ();
		ResetStoredCards ();
	}
	/// <summary>
	/// Both checks run independently: running out of turns calls EnableGameOverLose, and revealing
	/// every card calls EnableGameOverWin.
	/// </summary>
	void VictoryCheck(){
		if (totalTurns < 1) {
			playerWin = false;
			EnableGameOverLose ();
		}
		if (cardsRevealed == cardTotal) {
			playerWin = true;
			EnableGameOverWin ();
		}

	}
	/// <summary>
	/// The first call stores the card and, during the tutorial, moves it to step 2. The second call
	/// completes the pair, and CompareCards then clears both, so the next pick starts a new pair.
	/// </summary>
	public void SelectedCard(CardController val){
		if (firstCard == null) {
			firstCard = val;
			if (isTutorial) {
				tutorialState = 2;
				TutorialState ();
			}
		} else {

			allCardsSelected = true;
			secondCard = val;
		}
		CompareCards ();
	}
	void ResetStoredCards()
	{
		AllCardsSelected = false;
		firstCard = null;
		secondCard = null;
	}

	public bool IsAnimating {
		get {
			return isAnimating;
		}
		set {
			isAnimating = value;
		}
	}
	public bool DidPlayerWin {
		get {
			return playerWin;
		}
	}
	public bool AllCardsSelected {
		get {
			return allCardsSelected;
		}
		set {
			allCardsSelected = value;
		}
	}
	public bool IsGameOver{
		get{
			return gameOver;
		}
		set{
			gameOver = value;
		}
	}
	/// <summary>
	/// time grows by deltaTime / animTime but is compared with animTime, so the fade lasts animTime
	/// squared seconds. For example, animTime 2 reaches full red at 2 s, because Lerp clamps t at
	/// 1, and hides the heart at 4 s. State stays s_loseTurn afterwards until ResetBoardState sets
	/// it back to idle.
	/// </summary>
	void AnimateLoseTurn()
	{
		counters [totalTurns].color = Color.Lerp (Color.white, new Color(1f,0f,0f,0f), time);

		time += Time.deltaTime / animTime;
		if (time >= animTime) {
			counters [totalTurns].enabled = false;
			isAnimating = false;
			time = 0;
		}
	}

	/// <summary>
	/// Needs subLocationMeta and player from Update state 0. A loss pays half the silver and XP by
	/// integer division (25 silver gives 12), with no gold and no stars, and adds one to numLoses.
	/// </summary>
	public void EnableGameOverLose()
	{
		if (sounds) {
			sounds.PlaySound (youLoseClip);
		}
		int rewardStars = 0;
		string item = null;

		if (faqButton) {
			faqButton.gameObject.SetActive (false);
		}
		gameOverText.text = "Unsuccessful";
		textColor = textLoseColor;
		backgroundColor = loseColor;
		isAnimating = true;
		IsGameOver = true;
		state = s_gameOver;
		if (playerQuestData != null) {
			playerQuestData.numLoses++;
			playerQuestData.saveOrCreateServerObject (subLocationMeta.questMapObjectId);
		}
		rewardWindow.init (subLocationMeta.rewardSilver / 2, 0, subLocationMeta.rewardXP / 2, true, item);
		player.CheckAndUpdateDailyQuest (Values.dq_playHO, 1);
		Dictionary<string, object> eventProperties = new Dictionary<string, object>{
			{ "questResult", "L_MM_"+subLocationMeta.episode+"_"+subLocationMeta.locationName }
		};
		Util.LogEvents(Values.al_quest,eventProperties);
		rewardWindow.setQuestResults (false, rewardStars, restart, false, null, null);
	}
	/// <summary>
	/// Passed to the result window as its restart callback; it reloads the memory scene.
	/// </summary>
	void restart(){
		Util.loadScene (Values.scenes[Values.scn_memory]);
	}
	/// <summary>
	/// Stars come from the turns left: 4 or more gives 3, 2 or 3 gives 2, and fewer gives 1.
	/// </summary>
	public void EnableGameOverWin(){
		if (sounds) {
			sounds.PlaySound (youWinClip);
		}
		gameOverText.text = "Victory";
		if (faqButton) {
			faqButton.gameObject.SetActive (false);
		}

		textColor = textWinColor;
		backgroundColor = winColor;
		isAnimating = true;
		state = s_gameOver;
		int rewardStars = 0;
		string item = null;
		int noPointsIfPerfect = cardTotal - cardsRevealed;
		if (totalTurns >= 4) {
			rewardStars = 3;
		} else if (totalTurns >= 2) {
			rewardStars = 2;
		} else {
			rewardStars = 1;
		}
		// The reward item is the next unclaimed entry of rewardsList, indexed by the count already
		// earned. For example, with 1 of 3 earned it adds rewardsList[1]; once all are earned,
		// item stays null. numStars keeps the best result.
		if (playerQuestData != null) {
			if (playerQuestData.rewardsArray.Count < subLocationMeta.rewardsList.Count) {
				item = subLocationMeta.rewardsList [playerQuestData.rewardsArray.Count];
				playerQuestData.rewardsArray.Add (item);
			}
			if (rewardStars > playerQuestData.numStars) {
				playerQuestData.numStars = rewardStars;
			}
			playerQuestData.numWins++;
			playerQuestData.saveOrCreateServerObject (subLocationMeta.questMapObjectId);
		} else {
			Debug.Log ("playerQuestData=null. Player Quest data not saved.");
		}
		rewardWindow.init (subLocationMeta.rewardSilver, subLocationMeta.rewardGold, subLocationMeta.rewardXP, true, item);
		player.CheckAndUpdateDailyQuest (Values.dq_playHO, 1);
		player.CheckAndUpdateDailyQuest (Values.dq_winHO, 1);
		srvr.KiipSaveMoments (Values.kiipMomentWinGame, Values.kiipVal);
		Dictionary<string, object> eventProperties = new Dictionary<string, object>{
			{ "questResult", "W_MM_"+subLocationMeta.episode+"_"+subLocationMeta.locationName }
		};
		Util.LogEvents(Values.al_quest,eventProperties);
		int count = 0;
		// Counts wins up to 10: the first win writes 1 and each later win adds one. The tenth win
		// stores 10, and every win after that reports the achievement.
		if (!PlayerPrefs.HasKey (Values.mmCount)) {
			PlayerPrefs.SetInt (Values.mmCount, 1);
		} else { 
			count = PlayerPrefs.GetInt (Values.mmCount);
			if (count == 10) {
				GameCenterUtil.ReportAchievement (Values.ach_memoryAndroid, 100); 
			} else if (count < 10) {
				count++; 
				PlayerPrefs.SetInt (Values.mmCount, count);
			}
		}
		rewardWindow.setQuestResults (true, rewardStars, restart, false, null, null);
	}
	/// <summary>
	/// Each frame lerps from the current colour toward the target with a growing t, so it eases in.
	/// When time passes animTime, gameOver is cleared and time restarts, while the state stays
	/// s_gameOver.
	/// </summary>
	void AnimateGameOverBackground()
	{
		gameOverText.color = Color.Lerp (gameOverText.color, textColor, time);
		gameOverBkg.color = Color.Lerp (gameOverBkg.color, backgroundColor, time);

		time += Time.deltaTime / animTime;
		if (time >= animTime) {
			gameOver = false;
			time = 0;
		}
	}

	/// <summary>
	/// Raises the background alpha from 0 in steps of 0.1 every 0.07 s, about 0.7 s in all.
	/// </summary>
	IEnumerator FadeInBackground(){
		float x = 0f;
		while(x < 1f){
			imgBG.color = new Color (1f, 1f, 1f, x);
			yield return new WaitForSeconds (.07f);
			x += .1f;
		}
	}

	public GameObject backDrop;
	/// <summary>
	/// Inverted: enable = true hides backDrop and false shows it.
	/// </summary>
	public void EnableDisableSymbol(bool enable){
		if (enable) {
			backDrop.SetActive (false);
		} else {
			backDrop.SetActive (true);
		}
	}

	/// <summary>
	/// Returns the first unfinished card with the same value whose GameObject differs from the
	/// given card's, or null if none remains.
	/// </summary>
	CardController FindMatchingCard(CardController _cd){
		foreach (CardController cd in activeCards) {
			if (cd.cardFinished == false && cd.gameObject != _cd.gameObject && cd.value == _cd.value) {
				return cd;
			}
		}
		return null;
	}

	/// <summary>
	/// Picks cards at random until one is unfinished; it needs at least one unfinished card, since
	/// the loop has no other exit.
	/// </summary>
	CardController FindRandomCard(){
		bool cardFound = false;
		CardController cd = new CardController ();
		while (!cardFound) {
			cd = activeCards [UnityEngine.Random.Range (0, activeCards.Count)];
			if (cd.cardFinished == false) {
				cardFound = true;
			}
		}
		return cd;
	}

	public void ResetBoardState(){
		setState (s_idle);
	}

	/// <summary>
	/// Spends common power-up 0 and needs a first card already face up; it glows a group of cards
	/// that includes the match. The achievement is reported only when the used total is exactly 10.
	/// </summary>
	public void CardHint(){
		if (srvr.my_player.memCommonPowerUps [0] > 0) {
			if (firstCard != null) {
				player.CheckAndUpdateDailyQuest (Values.dq_usePowerUps, 1);
				Vector3 moveTo = FindMatchingCard (firstCard).gameObject.transform.position;
				if (sounds) {
					sounds.PlaySound (revealCardsClip);
				}
				StartCoroutine (CardHintAnimations (firstCard, FindMatchingCard (firstCard)));
				srvr.my_player.SubtractCommonPowerups (0, 1, Values.miniGameType.memoryMatch);
				powerUpMenu.UpdatePowerUpMemQuantity (false, 0);
				Dictionary<string, object> eventProperties = new Dictionary<string, object>{
					{ "powerUpName", "50/50" }
				};
				Util.LogEvents (Values.al_usedPowerUp, eventProperties);
				int total = Match3Mode.TotalPowerUpUsed ();
				if (total == 10) {
					GameCenterUtil.ReportAchievement (Values.ach_powerupAndroid, 100); 
				}
			} else {
				StartCoroutine (DisplayPopUpMessage ("select one card first"));
			}
		}
		else{
			powerUpMenu.OpenStoreMessage (false, "Hints");
		}
	}

	/// <summary>
	/// Spends elite power-up 0 to flip the match of the current first card through
	/// CardRevealAnimation.
	/// </summary>
	public void Reveal2ndCard(){
		if (srvr.my_player.memElitePowerUps [0] > 0) {
			if (firstCard != null) {
				player.CheckAndUpdateDailyQuest (Values.dq_usePowerUps, 1);
				CardController oldIP = FindMatchingCard (firstCard);
				if (sounds) {
					sounds.PlaySound (revealCardsClip);
				}
				StartCoroutine (CardRevealAnimation (firstCard, oldIP));
				srvr.my_player.SubtractElitePowerups (0, 1, Values.miniGameType.memoryMatch);
				powerUpMenu.UpdatePowerUpMemQuantity (true, 0);
				Dictionary<string, object> eventProperties = new Dictionary<string, object>{
					{ "powerUpName", "Reveal" }
				};
				Util.LogEvents (Values.al_usedPowerUp, eventProperties);
				int total = Match3Mode.TotalPowerUpUsed ();
				if (total == 10) {
					GameCenterUtil.ReportAchievement (Values.ach_powerupAndroid, 100); 
				}
			} else {
				StartCoroutine (DisplayPopUpMessage ("select one card first"));
			}
		}else{
			powerUpMenu.OpenStoreMessage (true, "Reveal");
		}
	}

	/// <summary>
	/// Spends elite power-up 1 only when no card is face up; it picks a random unfinished card and
	/// flips it and its match together.
	/// </summary>
	public void RevealMatch(){
		if (srvr.my_player.memElitePowerUps [1] > 0) {
			if (firstCard == null) {
				player.CheckAndUpdateDailyQuest (Values.dq_usePowerUps, 1);
				CardController ncf = FindRandomCard ();
				if (sounds) {
					sounds.PlaySound (revealCardsClip);
				}
				StartCoroutine (CardRevealTwoAnimation (ncf, FindMatchingCard (ncf)));
				srvr.my_player.SubtractElitePowerups (1, 1, Values.miniGameType.memoryMatch);
				powerUpMenu.UpdatePowerUpMemQuantity (true, 1);
				Dictionary<string, object> eventProperties = new Dictionary<string, object>{
					{ "powerUpName", "Match" }
				};
				Util.LogEvents (Values.al_usedPowerUp, eventProperties);
				int total = Match3Mode.TotalPowerUpUsed ();
				if (total == 10) {
					GameCenterUtil.ReportAchievement (Values.ach_powerupAndroid, 100); 
				}
			} else {
				StartCoroutine (DisplayPopUpMessage ("you must have no cards revealed"));
			}
		} else {
			powerUpMenu.OpenStoreMessage (true, "Match");
		}
	}

	/// <summary>
	/// Spends common power-up 1 to add one turn through AddCounters.
	/// </summary>
	public void AddTurn(){
        if (srvr.my_player.memCommonPowerUps [1] > 0) {
			player.CheckAndUpdateDailyQuest (Values.dq_usePowerUps, 1);
			if (sounds) {
				sounds.PlaySound (successClip);
			}
			AddCounters (1);
			srvr.my_player.SubtractCommonPowerups (1, 1, Values.miniGameType.memoryMatch);
			powerUpMenu.UpdatePowerUpMemQuantity (false, 1);
			Dictionary<string, object> eventProperties = new Dictionary<string, object>{
				{ "powerUpName", "ExtraLife" }
			};
			Util.LogEvents (Values.al_usedPowerUp, eventProperties);	
			int total = Match3Mode.TotalPowerUpUsed ();
			if (total == 10) {
				GameCenterUtil.ReportAchievement (Values.ach_powerupAndroid, 100); 
			}
		}else{
			powerUpMenu.OpenStoreMessage (false, "ExtraLife");
		}
			
	}

	/// <summary>
	/// Rolls five times when elite power-up 3 is in stock. Each roll of 0 to 74 out of 0 to 99
	/// grants a common power-up and 75 to 99 an elite one, a 75% to 25% split.
	/// </summary>
	public void GainPowerUps(){

		if (sounds) {
			sounds.PlaySound (successClip);
		}
        if (srvr.my_player.memElitePowerUps [3] > 0) {
            for (int i = 0; i < 5; i++) {
                int rand = UnityEngine.Random.Range(0, 100);
                if (rand < 75) {
                    srvr.my_player.AddRandomPowerUps_Common(1, Values.miniGameType.memoryMatch);
                 } else {
                    srvr.my_player.AddRandomPowerUps_Elite(1, Values.miniGameType.memoryMatch);
                }
            }
        }
	}

	/// <summary>
	/// Moves two particles from y = -10 toward the cards for 1.5 s, then destroys them and flips
	/// both cards.
	/// </summary>
	IEnumerator RevealTwoCards(GameObject _particle, CardController _first, CardController _second){
		GameObject p1 = Instantiate (_particle) as GameObject;
		p1.transform.position = new Vector3 (0, -10, _first.gameObject.transform.position.z);
		GameObject p2 = Instantiate (_particle) as GameObject;
		p2.transform.position = new Vector3 (0, -10, _second.gameObject.transform.position.z);
		float t = 0f;
		while (t < 1.5f) {
			t += Time.deltaTime;
			p1.transform.position = Vector2.Lerp (p1.transform.position, _first.gameObject.transform.position, Time.deltaTime);
			p2.transform.position = Vector2.Lerp (p2.transform.position, _second.gameObject.transform.position, Time.deltaTime);
			yield return new WaitForSeconds (.001f);
		}
		Destroy (p1);
		Destroy (p2);
		_first.BeginAnimation ();
		_second.BeginAnimation ();
		yield return new WaitForSeconds (.1f);
	}

	/// <summary>
	/// Works like RevealTwoCards for one card, but over _delay seconds. It stores the card in
	/// firstCard or, if that is taken, in secondCard, without touching allCardsSelected.
	/// </summary>
	IEnumerator RevealCard(GameObject _particle, Vector3 _moveFrom, CardController _cd, float _delay){
		GameObject p = Instantiate (_particle) as GameObject;
		p.transform.position = _moveFrom;
		float t = 0f;
		while (t < _delay) {
			t += Time.deltaTime;
			p.transform.position = Vector3.Slerp (p.transform.position, _cd.gameObject.transform.position, Time.deltaTime);
			yield return new WaitForSeconds (.001f);
		}
		Destroy (p);
		if (firstCard == null) {
			firstCard = _cd;
		} else {
			secondCard = _cd;
		}
		_cd.BeginAnimation ();
	}

	/// <summary>
	/// Raises the first card's glow ring in ten steps of 0.08 s, then the second's, flips both, and
	/// fades both rings out together. The power-up buttons stay locked and isAnimating stays true
	/// for the whole run.
	/// </summary>
	IEnumerator CardRevealTwoAnimation(CardController _first, CardController _second){
		TriggerPowerUpButtons (false);
		isAnimating = true;
		//1. Activate particle system over random card

		float glow = 0f;
		ResetOldParticles ();
		NewParticle (_first.gameObject.transform);
		glow = 0f;
		while (glow < 1f) {
			SpriteRenderer cardRing = _first.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			cardRing.color = new Color (1f, 1f, 1f, glow);
			yield return new WaitForSeconds (.08f);
			glow += .1f;
		}
		yield return new WaitForSeconds (.1f);
		NewParticle (_second.gameObject.transform);
		glow = 0f;
		while (glow < 1f) {
			SpriteRenderer cardRing = _second.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			cardRing.color = new Color (1f, 1f, 1f, glow);
			yield return new WaitForSeconds (.08f);
			glow += .1f;
		}
		yield return new WaitForSeconds (.08f);
		_first.BeginAnimation ();
		_second.BeginAnimation ();

		glow = 1f;
		while (glow > -.1f) {
			SpriteRenderer cardRing = _first.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			cardRing.color = new Color (1f, 1f, 1f, glow);
			SpriteRenderer c_ring = _second.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			c_ring.color = new Color (1f, 1f, 1f, glow);
			yield return new WaitForSeconds (.08f);
			glow -= .1f;
		}
		isAnimating = false;
		TriggerPowerUpButtons (true);
	}


	/// <summary>
	/// Same sequence as CardRevealTwoAnimation, but only the second card is flipped, since the
	/// first is already face up.
	/// </summary>
	IEnumerator CardRevealAnimation(CardController _first, CardController _second){
		TriggerPowerUpButtons (false);
		isAnimating = true;

		float glow = 0f;
		ResetOldParticles ();
		NewParticle (_first.gameObject.transform);
		glow = 0f;
		while (glow < 1f) {
			SpriteRenderer cardRing = _first.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			cardRing.color = new Color (1f, 1f, 1f, glow);
			yield return new WaitForSeconds (.08f);
			glow += .1f;
		}
		NewParticle (_second.gameObject.transform);
		yield return new WaitForSeconds (.1f);
		glow = 0f;
		while (glow < 1f) {
			SpriteRenderer cardRing = _second.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			cardRing.color = new Color (1f, 1f, 1f, glow);
			yield return new WaitForSeconds (.08f);
			glow += .1f;
		}

		_second.BeginAnimation ();

		glow = 1f;
		while (glow > -.1f) {
			SpriteRenderer cardRing = _first.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			cardRing.color = new Color (1f, 1f, 1f, glow);
			SpriteRenderer c_ring = _second.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			c_ring.color = new Color (1f, 1f, 1f, glow);
			yield return new WaitForSeconds (.08f);
			glow -= .1f;
		}
		isAnimating = false;
		TriggerPowerUpButtons (true);
	}
	void TriggerPowerUpButtons(bool enabled){
		foreach (Button b in powerUps.GetComponentsInChildren<Button>()) {
			b.interactable = enabled;
		}
	}

	/// <summary>
	/// Glows the first card, then a group of three cards around its match, and after a hold fades
	/// all of them out; the buttons stay locked while it runs.
	/// </summary>
	IEnumerator CardHintAnimations(CardController _first, CardController _second){
		TriggerPowerUpButtons (false);
		isAnimating = true;

		float glow = 0f;
		ResetOldParticles ();
		NewParticle (_first.gameObject.transform);
		glow = 0f;
		while (glow < 1f) {
			SpriteRenderer cardRing = _first.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			cardRing.color = new Color (1f, 1f, 1f, glow);
			yield return new WaitForSeconds (.08f);
			glow += .1f;
		}

		// Candidates are the unfinished cards other than the first, in activeCards order.
		List<CardController> validCards = new List<CardController>();
		foreach (CardController cd in activeCards) {
            if (cd.cardFinished == false && cd != _first) {
                validCards.Add(cd);
            }
		}
		List<CardController> hintCards = new List<CardController>();
		// Takes the match and its neighbours in the candidate list, wrapping at the end. With 6
		// candidates, a match at 3 gives 2, 3 and 4; at 0 it gives 0, 1 and 2; at 5 it gives 4, 5
		// and 0. With fewer than three candidates an entry repeats, and if _second is null no hint
		// card is chosen.
		for (int i = 0; i < validCards.Count; i++) {
			if (validCards [i] == _second) {
				int check = (i - 1);
				if (check < 0) {
					hintCards.Add (validCards [i]);
					check = i + 1;
					if(check >= validCards.Count)
					{
						check = 0;
					}
					hintCards.Add (validCards[check]);
					check++;
					if (check >= validCards.Count) {
						check = 0;
					}
					hintCards.Add (validCards [check]);
					break;
				}
				hintCards.Add (validCards [check]);
				hintCards.Add (validCards [i]);
				check = check + 2;
				if (check >= validCards.Count) {
					check = 0;
				}
				hintCards.Add (validCards [check]);
				break;
			}
		}
		yield return new WaitForSeconds (1f);
		glow = 0f;
		while (glow < 1f) {
			// The wait sits inside the card loop, so each glow step takes 0.08 s per hint card,
			// 0.24 s for three.
			foreach (CardController card in hintCards) {
				SpriteRenderer hint = card.transform.FindChild ("glow-2").GetComponentInChildren<SpriteRenderer> ();
				hint.color = new Color (1f, 1f, 1f, glow);
				yield return new WaitForSeconds (.08f);
				if (glow == .5f) {
					NewParticle (card.gameObject.transform);
				}
			}
			glow += .1f;
		}
		yield return new WaitForSeconds (1f);
		glow = 1f;
		while (glow > -.1f) {
			foreach (CardController card in hintCards) {
				SpriteRenderer hint = card.transform.FindChild ("glow-2").GetComponentInChildren<SpriteRenderer> ();
				hint.color = new Color (1f, 1f, 1f, glow);
			}
			SpriteRenderer cardRing = _first.transform.FindChild ("glow-2").GetComponent<SpriteRenderer> ();
			cardRing.color = new Color (1f, 1f, 1f, glow);
			yield return new WaitForSeconds (.08f);
			glow -= .1f;
		}

		isAnimating = false;
		TriggerPowerUpButtons (true);
	}

	/// <summary>
	/// Starts from localPosition, glides the particle toward _moveto for 1.5 s, then destroys it.
	/// </summary>
	IEnumerator MoveToCard(GameObject _particle, Vector3 _moveFrom, Vector3 _moveto){
		GameObject p = Instantiate (_particle) as GameObject;
		p.transform.localPosition = _moveFrom;
		float t = 0f;
		while (t < 1.5f) {
			t += Time.deltaTime;
			p.transform.position = Vector3.Slerp (p.transform.position, _moveto, Time.deltaTime);
			yield return new WaitForSeconds (.001f);
		}
		Destroy (p);
	}

	/// <summary>
	/// Fades the message in over about a second, holds it for 0.5 s, then fades it out from its
	/// current alpha.
	/// </summary>
	IEnumerator DisplayPopUpMessage(string _message){
		powerUpMessage.text = _message;
		float v = 0f;
		while (v < 1f) {
			powerUpMessage.color = new Color (1f, 1f, 1f, v);
			yield return new WaitForSeconds (.1f);
			v += .1f;
		}
		yield return new WaitForSeconds (.5f);
		float u = powerUpMessage.color.a;
		while (u >= 0f) {
			powerUpMessage.color = new Color (1f, 1f, 1f, u);
			yield return new WaitForSeconds (.1f);
			u -= .1f;
		}
	}

	public Text powerUpMessage;
	public GameObject healthParticle;
	public GameObject hintParticle;
	public PowerUpMenu powerUpMenu;
	public GameObject powerUps;

	/// <summary>
	/// Hint particles parented to cards; ResetOldParticles removes the finished ones.
	/// </summary>
	List<ParticleSystem> activeParticles = new List<ParticleSystem>();

	void NewParticle(Transform _parent){
		GameObject newParticle = Instantiate (hintParticle) as GameObject;
		// Parenting to the card makes the effect follow it.
		newParticle.transform.SetParent (_parent);
		newParticle.transform.localPosition = Vector3.zero;
		newParticle.transform.localScale = Vector3.one;
		newParticle.transform.rotation = Quaternion.identity;
		activeParticles.Add (newParticle.GetComponent<ParticleSystem> ());
	}

	/// <summary>
	/// Destroys and drops only the systems that have stopped; live ones stay tracked.
	/// </summary>
	void ResetOldParticles(){
		if (activeParticles.Count > 0) {
			for (int i = 0; i < activeParticles.Count; i++) {
				if (!activeParticles [i].IsAlive ()) {
					Destroy (activeParticles [i].gameObject);
					activeParticles.Remove (activeParticles [i]);
					// Remove shifts later items down, so stepping back keeps the loop from
					// skipping the element that moved into slot i.
					i--;
				}
			}
		}
	}
}
