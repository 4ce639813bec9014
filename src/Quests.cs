/*
 * Drives the quest map screen as a per-frame state machine keyed on the state field. Update keeps
 * calling init until server data is ready. init then builds the stored episode through
 * updateEpisode, which destroys and rebuilds one building and popup per location (initEpisode) and
 * sets the background (UpdateMiniMap). After that, touches are routed by state to the map, the
 * open popup, the video popup or a message box, and setState re-enables or disables colliders and
 * title arrows to match. When initEpisode marks a building for an unlock animation, Update plays
 * it in s_lockAnim before returning to s_map.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class Quests : MonoBehaviour
{
	/// <summary>
	/// Current mode, compared against the s_* constants below. It starts at 0 (s_init), so Update
	/// calls init every frame until init moves it on.
	/// </summary>
	public int state;	
	/// <summary>
	/// Mode ids used by state and setState. s_map and s_popup are public so other classes can pass
	/// them to setState.
	/// </summary>
	public static int s_map = 1;
	public static int s_popup = 2;
	private static int s_watchEpisode = 3;
	private static int s_showMsg = 4;
	private static int s_init = 0;
	private static int s_lockAnim = 5;
	
    private BuildingObj activeBlding;
	public ArrowMover titleArrowLeft;
	public ArrowMover titleArrowRight;
	public PopupObj activePopup;
    public Text episodeText;
    /// <summary>
    /// Reused as the out target of Util.checkForHit on every touch.
    /// </summary>
    private RaycastHit hit;
	private bool touchPressed;
	public ServerData srvr;
    private PlayerData player;
	public SpriteRenderer bgImage;
	public WatchEpisode watchEpisodeBtn;
	public VideoPopupObj videoPopupObj;
	/// <summary>
	/// Locations of the episode being shown, set by initEpisode and also handed to the video popup
	/// to decide visibility.
	/// </summary>
	private List<LocationMeta> locations;
	/// <summary>
	/// Comes from srvr.getLockEpisodeIdx for the current season. Episodes with a higher index than
	/// this are shown locked and get the reward-count lock message.
	/// </summary>
	public int episodeLockIdx;
    public GenericMsgScr genericMsgScr;
    /// <summary>
    /// Upper-cased name of the first incomplete location found by initEpisode, appended to
    /// msgBuildingLock when a later locked building is tapped.
    /// </summary>
    private String msgBuildingLock2;
	private String msgEpisodeLock = "to unlock this quest complete at least ";
	private String msgEpisodeLock2 = " in previous episodes of ";
	private String msgBuildingLock = "to unlock this building complete the quest at location ";
	private String msgSeasonLock;
	/// <summary>
	/// Loaded from PlayerPrefs in init. Value 1 runs the second tutorial step; title arrows are
	/// only shown while it is 0.
	/// </summary>
	public int tutorial2Mode;
	public NextMission nextQuestBtn;
	
	public GameObject topBarMask;
	public GameObject backBtn;
	public arrowBounce tutArrowImg;
	public Transform tutorial2ModePosition;
	
	private String tutorialMsgString = "tap on sir malcolm's estate to play your first quest.";
	private String tutorialMsgString2 = "let's try a memory game. tap on the victorian alley building to get details.";
	
	private bool debugMode;
	/// <summary>
	/// Building chosen by initEpisode for the unlock animation. A non-null value makes
	/// updateEpisode enter s_lockAnim, and stage 4 of the animation clears it.
	/// </summary>
	public BuildingObj animLockBuildObj;
	public Text seasonText;
	/// <summary>
	/// Alpha used first to fade the lock image out and then to fade the new badge in during
	/// s_lockAnim.
	/// </summary>
	private float animAlpha = 1;
	private float scaleAmt;
	private int subState;
	/// <summary>
	/// Offset of the new-quest badge from the building position, used both in initEpisode and at
	/// the end of the animation.
	/// </summary>
	private float badgeX = -0.5f;
	private float badgeY = 0.5f;
	/// <summary>
	/// Building x scale recorded at animation start so the shrink stage can snap back to exactly
	/// this size.
	/// </summary>
	private float buildingScaleAmt;
    private GameObject newBadge;
	
	private bool isCheat;
	
	/// <summary>
	/// Rebuilt from scratch on every updateEpisode call; index order matches the episode's
	/// locationsList.
	/// </summary>
	private List<BuildingObj> buildingList = new List<BuildingObj>();
	private TopBar_Canvas topBar;
	
	public GameObject snowParticle;
	public GameObject cloudParticle;
	public EventQuests eventQuests;
	
	private int questTutorial;
	/// <summary>
	/// Eight tints cycled by episode index on the season 1 map, filled in by UpdateMiniMap.
	/// </summary>
	private Color[] mapShades = new Color[8];
	/// <summary>
	/// p_cloud is left at 0. showParticle treats 0 as clouds and any other value as snow.
	/// </summary>
	private int p_snow = 1;
	private int p_cloud;
	
	// Use this for initialization
	void Start ()
	{
        srvr = ServerData.Instance;
		
		eventQuests.init(eventQuestBtnCallback);
		
		// Positions the watch button for the screen aspect before init reveals it.
		Util.aspectPos(watchEpisodeBtn.gameObject, false, true);
		
		hit = new RaycastHit();
		
		
		// A missing Values.music is taken as a debug launch. init then grants three rewards on
		// every quest of season 0 when the previous scene was the home screen.
		if (Values.music == null)
		{
			debugMode = true;
		}
		if (GameObject.Find("musicObj")) GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.grandGuinol);

		topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
	}
	
	/// <summary>
	/// Jumps to the first episode of the first season. Passing false makes updateEpisode ignore the
	/// value and rebuild from the indices just set.
	/// </summary>
	private void eventQuestBtnCallback() {
		player.seasonIdx = 0;
		player.episodeIdx = 0;
		
		updateEpisode(player.episodeIdx, false);
	}

	/// <summary>
	/// If the episode's unlock date has passed, opens the popup of the building owning the
	/// suggested quest; otherwise it falls back to the map. When several sub-locations match, the
	/// last match wins, and with no match activeBlding keeps whatever initEpisode set. The
	/// suggestion is cleared at the end either way, so it is honoured at most once.
	/// </summary>
	public void showPopupOfCurrentQuest()
	{
		if (Util.GetRemainingTimeInSeconds(locations[0].subLocations[0].episodeUnlockDate) <= 0)
        {
            for (int i = 0; i < buildingList.Count; i++)
            {
                BuildingObj bld = buildingList[i];
                if (srvr.my_player.suggestedQuestMapObjectId != null)
                {
                    for (int j = 0; j < bld.locationData.subLocations.Count; j++)
                    {
                        if (bld.locationData.subLocations[j].questMapObjectId == srvr.my_player.suggestedQuestMapObjectId)
                        {
                            activeBlding = bld;
                            Debug.Log("found activeBlding" + activeBlding);
                        }
                    }
                }
            }
            activePopup = activeBlding.popUp;
            activePopup.show();
            setState(Quests.s_popup);
        }
        else
        {
            setState(Quests.s_map);
        }
        srvr.my_player.suggestedQuestMapObjectId = null;
	}
	
	
	/// <summary>
	/// Runs every frame while state is s_init, returning at once until the server reports its data
	/// is loaded.
	/// </summary>
	private void init() {
		
		if (!Values.serverInitComplete())
		{			
			return;
		}
		// From here player and srvr.my_player both refer to the object read at this point.
		player = srvr.my_player;
		if (debugMode)
		{
			if (Util.backButtonLastScene == Values.scenes[Values.scn_homeScreen])
			{
				player.seasonIdx = 0;
				for (int i = 0; i < srvr.seasonsDict[player.seasonIdx].myEpisodes.Count; i++) {
					unlockEpisodesQuests(i, 3);
				}
			}
		}
		
		// Debug unlock for value n: episodes 0 to n-2 get three rewards and episode n-1 gets two,
		// both capped at the episode count. With n = 3, episodes 0 and 1 get three rewards and
		// episode 2 gets two.
		if (srvr.my_player.debugEpisodeUnlock > 0)
		{
			for (int i = 0; i < (Mathf.Min(srvr.my_player.debugEpisodeUnlock-1, srvr.seasonsDict[player.seasonIdx].myEpisodes.Count)); i++) {
				unlockEpisodesQuests(i, 3);
			}
			
			for (int i = srvr.my_player.debugEpisodeUnlock-1; i < (Mathf.Min(srvr.my_player.debugEpisodeUnlock, srvr.seasonsDict[player.seasonIdx].myEpisodes.Count)); i++) {
				unlockEpisodesQuests(i, 2);
			} 
		}

		msgSeasonLock = "Reach level " + Util.getSeasonLevelUnlockValue(srvr.my_player.seasonIdx) + " to unlock this season. To level up play Battle or Quest mode.";
		episodeLockIdx = srvr.getLockEpisodeIdx(player.seasonIdx);
		Debug.Log("episodeLockIdx="+episodeLockIdx);
		videoPopupObj.init(this, watchEpisodeBtn.transform.position);
		// Builds the stored episode. This can set activeBlding from the suggested quest id and
		// animLockBuildObj for the unlock animation, and if animLockBuildObj is set it also
		// switches state to s_lockAnim.
		updateEpisode(srvr.my_player.episodeIdx, false);
		// The suggested popup is shown only when initEpisode found its building and no unlock
		// animation is pending.
		if (srvr.my_player.suggestedQuestMapObjectId != null && activeBlding != null && animLockBuildObj == null)
		{
			showPopupOfCurrentQuest();
		}else {
			// The s_lockAnim state set by updateEpisode must not be overwritten. setState(s_map)
			// re-enables every building collider, so it has to run before the tutorial code below
			// disables them again.
			if (animLockBuildObj == null) setState(Quests.s_map);
	    	// Uses the current field value as the default when nothing is stored.
	    	tutorial2Mode = PlayerPrefs.GetInt("tutorial2Mode", tutorial2Mode);
			
			// First tutorial: leaves only the building whose first sub-location ID equals the
			// given string clickable and shows the message box without its button.
			if (!srvr.my_player.questTutDone)
			{
				tutorial2Mode = 0;
				tutArrowImg.setPositon(new Vector3(-2.2f, -2.1f));
				disableTutorialColliders("HQzDn8SNm4");
				genericMsgScr.init(tutorialMsgString, null);
				genericMsgScr.transform.position = Util.AssignVecY(genericMsgScr.transform.position, 0.73f);
				genericMsgScr.showButton(false);
			}else if (tutorial2Mode == 1)
			{
				tutArrowImg.setPositon(Util.CopyVec(tutorial2ModePosition.position, -0.4f, -0.6f));
				disableTutorialColliders("3pXzrwenVP");
				genericMsgScr.init(tutorialMsgString2, null);
				genericMsgScr.transform.position = Util.AssignVecY(genericMsgScr.transform.position, -1.7f);
				genericMsgScr.showButton(false);
			}
		}
	}
	
	/// <summary>
	/// For every sub-location quest of the given episode in the player's current season, pads
	/// rewardsArray with a fixed reward string up to numRewards entries. Quest data is created
	/// first if the player has none. Arrays already holding numRewards or more are left alone; for
	/// example, a count of 1 with numRewards 3 gets two entries added.
	/// </summary>
	private void unlockEpisodesQuests(int episodeIdx, int numRewards) {
		int seasonIdx2 = srvr.my_player.seasonIdx;
		for (int k = 0; k < srvr.seasonsDict[seasonIdx2].myEpisodes[episodeIdx].locationsList.Count; k++)
		{
			for (int i = 0; i < srvr.seasonsDict[seasonIdx2].myEpisodes[episodeIdx].locationsList[k].subLocations.Count; i++)
			{
				String mapObjectId = srvr.seasonsDict[seasonIdx2].myEpisodes[episodeIdx].locationsList[k].subLocations[i].questMapObjectId;
				
				if (player.questsDict.ContainsKey(mapObjectId))
				{
					PlayerQuestData mapObject = player.questsDict[mapObjectId];
					// Same test as Count < numRewards.
					if (mapObject.rewardsArray.Count <= numRewards - 1)
					{
						for (int j = mapObject.rewardsArray.Count; j < numRewards; j++) {
							mapObject.rewardsArray.Add("cQToYC91EU");
						}
					}
				}else {
					player.saveOrCreatePlayerQuestDataOnStart(mapObjectId);
					PlayerQuestData ab = player.questsDict[mapObjectId];
					for (int j = 0; j < numRewards; j++) {
						ab.rewardsArray.Add("cQToYC91EU");
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Locks the screen down to one building: buildings whose first sub-location ID differs from
	/// the argument lose their collider. The watch button, next-quest button and title arrows are
	/// disabled, and the tutorial arrow and top bar mask are shown.
	/// </summary>
	private void disableTutorialColliders(String location) {
		watchEpisodeBtn.GetComponent<Collider>().enabled = false;
		for (int i = 0; i < buildingList.Count; i++)
		{
			if (buildingList[i].locationData.subLocations[0].locationID != location)
				buildingList[i].GetComponent<Collider>().enabled = false;
		}
		nextQuestBtn.enabled = false;
		nextQuestBtn.GetComponent<Collider2D>().enabled = false;
		
		tutArrowImg.gameObject.SetActive(true);
		titleArrowRight.gameObject.SetActive(false);
		titleArrowLeft.gameObject.SetActive(false);
		
		topBarMask.SetActive(true);
	}
	
	
	/// <summary>
	/// Called right after a popup opens. During either tutorial step it moves the arrow to a fixed
	/// point, re-enables then hides the message box, and hides the popup's right arrow so only the
	/// pointed-at control is offered.
	/// </summary>
	private void handleTutorialStateComplete() {
		if (!srvr.my_player.questTutDone)
		{
			tutArrowImg.setPositon(new Vector3(1.57f, -4.0f));
			genericMsgScr.showButton(true);
			genericMsgScr.gameObject.SetActive(false);
			activePopup.arrowRight.gameObject.SetActive(false);
		}else if (tutorial2Mode == 1)
		{
			tutArrowImg.setPositon(new Vector3(-4.8f, -4.0f));
			genericMsgScr.showButton(true);
			genericMsgScr.gameObject.SetActive(false);
			activePopup.arrowRight.gameObject.SetActive(false);
		}
	}
	
	public void handleTutorialMode2ArrowPush() {
	}
	
	/// <summary>
	/// Creates one building and popup per location of the current episode and decides each
	/// building's lock image, timer text or new badge.
	/// </summary>
	public void initEpisode() {
		GameObject buildingGameObject;
		BuildingObj building = null;
		Sprite img;
		
		SeasonMeta season = srvr.seasonsDict[srvr.my_player.seasonIdx];
		EpisodeMeta episode = season.myEpisodes[srvr.my_player.episodeIdx];
		locations = episode.locationsList;
		bool locked = false;
		bool inProgress = true;
		PlayerQuestData mapObject;
		String mapObjectId;
		SubLocationMeta sub0 = (SubLocationMeta)episode.locationsList[0].subLocations[0];
		if ( sub0.episode_name == null){
			// Without an episode name the title falls back to a 1-based number, so episodeIdx 0
			// reads "Episode 1".
			episodeText.text = "Episode " + (player.episodeIdx+1).ToString();
		}else {
			episodeText.text = sub0.episode_name;
		}
		// The season label also serves as the PlayerPrefs key that remembers which building's
		// unlock was already animated.
		seasonText.text = season.myEpisodes[0].locationsList[0].subLocations[0].season_label;

		
		for (int i = 0; i < locations.Count; i++)
		{
			buildingGameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Quests/buildingObj"));
			building = buildingGameObject.GetComponent<BuildingObj>();
			building.quests = this;
			img = Resources.Load<Sprite>("Sprites/Quests/buildings/" + locations[i].imgName);

            // If image failed to load then retrieve it from the server
            if (img != null)
            {
                building.GetComponent<SpriteRenderer>().sprite = img;
            }
            else
            {
                srvr.loadImageToObj(true, building.GetComponent<SpriteRenderer>(), null, locations[i].imgUrl);
            }
			
			// Index of the sub-location matching the suggested quest, passed to the popup; it
			// stays 0 when nothing matches. A later matching building overwrites activeBlding.
			int ja = 0;
			if (srvr.my_player.suggestedQuestMapObjectId != null)
			{
				for (int j = 0; j < locations[i].subLocations.Count; j++)
				{
					if (locations[i].subLocations[j].questMapObjectId == srvr.my_player.suggestedQuestMapObjectId)
					{
						activeBlding = building;
						ja=j;
					}
				}
			}
			
			GameObject popupGameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Quests/popupBG"));
			building.popUp = popupGameObject.GetComponent<PopupObj>();
			building.popUp.init(building, locations[i], this, ja);
			
			buildingList.Add(building);
			
			// Lock decision, in priority order: a future unlock date shows a countdown; an episode
			// past episodeLockIdx in seasons 0 and 1 is locked; in later seasons, an episode past
			// that index or a player below the season's level is locked. Otherwise progression
			// decides.
			if (locations[0].subLocations[0].episodeUnlockDate != DateTime.MinValue && Util.GetRemainingTimeInSeconds(locations[0].subLocations[0].episodeUnlockDate) > 0)
			{
				building.setEpisodeTimerText(locations[0].subLocations[0].episodeUnlockDate);
			}else if(episodeLockIdx <player.episodeIdx  && player.seasonIdx <= 1)
			{
				building.lockImg.enabled = true;
			}else
			{
				if (player.seasonIdx > 1)
				{
					if (episodeLockIdx <player.episodeIdx || player.level < Util.getSeasonLevelUnlockValue(player.seasonIdx))
					{
						building.lockImg.enabled = true;
						building.setupText(building.lockImg.enabled);
						// setupText was already called here, so continue skips the shared call at
						// the end of the loop.
						continue;
					}
				}
				
				
				// The first location in list order with a quest that has no player data or no
				// rewards flips locked. Because locked is never reset, that building and every
				// later one count as locked and the scan is skipped for them.
				if (!locked)
				{
					for (int j = 0; j < locations[i].subLocations.Count; j++)
					{
						mapObjectId = locations[i].subLocations[j].questMapObjectId;
						
						if (player.questsDict.ContainsKey(mapObjectId))
						{
							mapObject = player.questsDict[mapObjectId];
							
							if (mapObject.rewardsArray.Count == 0 && !locked)
							{
								locked = true;
								msgBuildingLock2 = locations[i].name.ToUpper();
							}
						}else if (!locked)
						{
							locked = true;
							msgBuildingLock2 = locations[i].name.ToUpper();
						}
					}
				}
					
				
				if (locked)
				{
					// Only the first locked building is the one to play next. Its lock is removed
					// either by the animation or immediately, and inProgress keeps every later
					// building locked.
					if (inProgress)
					{
						// The stored id differs when this building has not been animated for this
						// season yet. It is then queued for the unlock animation with its lock
						// still showing, and the id is saved so the animation plays only once.
						if (PlayerPrefs.GetString(seasonText.text) != building.locationData.id)
						{
							animLockBuildObj = building;
							building.lockImg.enabled = true;
							PlayerPrefs.SetString(seasonText.text, building.locationData.id);
						}else {
							animLockBuildObj = null;
							building.lockImg.enabled = false;
							// Already animated earlier: the badge is attached straight to the
							// building with its particle child removed. The newBadge field only
							// keeps the last badge created.
							newBadge = (GameObject)Instantiate(Resources.Load("Prefabs/Quests/newQuest"));
							newBadge.transform.position = Util.CopyVec(building.transform.position, badgeX, badgeY);
							newBadge.transform.parent = building.transform;
							Destroy(newBadge.transform.Find("newQuestParticle").gameObject);
						}
						inProgress = false;
					}else {
						building.lockImg.enabled = true;
					}
					
				}else {
					building.lockImg.enabled = false;
				}
			}
			building.setupText(building.lockImg.enabled);
		}
	}
	
	void Update ()
	{
		if (state == s_init)
		{
			init();
		}else if (state == s_lockAnim)
		{
			// Stage 0 records the starting scale and resets the animation values. It reports the
			// achievement when the player reaches the second episode.
			if (subState == 0)
			{
				buildingScaleAmt = animLockBuildObj.transform.localScale.x;
				scaleAmt = 0;
				animAlpha =1;
				subState++;
				if (player.episodeIdx == 1)
				{
					GameCenterUtil.ReportAchievement(Values.ach_newepisodeAndroid, 100f);
				}
			}else if (subState == 1)
			{
				// Stage 1 grows the building every frame until its x scale passes 1.5 times the
				// recorded value.
				scaleAmt = 0.5f * Time.deltaTime;
				animLockBuildObj.transform.localScale = Util.CopyVec(animLockBuildObj.transform.localScale, scaleAmt, scaleAmt, scaleAmt);
				
				if (animLockBuildObj.transform.localScale.x > buildingScaleAmt*1.5) subState++;
			
			}else if (subState == 2)
			{
				// Stage 2 fades the lock image out at 0.5 alpha per second, about two seconds from
				// 1 to 0. It then hides the lock and spawns a fully transparent badge.
				animAlpha -= 0.5f * Time.deltaTime;
				if (animAlpha < 0) {
					animAlpha = 0f;
					subState++;
					animLockBuildObj.lockImg.enabled = false;
					
					newBadge = (GameObject)Instantiate(Resources.Load("Prefabs/Quests/newQuest"));
					newBadge.transform.position = Util.CopyVec(animLockBuildObj.transform.position, badgeX, badgeY);
					newBadge.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, 0f);
				}
				animLockBuildObj.lockImg.material.color = new Color(1f, 1f, 1f, animAlpha);
			}else if (subState == 3)
			{
				// Stage 3 fades the badge in at the same rate.
				animAlpha += 0.5f * Time.deltaTime;
				if (animAlpha > 1) {
					animAlpha = 1f;
					subState++;
				}
				newBadge.GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, animAlpha);
			}else if (subState == 4)
			{
				// Stage 4 shrinks the building until it drops below the recorded size. It then
				// snaps back to exactly that size, clears the animation target and returns to the
				// map.
				scaleAmt = -0.9f * Time.deltaTime;
				animLockBuildObj.transform.localScale = Util.CopyVec(animLockBuildObj.transform.localScale, scaleAmt, scaleAmt, scaleAmt);
			
				if (animLockBuildObj.transform.localScale.x < buildingScaleAmt)
				{
					animLockBuildObj.transform.localScale = new Vector3(buildingScaleAmt, buildingScaleAmt, buildingScaleAmt);
					animLockBuildObj = null;
					setState(Quests.s_map);
				}
			}
			
			
		}else if (Util.handleTouch())
		{
			// A hit goes to the handler for the current state. In s_showMsg any hit closes the
			// message box and returns to the map.
			if (Util.checkForHit(out hit, 40))
			{
				if (state == s_watchEpisode)
				{
					this.videoPopupObj.checkPopupCollision(hit, locations);
				}else if (state == s_map)
				{
					checkMapCollision(hit);
				}else if (state == s_popup)
				{
					activePopup.checkPopupCollision(hit);
				}
				else if (state == s_showMsg)
				{
					genericMsgScr.close();
					setState(Quests.s_map);
				}
			}else
			{
                // Tapping empty space closes the popup only after the first tutorial is done,
                // outside tutorial step 1, while the popup is not moving and while no special
                // store message is shown.
                if (state == s_popup)
                {
                    if (srvr.my_player.questTutDone == true && tutorial2Mode != 1 && !activePopup.moving)
                    {
						if (!topBar.specialStoreMessage.gameObject.activeInHierarchy)
						{
							activePopup.closePopup();
						}else {
							return;
						}
                    }
                }else if (state == s_watchEpisode)
				{
					this.videoPopupObj.closePopup();
				}
			}
		}		
	}
	
	/// <summary>
	/// Checks the tapped object in this order: a building, then a title arrow, then the watch
	/// button.
	/// </summary>
	private void checkMapCollision(RaycastHit hit) {
		if (state == s_map)
		{
			activeBlding = hit.transform.GetComponent<BuildingObj>();
			if (activeBlding != null)
			{
				// A locked building shows one lock message, chosen in priority order: season
				// level, episode reward requirement, countdown, then the building to complete
				// first. isCheat skips the lock check.
				if (activeBlding.lockImg.enabled == true && isCheat == false)
				{
					if (player.level <  Util.getSeasonLevelUnlockValue(player.seasonIdx) && player.seasonIdx > 1)
					{	
						msgSeasonLock = "Reach level " + Util.getSeasonLevelUnlockValue(player.seasonIdx) + " to unlock this season. To level up play Battle or Quest mode.";
						genericMsgScr.init(msgSeasonLock, string.Empty);
					}
					else if (episodeLockIdx < srvr.my_player.episodeIdx)
					{
						// The number of rewards required rises with episode index, using the two
						// thresholds in Values.
						if (srvr.my_player.episodeIdx <= Values.questEpisodeLockIdx1)
						{
							genericMsgScr.init(msgEpisodeLock + "1 reward " + msgEpisodeLock2 + seasonText.text + ".", string.Empty);
						}else if (srvr.my_player.episodeIdx <= Values.questEpisodeLockIdx2)
						{
							genericMsgScr.init(msgEpisodeLock + "2 rewards " + msgEpisodeLock2 + seasonText.text + ".", string.Empty);
						}else {
							genericMsgScr.init(msgEpisodeLock + "3 rewards " + msgEpisodeLock2 + seasonText.text + ".", string.Empty);
						}
					}else if (activeBlding.episodeTimeLockText.gameObject.activeInHierarchy)
					{
						genericMsgScr.init("Episode will unlock in " + activeBlding.episodeTimeLockText.text.Trim() + ".", string.Empty);
					}else 
					{
						genericMsgScr.init(msgBuildingLock + msgBuildingLock2, string.Empty);
					}
					
					Util.AddCloseDialogToBackButton(genericMsgScr.close);
					setState(Quests.s_showMsg);
				}else {
					if (activePopup != null)
					{
						Debug.Log("IS OPEN");
						// Re-tapping the building whose popup is open does nothing. Tapping
						// another building closes the open popup without opening the tapped one.
						if (activePopup.buildingObj == activeBlding)
						{
							return;
						}else {
							activePopup.closePopup();
					        setState(Quests.s_popup);
						}
					}else {
						activePopup = activeBlding.popUp; 
						activePopup.show();
				        setState(Quests.s_popup);
						Util.AddCloseDialogToBackButton(activePopup.closePopup);
						handleTutorialStateComplete();
					}
				}	
		    }else if (hit.transform.GetComponent<ArrowMover>())
			{
				if (hit.transform.GetComponent<ArrowMover>().isLeft)
				{
					// Arrows step one episode back or forward, and updateEpisode handles crossing
					// into a neighbouring season.
					updateEpisode(-1, true);
				}else {
					updateEpisode(1, true);
				}
			}
		}
		
		// Checked even after the building handling above. A hit on the watch button opens the
		// video popup with the 1-based episode number.
		if (hit.transform.name == watchEpisodeBtn.name || state ==	 s_watchEpisode)
		{
			Util.logD("locations[0].subLocations[0].v_amazonURL=" + locations[0].subLocations[0].v_amazonURL);
			this.videoPopupObj.show(srvr.my_player.episodeIdx+1);
			setState(s_watchEpisode);
		}
	}
	
	/// <summary>
	/// With increment false the value is ignored and the current indices are rebuilt. With
	/// increment true, a positive value on the last episode wraps to episode 0 of the next season,
	/// and a negative value on episode 0 goes to the last episode of the previous season. For
	/// example, with five episodes and episodeIdx 4, a value of 1 gives the next season's episode
	/// 0.
	/// </summary>
	public void updateEpisode(int value, bool increment) {
		if (increment)
		{	
			if (value > 0)
			{
				if (player.episodeIdx < srvr.seasonsDict[player.seasonIdx].myEpisodes.Count-1)
				{
					player.episodeIdx += value;
				}else {
					player.episodeIdx = 0;
					player.seasonIdx++;
					episodeLockIdx = srvr.getLockEpisodeIdx(player.seasonIdx);
				}
			}else {
				if (player.episodeIdx > 0)
				{
					player.episodeIdx += value;
				}else {
					player.seasonIdx--;
					player.episodeIdx = srvr.seasonsDict[player.seasonIdx].myEpisodes.Count-1;
					episodeLockIdx = srvr.getLockEpisodeIdx(player.seasonIdx);
				}
			}
		}
		
		eventQuests.checkShowButton();
		initArrows();
		// Popups are separate objects from their buildings, so both are destroyed before the list
		// is cleared and rebuilt.
		for (int i =0; i<buildingList.Count; i++)
		{
			GameObject.DestroyObject(buildingList[i].popUp.gameObject);
			GameObject.DestroyObject(buildingList[i].gameObject);
		}
		
		Destroy(newBadge);
		
		buildingList.Clear();
		initEpisode();
		UpdateMiniMap();
		watchEpisodeBtn.gameObject.SetActive(videoPopupObj.isVisible(locations));
		// initEpisode may have picked a building to animate. Entering s_lockAnim through setState
		// resets subState to 0.
		if (animLockBuildObj != null)
		{
			setState(s_lockAnim);
		}
		// Frees assets and memory left behind by the destroyed buildings and popups.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	/// <summary>
	/// Arrows are re-enabled only outside both tutorials. The left arrow is hidden on the first
	/// episode of the first season offered, and the right arrow on the last episode of the last
	/// season, both computed from the season offsets.
	/// </summary>
	private void initArrows() {
		if (this.tutorial2Mode == 0 && srvr.my_player.questTutDone)
		{
			titleArrowLeft.gameObject.SetActive(true);
			titleArrowRight.gameObject.SetActive(true);
		}
		titleArrowLeft.init();
		titleArrowRight.init();
		
		if (srvr.my_player.episodeIdx <= 0 && srvr.my_player.seasonIdx == (1-srvr.eventSeasonCountOffset)+Values.seasonExpiredOffset)
		{
			titleArrowLeft.gameObject.SetActive(false);
		}
		
		if (srvr.my_player.episodeIdx >= srvr.seasonsDict[srvr.my_player.seasonIdx].myEpisodes.Count-1 && srvr.my_player.seasonIdx == srvr.seasonsDict.Count-srvr.eventSeasonCountOffset )
		{
			titleArrowRight.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Resetting subState here makes every entry into s_lockAnim start at stage 0. Entering s_map
	/// re-enables every building collider, which undoes any tutorial restriction unless it is
	/// applied again afterwards.
	/// </summary>
	public void setState (int newState) {
		subState = 0;
		state = newState;
		if (newState == s_popup || newState == s_watchEpisode)
		{
			disableButtons();
		}else if (newState == s_map)
		{
			initArrows();
			
			for (int i = 0; i < buildingList.Count; i++) {
				buildingList[i].GetComponent<Collider>().enabled = true;
			}
			
		
			watchEpisodeBtn.gameObject.SetActive(this.videoPopupObj.isVisible(locations));
		}
	}
	
	private void disableButtons() {
		
		titleArrowLeft.gameObject.SetActive(false);
		titleArrowRight.gameObject.SetActive(false);
		
		for (int i = 0; i < buildingList.Count; i++) {
			buildingList[i].GetComponent<Collider>().enabled = false;
		}
		
		watchEpisodeBtn.gameObject.SetActive(false);
	}
	
	void showParticle(int type)
	{
		if (type == p_cloud)
		{
			snowParticle.SetActive(false);
			cloudParticle.SetActive(true);
		}else {
			snowParticle.SetActive(true);
			cloudParticle.SetActive(false);
		}
	}
	
	/// <summary>
	/// Picks the background from the first sub-location's map_id. Listed map ids get their own
	/// sprite with clouds; season 1 gets the base map with a tint; everything else gets the snow
	/// map with snow.
	/// </summary>
	private void UpdateMiniMap() {
		EpisodeMeta episode = srvr.seasonsDict[player.seasonIdx].myEpisodes[player.episodeIdx];
		
		string bg = "miniMapBG";
		string bg2 = "snowMap";
		string[] seasons = new string[] { "ukmap", "s3Water","s3Mexico", "s3London", "s3Europe","s3Africa"};
		bool isSeasonAssetParsed = false;
		
		// First parse seasons that use their own image
		for (int i =0; i< seasons.Length; i++)
		{
			if (episode.locationsList[0].subLocations[0].map_id == seasons[i])
			{
				isSeasonAssetParsed = true;
				
				// The sprite is loaded only when the background object's name differs from the
				// target name.
				if (bgImage.name != seasons[i])
				{
					bgImage.sprite = Resources.Load<Sprite>("Sprites/Quests/" + seasons[i]);
					showParticle(p_cloud);
				}
				
				break;
			}
		}
		
		if (!isSeasonAssetParsed)
		{
			// Season 1 map
			if (player.seasonIdx == 1 || episode.locationsList[0].subLocations[0].map_id == "season1")
			{
				if (bgImage.name != bg)
				{
					bgImage.sprite = Resources.Load<Sprite>("Sprites/Quests/" + bg);
					showParticle(p_cloud);
				}
				
				// Now tint images
				float f = 200f;
				mapShades[0] = new Color(1f, 1f, 1f, 1f);
				mapShades[1] = new Color(1f, f/255, 1f, 1f);
				mapShades[2] = new Color(1f, 1f, f/255, 1f);
				mapShades[3] = new Color(f/255, 1f, 1f, 1f);
				mapShades[4] = new Color(f/255, f/255, 1f, 1f);
				mapShades[5] = new Color(1f, f/255, f/255, 1f);
				mapShades[6] = new Color(f/255, 1f, f/255, 1f);
				mapShades[7] = new Color(1f, 1f, 1f, 1f);
				// Shades cycle every eight episodes, so episodeIdx 9 gets shade 1, which has green
				// reduced.
				bgImage.color = mapShades[srvr.my_player.episodeIdx % mapShades.Length];
			}else {
				bgImage.color = new Color(1f, 1f, 1f, 1f);
				
				if (bgImage.name != bg2)
				{
					bgImage.sprite = Resources.Load<Sprite>("Sprites/Quests/" + bg2);
					showParticle(p_snow);
				}
			}
		}
	}
	
}
