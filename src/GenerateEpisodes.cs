/*
 * Builds the episode selection screen for the season in my_player.seasonIdx, which every method
 * here reads and changes. Start handles the tutorial setup: it forces season 1 and starts the
 * arrow timer. Update does nothing until the server has initialised. Its first pass sizes the
 * layout from the screen's aspect ratio and calls GenerateButtons; later passes treat touches on
 * the season arrows as season switches. resetEpisodes destroys the buttons and clears runOnce, so
 * the next Update rebuilds them for the new season. The season reset button opens a dialog,
 * disables every episode button while it is up, and turns them back on one second after it closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GenerateEpisodes : MonoBehaviour
{
	public GameObject episodeButton, seasonReset;
	public Image lineImage, lockImage, arrowImage;
	public arrowBounce arrow;
	
	public int season;
	
	public GameObject forwardLine;
	public GameObject backwardLine;
	public GameObject topPanel;
	public GameObject botPanel;
	public GameObject midPanel;
	public HorizontalLayoutGroup midPanelLayOut;
	private float width;
	private float spacing;
	
	public RectTransform scrollPanelTrans;
	
	/// <summary>
	/// Every generated button, the reset button included, in build order; setCollidersState toggles
	/// them and resetEpisodes clears the list.
	/// </summary>
	public List<GameObject> episodes = new List<GameObject>();
	/// <summary>
	/// Lock index for the current season: in most cases, episodes above it are drawn locked, and
	/// the reset dialog compares it with the episode count.
	/// </summary>
	private int episodeLockIdx;
	private bool runOnce = false;

	private ServerData srvr;
	public ScrollRect scrollRect;
	public GameObject topBarMask;
	public GameObject canvasMask;
	public GenericMsgScr tutorialMsgScr;
	public BoxCollider2D backBtn;
	public BoxCollider2D nextQuestBtn;
	/// <summary>
	/// When this is 1, tutorial mode stays on even after the quest tutorial is done.
	/// </summary>
	private int tutorial2Mode;

	private string tutorialMsg = "something strange is going on in London. tap on the first episode to find out";
	private string tutorialMsg2 = "welcome back to the quest mode. let's play another quest game. tap on the first episode";
	/// <summary>
	/// Reference aspect ratio; at exactly 1.33 the buttons are 230 wide with -35 spacing.
	/// </summary>
	private float baseRatio = 1.33f;
	private float baseWidth = 230;
	private float baseSpacing = -35;
	
	private bool debugMode = false;
	
	/// <summary>
	/// Set only in tutorial mode; the arrow appears on the frame this passes zero.
	/// </summary>
	private float timer = 0;
	
	private RaycastHit hit; 

	public arrowBounce seasonArrowLeft, seasonArrowRight;
	public Text seasonText;
	
	public EventQuests eventQuests;
	
	public GenericMsgScr twoBtnDialog;

	void Start()
	{
		srvr		= ServerData.Instance;
		tutorial2Mode = PlayerPrefs.GetInt("tutorial2Mode", tutorial2Mode);
		hit	 		= new RaycastHit();

		eventQuests.init(eventQuestBtnCallback);

		if(Values.music == null && Util.backButtonLastScene == Values.scenes[Values.scn_homeScreen])
		{
			debugMode = true;
		}
		
		if(GameObject.Find("musicObj") != null) 
		{
			GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.grandGuinol);
		}

		ChatButton chatBtn = FindObjectOfType(typeof(ChatButton)) as ChatButton;

		if(isEnabledTutorial())
		{
			// The tutorial always uses season 1, and this is set before Update builds anything.
			srvr.my_player.seasonIdx = 1;
			if(chatBtn)
			{
				chatBtn.GetComponent<Button>().interactable = false;
			}
			
			if (ServerData.Instance.my_player.pvpTutFirst)
			{
          		Dictionary<string, object> custom = new Dictionary<string, object>();
          		custom.Add("Stage", "Match3 Tutorial"); 
          		Util.LogEvents( Values.al_tutorialEvent, custom);
          	}
	
			timer = 0.3f;
			
		}
		if(chatBtn)
		{
			chatBtn.gameObject.SetActive(true);
		}
	}

	void Update()
	{
		// The arrow countdown and the first build both wait here until the server finishes
		// initialising.
		if(!Values.serverInitComplete())
		{
			return;
		}
		
		if(timer > 0)
		{
			timer -= Time.deltaTime;
			
			if(timer <= 0)
			{
				arrow.gameObject.SetActive(true);
				// Top panel child 0 is episode 0, since even indices go to the top panel.
				Vector3 pos = topPanel.transform.GetChild(0).transform.position;
				pos.y -= 0.75f;
				pos.x += 1.5f;
				
				arrow.setPositon(pos);
			}
		}
		
		if(!runOnce)
		{
			RectTransform rt = GetComponent<RectTransform>();
	
			rt.offsetMin = new Vector2(0.5f, 0f);
			rt.offsetMax = new Vector2(-341.5f, 0f);
			
			float curRatio = (float)Screen.width/(float)Screen.height;
			// For 16:9 (about 1.778): (1.778-1.33)/0.1 = 4.48, so width is about 230-29.9 = 200.1
			// and spacing is about -35-14.8 = -49.8.
			width = baseWidth - ((curRatio - baseRatio)/0.1f) * 6.67f;
			spacing = baseSpacing - ((curRatio - baseRatio)/0.1f) * 3.3f;
			midPanelLayOut.spacing = spacing;
			
			episodeLockIdx = srvr.getLockEpisodeIdx(srvr.my_player.seasonIdx);

			// One button per episode, plus one more at the end for season reset.
			GenerateButtons(srvr.seasonsDict[srvr.my_player.seasonIdx].myEpisodes.Count + 1);
			
			eventQuests.checkShowButton();

			seasonArrowInit();
			
			if(isEnabledTutorial())
			{
				seasonArrowLeft.gameObject.SetActive(false);
				seasonArrowRight.gameObject.SetActive(false);
			}
			else
			{
				// Outside the tutorial, the content's local x becomes twice the screen width plus
				// its pivot share of its own width.
				scrollPanelTrans.localPosition = new Vector3(   (Screen.width*2) + (scrollPanelTrans.pivot.x * scrollPanelTrans.rect.width), 
				scrollPanelTrans.localPosition.y, scrollPanelTrans.localPosition.z);
			}
			
			runOnce = true;
		}
		else if(Util.handleTouch() && Util.checkForHit(out hit, 20))
		{
			arrowBounce ab = hit.transform.GetComponent<arrowBounce>();
			if(ab != null)
			{
				// The left arrow is told apart from the right one by its negative local x.
				if(ab.transform.localPosition.x < 0)
				{
					// Lower bound on the season index: with both offsets at 0, the index can go
					// down only to 1. seasonArrowInit uses the same test to show the left arrow.
					if(srvr.my_player.seasonIdx > 1 - srvr.eventSeasonCountOffset + Values.seasonExpiredOffset)
					{
						srvr.my_player.seasonIdx--;
						resetEpisodes();
					}
				}
				else
				{
					// Upper bound: the season count minus the event offset.
					if(srvr.my_player.seasonIdx < srvr.seasonsDict.Count - srvr.eventSeasonCountOffset)
					{
						srvr.my_player.seasonIdx++;
						resetEpisodes();
					}				
				}
			}
		}
	}
	
	void eventQuestBtnCallback()
	{
		// Index 0 is the event quests season; with both offsets at 0 it hides the left arrow,
		// because 0 is not above 1.
		srvr.my_player.seasonIdx = 0;
		resetEpisodes();
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame; the rebuild waits for the next Update, because
	/// runOnce is cleared last.
	/// </summary>
	void resetEpisodes()
	{
		foreach (Transform child in topPanel.transform)
		{
		    Destroy(child.gameObject);
		}	
		foreach (Transform child in midPanel.transform)
		{
		    Destroy(child.gameObject);
		}
		foreach (Transform child in botPanel.transform)
		{
		    Destroy(child.gameObject);
		}
		
		RectTransform rt = GetComponent<RectTransform>();
		
		eventQuests.checkShowButton();
		episodes.Clear();
		seasonArrowInit();

		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		runOnce = false;
	}
	
	void seasonArrowInit()
	{
		SeasonMeta temp = srvr.seasonsDict[srvr.my_player.seasonIdx];

		// The season label comes from the first sublocation of the first episode, so every season
		// must have at least one episode with one location.
		seasonText.text = temp.myEpisodes[0].locationsList[0].subLocations[0].season_label;
		
		if(srvr.my_player.seasonIdx > 1 - srvr.eventSeasonCountOffset + Values.seasonExpiredOffset)
		{
			seasonArrowLeft.gameObject.SetActive(true);
		}
		else
		{
			seasonArrowLeft.gameObject.SetActive(false);
		}
		
		if(srvr.my_player.seasonIdx < srvr.seasonsDict.Count - srvr.eventSeasonCountOffset)
		{
			seasonArrowRight.gameObject.SetActive(true);
		}
		else
		{
			seasonArrowRight.gameObject.SetActive(false);
		}

		seasonArrowLeft.resetPos();
		seasonArrowRight.resetPos();
	}
	
	private bool isEnabledTutorial()
	{
		return (!srvr.my_player.questTutDone || tutorial2Mode == 1);
	}

	/// <summary>
	/// Buttons alternate between panels: even indices go to the top, odd ones to the bottom, and
	/// the middle panel gets a connector between neighbours but none after the last. With amount 5,
	/// buttons 0, 2 and 4 go on top, 1 and 3 go below, and 4 connectors are made.
	/// </summary>
	public void GenerateButtons(int amount)
	{
		// Runs after Update set offsetMax, and replaces its x with a width scaled for this amount.
		ScalePanel(amount);
		
		float myScale = 0.07f;
		
		Vector2 ep1OverTile1 = new Vector2(0.125f, 0.362f);
		Vector2 ep2UnderTile3 = new Vector2(0.19f, 0.71f);
		Vector2 ep3UnderTile1 = new Vector2(0.24f, 0.362f); 
		Vector2 ep4UnderTile9 = new Vector2(0.315f, 0.71f);
	
		SeasonMeta season = srvr.seasonsDict[srvr.my_player.seasonIdx];
		int realEpisodeAmt = season.myEpisodes.Count;

		for(int x=0; x<amount; x++)
		{
			GameObject temp = Instantiate(episodeButton);
			
			string imageResString = null;
			Sprite imageResSprite = null;
			
			// The extra last index is the reset button; its text shows the season's reset cost.
			if(x == realEpisodeAmt)
			{
				temp = Instantiate(seasonReset);
				imageResString = "Sprites/EpisodeMenu/resetEpisode";
				imageResSprite = Resources.Load<Sprite>(imageResString);				
				
				temp.GetComponentInChildren<Text>().text = "" + srvr.my_player.getSeasonResetCost(srvr.my_player.seasonIdx);
			}
			else if (srvr.my_player.seasonIdx == 1)
			{
				imageResString = "Sprites/EpisodeMenu/episode"+(x+1);
				imageResSprite = Resources.Load<Sprite>(imageResString);				
			}
			
			temp.name = "Episode " + x;
			

			
			// If there is no sprite, the image loads from the episode's URL; the reset button has
			// no episode, so it keeps its prefab image.
			if(imageResSprite == null)
			{
				System.Uri imageURL = null;
				
				if(x < season.myEpisodes.Count)
				{
					imageURL = season.myEpisodes[x].locationsList[0].subLocations[0].episodeImgURL;
				}
				
				if(imageURL != null)
				{
					srvr.loadImageToObj(true, null, temp.GetComponent<Image>(), imageURL);
				}
			}
			else
			{
				temp.GetComponent<Image>().sprite = imageResSprite;
			}
			
			EpisodeValue script = temp.GetComponent<EpisodeValue>();

			System.DateTime unlock = System.DateTime.MinValue;
			if(x < season.myEpisodes.Count)
			{	
				unlock = season.myEpisodes[x].locationsList[0].subLocations[0].episodeUnlockDate;
				script.setEpisodeTimerText(unlock);
			}

			if(x == realEpisodeAmt)
			{
				temp.GetComponent<Button>().onClick.AddListener (() => handleButtonSeasonReset());
			}
			else
			{
				// The copy gives each listener its own index, because a for loop's variable is
				// shared by all its closures.
				int xValue = script.episodeValue = x;
				temp.GetComponent<Button>().onClick.AddListener (() => LoadEpisode(xValue));
			}			
			
			LayoutElement le = temp.AddComponent<LayoutElement>();
			le.minWidth = width;
			le.preferredWidth = width;
			temp.transform.SetParent(transform.GetChild(0), false);

			episodes.Add(temp);

			// Locked when: in season 0 or 1 the index is above the lock index; or the unlock date
			// is still ahead; or this is the reset button and not every episode is unlocked; or,
			// in seasons above 1, the index is above the lock index or the player's level is below
			// the season's unlock level. Example: season 1, 3 episodes, lock index 1 locks episode
			// 2 and the reset button (1 < 3).
			if(((x > episodeLockIdx) && srvr.my_player.seasonIdx <= 1) || 
				(Util.GetRemainingTimeInSeconds(unlock) > 0|| (  ((x == realEpisodeAmt) && (episodeLockIdx < realEpisodeAmt)) || (srvr.my_player.seasonIdx > 1 && ((x > episodeLockIdx || srvr.my_player.level < Util.getSeasonLevelUnlockValue(srvr.my_player.seasonIdx)  ) )))))
			{
				GameObject lockObj = Instantiate(lockImage.gameObject);
				lockObj.SetActive(true);
				lockObj.transform.SetParent(temp.transform, false);
			}
			
			
			// Tutorial setup runs once, on the first button: scrolling, back and next are blocked,
			// and the masks and message are shown.
			if(isEnabledTutorial() && x == 0)
			{
				scrollRect.enabled = false;
				canvasMask.SetActive(true);
				topBarMask.SetActive(true);
				if(!srvr.my_player.questTutDone)
				{
					tutorialMsgScr.init(tutorialMsg, null);
				}
				else
				{
					tutorialMsgScr.init(tutorialMsg2, null);
				}
				
				backBtn.enabled = false;
				nextQuestBtn.enabled = false;
			}

			if(x % 2 == 0)
			{
				temp.transform.SetParent(topPanel.transform, false);
				
				if(x != amount-1)
				{
					GameObject temp2 = Instantiate(forwardLine);
					temp2.transform.SetParent(midPanel.transform, false);
				}
			}
			else
			{
				temp.transform.SetParent(botPanel.transform, false);
				
				if(x != amount-1)
				{
					GameObject temp2 = Instantiate(backwardLine);
					temp2.transform.SetParent(midPanel.transform, false);
				}
			}
		}
		

	}
	
	void handleButtonSeasonReset()
	{
		twoBtnDialog.gameObject.transform.position = Vector3.zero;
		tutorialMsgScr.gameObject.transform.position = Vector3.zero;
		
		// A real reset is offered only when the lock index has reached the episode count;
		// otherwise an info message names the season. Either way, closing the dialog re-enables
		// the buttons.
		if(episodeLockIdx >= srvr.seasonsDict[srvr.my_player.seasonIdx].myEpisodes.Count)
		{
		
			string msg1 = "Are you sure you want to reset all your progress for this season?";
		
			twoBtnDialog.init(msg1, "Yes", "No", resetSeason, waitThenActivateStart);
		}
		else
		{
			
			string msg1 = "Season Reset will allow you to replay all episodes and receive their original rewards." + System.Environment.NewLine + " Receive all "+srvr.seasonsDict[srvr.my_player.seasonIdx].myEpisodes[0].locationsList[0].subLocations[0].season_label+" rewards to unlock.";
		
			tutorialMsgScr.init(msg1, string.Empty, waitThenActivateStart);
		}
		// Episode buttons stay off while the dialog is open.
		setCollidersState(false);
	}
	
	void resetSeason()
	{
		Util.showLoading(null);
		srvr.my_player.resetSeason(srvr.my_player.seasonIdx, onResetSeasonComplete);
	}
	
	void onResetSeasonComplete(string response, bool success, bool showMessage)
	{
		Util.hideLoading(null);
		
		// Without a message the buttons come back after the delay; after a successful reset,
		// pressing OK reloads the episode selection scene.
		if(showMessage)
		{
			if(success)
			{
				tutorialMsgScr.init(response, string.Empty, resetScene);
			}
			else
			{
				tutorialMsgScr.init(response, string.Empty, waitThenActivateStart);
			}		
		}
		else
		{
			waitThenActivateStart();
		}		
	}
	
	void resetScene()
	{
		Util.loadScene(Values.scenes[Values.scn_epiSelection]);
	}
	
	void waitThenActivateStart()
	{
		StartCoroutine(waitThenActivate());
	}
	
	private IEnumerator waitThenActivate()
	{
		// One second passes before the buttons are enabled again.
		yield return new WaitForSeconds(1);
		
		setCollidersState(true);
		
		yield return null;
	}
	
	/// <summary>
	/// Changes Button.enabled on every generated button.
	/// </summary>
	private void setCollidersState(bool enableValue)
	{
		for(int x=0; x<episodes.Count; x++)
		{
			episodes[x].GetComponent<Button>().enabled = enableValue;
		}		
	}
	
	void ScalePanel(int amount)
	{
		float curRatio = (float)Screen.width/(float)Screen.height;
		// For 16:9: 4.48*44.44 is about 199.1, so offset is about 250.9, and with 9 buttons
		// offsetMax.x is about 250.9+180 = 430.9. At ratio 1.33 with 8 buttons it is exactly 450.
		float offset = 450 - (((curRatio - baseRatio) /0.1f) * 44.44f);
		
		RectTransform rt = GetComponent<RectTransform>();
		
		rt.offsetMax = new Vector2 (offset + (180*(amount-8)),rt.offsetMax.y);
	}

	void DrawLines(GameObject obj1, GameObject obj2)
	{
		Image myLine = (Instantiate(lineImage) as Image);
		myLine.transform.SetParent(transform, false);
		myLine.transform.SetAsFirstSibling();
		
		RectTransform rect = myLine.GetComponent<RectTransform>();
		
		// The line starts at obj1 with its pivot at the left middle, stretches to the distance
		// between the two objects, and is rotated by the atan2 angle of their difference.
		Vector2 differenceVector = obj2.GetComponent<RectTransform>().position - obj1.GetComponent<RectTransform>().position;
	
		rect.sizeDelta = new Vector2(differenceVector.magnitude, 10f);
		rect.pivot = new Vector2(0,0.5f);	
		rect.position = obj1.GetComponent<RectTransform>().position;
		
		//converting anchor position stuff
		Vector3 viewportPoint = Camera.main.ViewportToWorldPoint(obj1.GetComponent<RectTransform>().position);
		
		GameObject g = GameObject.Find("Cube");
		g.transform.position = viewportPoint;
		Debug.Log(viewportPoint);
		
		float angleFromCenter = Mathf.Atan2(differenceVector.y, differenceVector.x) * Mathf.Rad2Deg;
		rect.rotation = Quaternion.Euler(0,0, angleFromCenter);
	}
	
	public void LoadEpisode(int episode)
	{
		// The chosen index is stored on the player before the quests scene loads.
		ServerData.Instance.my_player.episodeIdx = episode;
		Util.loadScene(Values.scenes[Values.scn_quests]);
	}
	
	public void EpisodeSelectionBackButton()
	{
		Util.loadScene(Values.scenes[Values.scn_mainMenu]);				
	}	
}
