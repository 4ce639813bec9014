/*
 * Shows a quest popup for one map location, with one page per sub-location, and starts the chosen
 * game. init fills the popup while it is hidden and records its resting position. show then flies
 * the popup out of the building while growing it, and Update steps that flight each frame. Taps
 * passed to checkPopupCollision turn pages or spend energy and launch a scene or the
 * hidden-objects game. That game's result updates the player's quest stats and opens a rewards
 * window with replay, next and back actions.
 */
using UnityEngine;
using Undead.HiddenObjects;
using Undead.UI.UIPanels;

public class PopupObj : MonoBehaviour {

	/// <summary>
	/// maxStars bounds every loop over stars, so it must not exceed that array's length of 3.
	/// </summary>
	private int maxStars = 3;
	private TextMesh pageNumber;
	private TextMesh heading;
	private TextMesh roomName;
	private TextMesh rewards;
	private TextMesh gameType;
	public ArrowMover arrowLeft, arrowRight;
	private SpriteRenderer[] stars = new SpriteRenderer[3];
	public int pages = 1;
	private SpriteRenderer roomImage;
	public btnWobble playButtonWobble;
	public Quests q;
	/// <summary>
	/// Indexed by gameTypeID - 1: an ID of 1 shows "Match 3" and an ID of 4 shows "Hidden Objects".
	/// </summary>
	private string[] gameTypes = new string[]{"Match 3","Memory Game","Deck Battle", "Hidden Objects"};
	
	public BuildingObj buildingObj;
	public SubLocationMeta subLocationData;
	public LocationMeta locationData;
	private PlayerQuestData playerQuestData;
	private ServerData srvr;
	public SpriteRenderer locImg;
	/// <summary>
	/// moveTo is the resting position and finalSize the full scale; show captures both and
	/// closePopup restores both.
	/// </summary>
	private Vector3 moveTo,finalSize;
	public Vector3 startPos;
	public bool moving;
	private float speed;
	private float totalDistance;
	private TopBar_Canvas topBar;
	private int curPageIdx;

	private GameSound sounds;
	private RewardsPF rewardsWindow;
	/// <summary>
	/// The prefab is instantiated on first use, and the same window is reused for every later
	/// result.
	/// </summary>
	private RewardsPF RewardsWindow { get { if (rewardsWindow == null) rewardsWindow = ((GameObject)Instantiate(Resources.Load("Prefabs/Reward/rewardWindow"))).GetComponent<RewardsPF>(); return rewardsWindow; } }

	void Start ()
	{
		topBar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
	}

	
	// Update is called once per frame
	void Update () {
		if (moving)
		{
			// speed is a per-frame step, not scaled by Time.deltaTime, and it grows 10% each
			// frame: 0.1, then 0.11, then 0.121.
			transform.position = Vector3.MoveTowards(transform.position, moveTo, speed);
			float curDistance = Vector3.Distance(transform.position, moveTo);
			// Scale follows the share of distance covered. With totalDistance 5 and 2 left,
			// scalePct is 0.6 and the popup is at 60% of finalSize.
			float scalePct = (totalDistance - curDistance) / totalDistance;
			Util.logD("moving and scaling popup totalDistance=" + totalDistance + " curDistance=" + curDistance + " %=" + scalePct);
			transform.localScale = new Vector3(scalePct * finalSize.x, scalePct * finalSize.y, 1.0f);
			speed *= 1.1f;
			// MoveTowards lands exactly on the target, so the distance does reach 0. Only then are
			// the arrows and the play button started.
			if (curDistance == 0)
			{
				moving = false;
				arrowLeft.init();
				arrowRight.init();
				playButtonWobble.init();
			}
		}
	}
	
	/// <summary>
	/// Finds children by name; stars are looked up as star1 to star3 under starBG and stored at
	/// indexes 0 to 2.
	/// </summary>
	private void initChildren()
	{
		pageNumber = transform.Find ("pageNumber").gameObject.GetComponent<TextMesh> ();	
		heading = transform.Find ("heading").gameObject.GetComponent<TextMesh> ();
		roomName = transform.Find ("roomName").gameObject.GetComponent<TextMesh> ();
		rewards = transform.Find ("rewards").gameObject.GetComponent<TextMesh> ();
		gameType = transform.Find ("gameType").gameObject.GetComponent<TextMesh> ();
		arrowLeft = transform.Find ("arrowLeft").gameObject.GetComponent<ArrowMover> ();
		arrowRight = transform.Find ("arrowRight").gameObject.GetComponent<ArrowMover> ();
		roomImage = transform.Find ("roomImage").gameObject.GetComponent<SpriteRenderer> ();
		playButtonWobble = transform.Find ("playButton").gameObject.GetComponent<btnWobble> ();
		
		for (int idx=1; idx <= maxStars; idx++)
		{
			stars[idx - 1] = transform.Find ("starBG").gameObject.transform.Find ("star" + idx).GetComponent<SpriteRenderer>();
		}
	}
	
	void initSubLocationData()
	{
		// curPageIdx lies within 0..pages-1: setArrows hides the arrow past either end.
		subLocationData = locationData.subLocations[curPageIdx];
		// A sub-location with no entry has never been played, so it shows 0 rewards and three
		// black stars.
		if (srvr.my_player.questsDict.ContainsKey (subLocationData.questMapObjectId)) {
			playerQuestData = srvr.my_player.questsDict [subLocationData.questMapObjectId];
		} else {
			playerQuestData = null;
		}

		string progressText = "0";
		if(playerQuestData != null)
		{
			progressText = "" + playerQuestData.rewardsArray.Count;
			// set stars
			for (int idx=0; idx < maxStars; idx++)
			{
				// Earned stars are drawn white and the rest black; for example, numStars 2 lights
				// the first two.
				if (idx < playerQuestData.numStars)
				{
					stars[idx].color = new Color(1,1,1,1);
				}
				else
				{
					stars[idx].color = new Color(0,0,0,1);
				}
			}
		}
		else
		{
			for (int idx=0; idx < maxStars; idx++)
			{
				stars[idx].color = new Color(0,0,0,1);
			}
		}

		// Each page turn also stores the visible page as the player's sub-location index.
		q.srvr.my_player.subLocationIdx = curPageIdx;
		pageNumber.text = "" + (curPageIdx + 1) + "/" + pages;
		heading.text = locationData.name;
		// The popup is briefly activated so the heading can wrap; a hidden one stays hidden until
		// show() is called, a shown one (a page turn) stays shown.
		bool shown = gameObject.activeSelf;
		gameObject.SetActive (true);
		heading.gameObject.GetComponent<TextMeshWrap> ().wrapText (locationData.name);
		gameObject.SetActive (shown);
		
		roomName.text = subLocationData.subLocationName;
		rewards.text = "Rewards: " + progressText + "/" + subLocationData.rewardsList.Count;
		gameType.text = "Game: " + gameTypes [subLocationData.gameTypeID - 1];
		setArrows ();
		locImg = transform.Find ("roomImage").gameObject.GetComponent<SpriteRenderer> ();
		// A sprite bundled under Resources is used when one exists; otherwise the image is loaded
		// from bgImgUrl.
		Sprite sprite = Resources.Load<Sprite> ("Sprites/Quests/subLocations/" + subLocationData.bgImgName);
		if(sprite != null)
		{
			locImg.sprite = sprite;
		}
		else
		{
			srvr.loadImageToObj (true, locImg, null, subLocationData.bgImgUrl);
		}
	}

	void setArrows()
	{
		// An arrow shows only where there is a page to turn to, which keeps curPageIdx in range.
		arrowLeft.gameObject.SetActive (curPageIdx > 0);
		arrowRight.gameObject.SetActive (curPageIdx < pages - 1);
	}


	/// <summary>
	/// Leaves the popup hidden; only show makes it visible.
	/// </summary>
	public void init(BuildingObj activeBlding, LocationMeta locationData, Quests quest, int curPageIdx)
	{
		if (GameObject.Find("soundObj") != null)
		{
			sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
		}
		q = quest; 
		srvr = ServerData.Instance;
		gameObject.SetActive (false);
		
		buildingObj = activeBlding;
		buildingObj.init(locationData);
		
		this.curPageIdx = curPageIdx;
		this.locationData = locationData;
		
		pages = locationData.subLocations.Count;
		
		// Must come before initSubLocationData, which writes to the text meshes, stars and arrows
		// found here.
		initChildren();
		
		initSubLocationData ();
		
		// The building is placed on the scene object named by the location id when one exists,
		// otherwise at the location's stored coordinates.
		GameObject locObj = GameObject.Find (locationData.id);
		if(locObj != null)
		{
			buildingObj.transform.position = locObj.transform.position;
		}
		else
		{
			buildingObj.transform.position = new Vector3 (locationData.posX, locationData.posY, 0);
		}
		
		// This position becomes the end point of every show animation.
		startPos = transform.position;

	}
	
	public void show()
	{
		if (sounds)
		{
			sounds.PlayTabSound();
		}
		q.srvr.my_player.locationIdx = buildingObj.locationData.locationIdx;
		q.srvr.my_player.subLocationIdx = curPageIdx;
		gameObject.SetActive (true);
		Vector3 tmpEndPos = Util.CopyVec(startPos);
		// The scale at this moment is taken as full size. closePopup restores it, so a popup
		// closed mid-flight still reports full size here.
		finalSize = transform.localScale;
		
		// For a building whose x is above 0, the target comes from Util.AssignVec given the
		// negated x of startPos.
		if (buildingObj.transform.position.x > 0)
		{
			tmpEndPos = Util.AssignVec(gameObject, tmpEndPos.x * -1);
		}
		
		transform.position = buildingObj.transform.position;
		transform.localScale = Vector3.zero;
		moveToPos (tmpEndPos);
		
		// totalDistance is measured after this first step, so scalePct in Update reaches exactly 1
		// on arrival.
		transform.position = Vector3.MoveTowards(transform.position, moveTo, speed);
		totalDistance = Vector3.Distance(transform.position, moveTo);
		moving = true;
	}
	
	public void moveToPos(Vector3 pos)
	{
		moveTo = pos;
		speed = .1f;
	}
	
	/// <summary>
	/// Returns true when the hit belongs to the popup (an arrow, the play button or the background)
	/// and false otherwise.
	/// </summary>
	public bool checkPopupCollision(RaycastHit hit)
	{
		Util.logD ("checkPopupCollision=" + hit.collider.tag);
		if (hit.collider.tag == "arrowRight")
		{
			curPageIdx++;
			initSubLocationData();
			q.handleTutorialMode2ArrowPush();
			return true;
		}
		else if (hit.collider.tag == "arrowLeft")
		{
			curPageIdx--;
			initSubLocationData();
			return true;
		}
		else if (hit.collider.tag == "playBtn")
		{

			// xp_req is the energy cost. The popup closes and energy is spent before the game
			// starts.
			if (srvr.my_player.energy_current >= subLocationData.xp_req) {
					closePopup ();
					srvr.my_player.SubtractEnergy (subLocationData.xp_req);
					topBar.ChangeEnergy ();

					// The countdown starts when this game takes energy from full, the value at which
					// SubtractEnergy resets the timer.
					if (srvr.my_player.energy_current + subLocationData.xp_req == srvr.my_player.energy_max)
					{
					    // For example, with energy_max 30 and xp_req 5, a play from 30 leaves 25,
					    // and 25 + 5 = 30 starts the countdown; a play from 28 does not.
					    topBar.TriggerEnergyCountDown();
					}

					if (q.tutorial2Mode == 1)
					{
						// Playing during tutorial step 1 clears the stored tutorial flag.
						PlayerPrefs.SetInt ("tutorial2Mode", 0);
					}
					
					srvr.my_player.saveOrCreatePlayerQuestDataOnStart (subLocationData.questMapObjectId);
					
					// Battles load only when Values.IsReadyForBattle returns true. Type 4 runs in
					// place, and other types load the scene at Values.scenes[gameTypeID - 1].
					if (subLocationData.gameTypeID - 1 == Values.scn_battle)
					{
						if (Values.IsReadyForBattle())
						{
							Util.loadBattleScene(false);
						}
					} 

					else if (subLocationData.gameTypeID == 4) 
					{
						PlayHiddenObjectsGame(subLocationData);
					}
					else 
					{
						Util.loadScene(Values.scenes [subLocationData.gameTypeID - 1]);
					}
			}
			else {
				// With too little energy, the popup stays open and the store message is shown
				// instead.
				topBar.LoadSpecialStoreMessage();
			}
			
			return true;
		}
		else if (hit.collider.tag == "popupBG")
		{
			// Background taps count as handled but trigger nothing.
			return true;
		}
		return false;
	}
	
	public void closePopup()
	{
		// Scale and position go back to their resting values, so the next show starts from full
		// size.
		gameObject.SetActive (false);
		transform.localScale = finalSize;
		transform.position = moveTo;
		q.activePopup = null;
		Util.ResetPhysicalBackButton();
		q.setState(Quests.s_map);
	}

    /// <summary>
    /// Play the Hidden Objects game.
    /// </summary>
    /// <param name="subLocationData"></param>
    private void PlayHiddenObjectsGame(SubLocationMeta subLocationData)
    {
        // Starts a session with the sub-location's miscellaneousData. The first callback handles
        // the session's end, and the second handles time bought with gold.
        HiddenObjectsController.Play("Quests", subLocationData.miscellaneousData, (HiddenObjectsSession session) =>
        {
            // The entry is read by key without a check, so the quest record must already be in
            // questsDict when the session ends.
            PlayerQuestData playerQuestData = ServerData.Instance.my_player.questsDict[subLocationData.questMapObjectId];

            switch (session.State)
            {
                case HiddenObjectsSessionState.Won:
                    Debug.Log("WE WON!!!");

                    // calculate the number of stars earned
                    int earnedStars = 3;

                    // calculate the reward cards
                    string rewardCardId = null;
                    if (playerQuestData != null)
                    {
                        Debug.Log("PlayerQuestData Id: " + playerQuestData.objectId);
                        // grant rewards
                        // NOTE: this contains the total number of rewards earned for this quest (human + AI)
                        if (playerQuestData.rewardsArray.Count < subLocationData.rewardsList.Count)
                        {
                            rewardCardId = subLocationData.rewardsList[playerQuestData.rewardsArray.Count];
                            playerQuestData.rewardsArray.Add(rewardCardId);
                        }
                        else
                        {
                            // since this is a replay, we want to reward random cards
                            while (rewardCardId == null)
                            {
                                // The draw repeats until it hits a card whose rarity is at most
                                // Values.rarityCommon.
                                int randomIndex = Random.Range(0, srvr.cardsMetaArtifactsList.Count);
                                if (srvr.cardsMetaArtifactsList[randomIndex].rarity <= Values.rarityCommon)
                                {
                                    rewardCardId = srvr.cardsMetaArtifactsList[randomIndex].objectID;
                                }
                            }
                        }

                        // update player stats
                        // numStars
                        if (earnedStars > playerQuestData.numStars)
                        {
                            playerQuestData.numStars = earnedStars;
                        }

                        // numWins
                        playerQuestData.numWins++;

                        // save everything
                        playerQuestData.saveOrCreateServerObject(subLocationData.questMapObjectId);
                    }
                    else
                    {
                        Debug.LogWarning("PlayerQuestData is Null");
                    }

                    // in case there no no cards left to reward,
                    // so that the reward window won't display a ? for the reward icon
                    if (ServerData.Instance.cardsMetaList.ContainsKey(rewardCardId) == false)
                    {
                        rewardCardId = null;
                    }

                    // show reward window
                    RewardsWindow.init(subLocationData.rewardSilver, subLocationData.rewardGold, subLocationData.rewardXP, true, rewardCardId);
                    RewardsWindow.setQuestResults(true, 3,
                        // Replay callback
                        delegate ()
                        {
                            // Replay uses the popup's subLocationData field, while play next
                            // reuses this call's argument. Both act only if the player has enough
                            // energy.
                            ReplayHiddenObject();
                        },
                        false,
                        // Play next callback
                        delegate ()
                        {
                            if (ServerData.Instance.my_player.energy_current >= subLocationData.xp_req)
                            {
                                ServerData.Instance.my_player.SubtractEnergy(subLocationData.xp_req);
                                ServerData.Instance.my_player.saveOrCreatePlayerQuestDataOnStart(subLocationData.questMapObjectId);
                                PlayHiddenObjectsGame(subLocationData);
                            }
                            else
                            {

                            }
                        },
                        // Back (to Quests) callback
                        delegate ()
                        {
                            HiddenObjectsController.Close();
                        });
                    break;

                case HiddenObjectsSessionState.Lost:
                    Debug.Log("WE LOST.");

                    if (playerQuestData != null)
                    {
                        // update player stats
                        // numLoses
                        playerQuestData.numLoses++;

                        // save everything
                        playerQuestData.saveOrCreateServerObject(subLocationData.questMapObjectId);
                    }
                    else
                    {
                        Debug.LogWarning("PlayerQuestData is Null");
                    }

                    // show reward window
                    RewardsWindow.init(subLocationData.rewardSilver, subLocationData.rewardGold, (subLocationData.rewardXP / 2), true);
                    RewardsWindow.setQuestResults(false, 0,
                        // Replay callback
                        delegate ()
                        {
                            ReplayHiddenObject();
                        },
                        false,
                        // Play next callback
                        delegate ()
                        {
                            if (ServerData.Instance.my_player.energy_current >= subLocationData.xp_req)
                            {
                                ServerData.Instance.my_player.SubtractEnergy(subLocationData.xp_req);
                                ServerData.Instance.my_player.saveOrCreatePlayerQuestDataOnStart(subLocationData.questMapObjectId);
                                PlayHiddenObjectsGame(subLocationData);
                            }
                            else
                            {

                            }
                        },
                        // Back (to Quests) callback
                        delegate ()
                        {
                            HiddenObjectsController.Close();
                        });
                    break;

                case HiddenObjectsSessionState.Abandoned:
                    HiddenObjectsController.Close();
                    break;
            }
        },
        (int purchaseTimeCost, System.Action<bool> callback) =>
        {
            // The gold is subtracted and the player saved, and the purchase is always reported to
            // the controller as successful.
            ServerData.Instance.my_player.SubtractGold(purchaseTimeCost);

            // well, we need to attempt a save anyway,
            // atleast to sync NumTimesTimeStopUsed.
            ServerData.Instance.my_player.savePlayer();

            callback.Invoke(true);
        });
    }

    /// <summary>
    /// Replay the same Hidden Object.
    /// </summary>
    void ReplayHiddenObject()
    {
        // Spends energy, saves the quest start and reruns the game for the sub-location shown in
        // the popup; with too little energy nothing happens.
        if (ServerData.Instance.my_player.energy_current >= this.subLocationData.xp_req)
        {
            ServerData.Instance.my_player.SubtractEnergy(this.subLocationData.xp_req);
            ServerData.Instance.my_player.saveOrCreatePlayerQuestDataOnStart(this.subLocationData.questMapObjectId);
            PlayHiddenObjectsGame(this.subLocationData);
        }
        else
        {

        }
    }
}
