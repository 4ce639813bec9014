/*
 * Builds and runs the in-game power-up menu for either the match-3 or the memory-match mode,
 * chosen by which mode reference is assigned. Once server data is ready, it creates a main-panel
 * button and a side-bar button per power-up slot from the player's count lists. Each click is
 * wired to the mode's action, and the count texts are kept in lists so later refreshes can rewrite
 * them by index. OpenPowerUp and BackdropButton toggle the panel and lock or release the board.
 * Other methods open the store offer and the tutorial replay prompt.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PowerUpMenu : MonoBehaviour {
	public GameObject powerUpPanel;
	public GameObject powerUpSidePanel;
	public GameObject typePanel;
	
	public Match3Mode match3;
	public GameboardController memoryMatch;
	public GameObject backDrop;

	public enum DropDownType {Left,Down}
	public DropDownType dropType;

	public PurchasePowerUp storeMessage;
	public TopBar_Canvas topBar;
	
	private List<Text> eliteAmountTexts = new List<Text>();//text that shows amount of power up
	private List<Text> commonAmountTexts = new List<Text>();
	
	private List<Text> eliteTotalTexts = new List<Text>();//text that shows amount of power up in side panel
	private List<Text> commonTotalTexts = new List<Text>();

	private PlayerData player;

	/// <summary>
	/// Every side-bar button, kept so EnableDisableAllButton can toggle them all together.
	/// </summary>
	private List<Button> allPUButton = new List<Button>();
	
	/// <summary>
	/// Stays at the enum's default value when neither mode reference is assigned in the inspector.
	/// </summary>
	private Values.miniGameType gameType;

	public GameObject tutReplayButton;

	// Use this for initialization
	void Start () {
		if(match3 != null) {
			gameType = Values.miniGameType.match3;
		}

		// If both references are assigned, memory match wins because this check runs second.
		if(memoryMatch != null) {
			gameType = Values.miniGameType.memoryMatch;
		}

		// Runs as a coroutine because the buttons need the player record, which exists only after
		// server setup.
		StartCoroutine(CreatePowerUpButton());
	}
	
	void Update () {
	
	}

	IEnumerator CreatePowerUpButton() {
		// Polls once per frame until the server data reports it is ready.
		while(!Values.serverInitComplete()) {
			yield return null;
		}

		player = ServerData.Instance.my_player;

		if(gameType == Values.miniGameType.match3) {
			CreateButton(player.m3ElitePowerUps,player.m3CommonPowerUps);

			CreateSidePowerUps(player.m3ElitePowerUps,player.m3CommonPowerUps);
		}

		if(gameType == Values.miniGameType.memoryMatch) {
			CreateButton(player.memElitePowerUps,player.memCommonPowerUps);

			CreateSidePowerUps(player.memElitePowerUps,player.memCommonPowerUps);
		}

		// The panel's parent is hidden after building, so the menu starts closed and OpenPowerUp's
		// activeInHierarchy check treats the first call as an open.
		powerUpPanel.transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Adds an Elite divider and one button per elite slot, then a Common divider and one per
	/// common slot. Slot index i picks the description, sprite and action, so the player's list
	/// order must match those switches. The prefab's children are read as description text at 0,
	/// icon at 1 and amount text at 2.
	/// </summary>
	void CreateButton(List<int> elites,List<int> commons) {
		GameObject newDivider = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/PowerUps/PowerUpDivider"));		
		newDivider.GetComponentInChildren<Text>().text = "Elite";
		newDivider.transform.SetParent(powerUpPanel.transform,false);
		
		for(int i = 0;i < elites.Count;i++) {
			GameObject go = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/PowerUps/PowerUpButton"));
			Text amountText = go.transform.GetChild(2).GetComponent<Text>();
			Text descText = go.transform.GetChild(0).GetComponent<Text>();
			Image buttonImage = go.transform.GetChild(1).GetComponent<Image>();
			Button goButton = go.GetComponent<Button>();
			Image bgImage = go.GetComponent<Image>();

			go.transform.SetParent(powerUpPanel.transform,false);

			if(gameType == Values.miniGameType.match3) {
				descText.text = PowerUpDesc(true,i);
			}

			if(gameType == Values.miniGameType.memoryMatch) {
				descText.text = Values.memoryElitePowerUp[i];
			}

			amountText.text = "x" + elites[i].ToString();
			// Every slot's text is stored, hidden ones included, so the list index equals the slot
			// index that UpdatePowerUpCount writes to.
			eliteAmountTexts.Add(amountText);

			UnityEngine.Events.UnityAction btnFunc = ButtonFunction(true,i);
			Sprite btnSprite = PowerUpSprite(true,i);

			// Slots with no action, such as elite slots 2 and 3 in both modes, are still built but
			// hidden.
			if(btnFunc == null) {
				go.SetActive(false);
			}
			else {
				goButton.onClick.AddListener(btnFunc);
				buttonImage.sprite = btnSprite;
			}

		}

		GameObject newDivider2 = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/PowerUps/PowerUpDivider"));		
		newDivider2.GetComponentInChildren<Text>().text = "Common";
		newDivider2.transform.SetParent(powerUpPanel.transform,false);

		for(int i = 0;i < commons.Count;i++) {
			GameObject go = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/PowerUps/PowerUpButton"));
			Text amountText = go.transform.GetChild(2).GetComponent<Text>();
			Text descText = go.transform.GetChild(0).GetComponent<Text>();
			Image buttonImage = go.transform.GetChild(1).GetComponent<Image>();
			Button goButton = go.GetComponent<Button>();
			Image bgImage = go.GetComponent<Image>();
			
			go.transform.SetParent(powerUpPanel.transform,false);

			if(gameType == Values.miniGameType.match3) {
				descText.text = PowerUpDesc(false,i);
			}

			if(gameType == Values.miniGameType.memoryMatch) {
				descText.text = Values.memoryCommonPowerUp[i];
			}

			amountText.text = "x" + commons[i].ToString();

			commonAmountTexts.Add(amountText);

			UnityEngine.Events.UnityAction btnFunc = ButtonFunction(false,i);
			Sprite btnSprite = PowerUpSprite(false,i);

			if(btnFunc == null) {
				go.SetActive(false);
			}
			else {
				goButton.onClick.AddListener(btnFunc);
				buttonImage.sprite = btnSprite;
			}		
		}
	}

	public void OpenPowerUp() {					
		if(powerUpPanel.transform.parent.gameObject.activeInHierarchy) {
			if(gameType == Values.miniGameType.match3) {
				match3.EnableDisableSymbol(true);
			}

			if(gameType == Values.miniGameType.memoryMatch) {
				memoryMatch.EnableDisableSymbol(true);
			}

			powerUpPanel.transform.parent.gameObject.SetActive(false);
			backDrop.SetActive(false);

			if(tutReplayButton != null) {
				tutReplayButton.SetActive(false);
			}
		}
		else {
			// The tutorial replay button appears only after the player's questTutDone flag is set.
			if(tutReplayButton != null && ServerData.Instance.my_player.questTutDone) {
				tutReplayButton.SetActive(true);
			}

			if(gameType == Values.miniGameType.match3) {
				match3.EnableDisableSymbol(false);
				match3.ResetBoardState();
			}

			if(gameType == Values.miniGameType.memoryMatch) {}

			powerUpPanel.transform.parent.gameObject.SetActive(true);
			backDrop.SetActive(true);

			// Counts are refreshed on every open, so the buttons show the player's current totals.
			UpdatePowerUpCount();

			if(gameType == Values.miniGameType.match3 && Match3Mode.canShake) {
				match3.StopTheBoard();
			}
		}
	}

	/// <summary>
	/// Maps mode, tier and slot to a click action. Each delegate calls through this menu's mode
	/// field, so it acts on whatever board is assigned when clicked. Unlisted slots and the elite
	/// slots 2 and 3 return null. CreateButton uses null to hide a button, and the side bar uses it
	/// to skip elite slots.
	/// </summary>
	UnityEngine.Events.UnityAction ButtonFunction(bool isElite,int powerUpType) {
		if(gameType == Values.miniGameType.match3) {
			if(isElite) {
				switch(powerUpType) {
				case 0:
					return delegate {
						match3.UseHealPowerUp();
					};

				case 1:
					return delegate {
						match3.UseDamagePowerUp();
					};

				case 2:
					return null;
					
				case 3:
					return null;
				}
			}
			else {
				switch(powerUpType) {
				case 0:
					return delegate {
						match3.UseShufflePowerUp();
					};

				case 1:
					return delegate {
						match3.UseHammerPowerUp();
					};

				case 2:
					return delegate {
						match3.UseBombPowerUp();
					};

				case 3:
					return delegate {
						match3.UseSwitchPowerUp();
					};
				}
			}
		}

		if(gameType == Values.miniGameType.memoryMatch) {
			if(isElite) {
				switch(powerUpType) {
				case 0:
					return delegate {
						memoryMatch.Reveal2ndCard();
					};
					
				case 1:
					return delegate {
						memoryMatch.RevealMatch();
					};
					
				case 2:
					return null;
					
				case 3:
					return null;
				}
			}
			else {
				switch(powerUpType) {
				case 0:
					return delegate {
						memoryMatch.CardHint();
					};
					
				case 1:
					return delegate {
						memoryMatch.AddTurn();
					};
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Unlike ButtonFunction, unlisted slots fall back to a sprite. For example, match-3 common
	/// slot 5 gets the switch icon and memory elite slot 2 gets Reveal. Only match-3 elite slots 2
	/// and up get null.
	/// </summary>
	Sprite PowerUpSprite(bool isElite,int powerUpType) {
		if(gameType == Values.miniGameType.match3) {
			if(isElite) {
				switch(powerUpType) {
				case 0:
					return Resources.Load<Sprite>("Sprites/PowerUp/heal");

				case 1:
					return Resources.Load<Sprite>("Sprites/PowerUp/damage");
					
				case 2:
					return null;
					
				case 3:
				default:
					return null;
				}
			}
			else {
				switch(powerUpType) {
				case 0:
					return Resources.Load<Sprite>("Sprites/PowerUp/shuffle");

				case 1:
					return Resources.Load<Sprite>("Sprites/PowerUp/hammer");

				case 2:
					return Resources.Load<Sprite>("Sprites/PowerUp/bomb");
						
				case 3:
				default:
					return Resources.Load<Sprite>("Sprites/PowerUp/switch");
				}
			}
		}

		if(gameType == Values.miniGameType.memoryMatch) {
			if(isElite) {
				switch(powerUpType) {
				case 0:
					return Resources.Load<Sprite>("Sprites/PowerUp/Reveal");
				case 1:
					return Resources.Load<Sprite>("Sprites/PowerUp/Match");
				default:
					return Resources.Load<Sprite>("Sprites/PowerUp/Reveal");
				}
			}
			else {
				switch(powerUpType) {
				case 0:
					return Resources.Load<Sprite>("Sprites/PowerUp/Hints");
				case 1:
					return Resources.Load<Sprite>("Sprites/PowerUp/ExtraLife");
				default:
					return Resources.Load<Sprite>("Sprites/PowerUp/Hints");
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns rich text: the slot's name from the Values arrays in bold, size 20 and black, then a
	/// line break and a short hint. Unlisted slots return an empty string, and those arrays are
	/// read only inside listed cases.
	/// </summary>
	public string PowerUpDesc(bool isElite,int type) {		
		string desc = string.Empty;

		if(gameType == Values.miniGameType.match3) {
			if(isElite) {
				switch(type) {
				case 0:
					desc = "<b><size=20><color=black>"+Values.match3ElitePowerUp[type]+"</color></size></b>\n"+"heal your main card";
					break;
				case 1:
					desc = "<b><size=20><color=black>"+Values.match3ElitePowerUp[type]+"</color></size></b>\n"+"damage a random enemy";
					break;
				case 2:
				default:
					desc = string.Empty;
					break;
				}
			}
			else {
				switch(type) {
				case 0:
					desc = "<b><size=20><color=black>"+Values.match3CommonPowerUp[type]+"</color></size></b>\n"+"rearrange your match3 board";
					break;
				case 1:
					desc = "<b><size=20><color=black>"+Values.match3CommonPowerUp[type]+"</color></size></b>\n"+"break a symbol of your choice";
					break;
				case 2:
					desc = "<b><size=20><color=black>"+Values.match3CommonPowerUp[type]+"</color></size></b>\n"+"clear all symbols of your choice";
					break;
				case 3:
					desc = "<b><size=20><color=black>"+Values.match3CommonPowerUp[type]+"</color></size></b>\n"+"switch any two symbols";
					break;
				case 4:
				default:
					desc = string.Empty;
					break;
				}
			}
		}

		if(gameType == Values.miniGameType.memoryMatch) {
			if(isElite) {
				switch(type) {
				case 0:
					desc = "<b><size=20><color=black>"+Values.memoryElitePowerUp[type]+"</color></size></b>\n"+"reveal the 2nd card";
					break;
				case 1:
					desc = "<b><size=20><color=black>"+Values.memoryElitePowerUp[type]+"</color></size></b>\n"+"reveal a match";
					break;
				case 2:
				default:
					desc = string.Empty;
					break;
				}
			}
			else {
				switch(type) {
				case 0:
					desc = "<b><size=20><color=black>"+Values.memoryCommonPowerUp[type]+"</color></size></b>\n"+"locate the 2nd card";				
					break;
				case 1:
					desc = "<b><size=20><color=black>"+Values.memoryCommonPowerUp[type]+"</color></size></b>\n"+"get an extra turn";
					break;
				default:
					desc = string.Empty;
					break;
				}
			}
		}

		return desc;
	}

	/// <summary>
	/// Closes the panel like OpenPowerUp's close branch, but leaves the backdrop object active.
	/// </summary>
	public void BackdropButton() {
		if(powerUpPanel.transform.parent.gameObject.activeInHierarchy) {
			if(gameType == Values.miniGameType.match3) {
				match3.EnableDisableSymbol(true);
			}

			if(gameType == Values.miniGameType.memoryMatch) {
				memoryMatch.EnableDisableSymbol(true);
			}

			powerUpPanel.transform.parent.gameObject.SetActive(false);

			if(tutReplayButton != null) {
				tutReplayButton.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Uses the player list lengths as bounds. The side bar holds elite texts only for slots with an
	/// action, so those are filled in their own order.
	/// </summary>
	public void UpdatePowerUpCount() {
		if(gameType == Values.miniGameType.match3) {
			// side counts only the elite slots that have an action, matching how
			// CreateSidePowerUps added their texts. For example, with four elite slots where 2 and
			// 3 have no action, side ends at 2 and only texts 0 and 1 are written.
			for(int i = 0, side = 0;i < player.m3ElitePowerUps.Count;i++) {
				eliteAmountTexts[i].text = "x" + player.m3ElitePowerUps[i].ToString();
				if(ButtonFunction(true,i) != null) {
					eliteTotalTexts[side++].text = "x" + player.m3ElitePowerUps[i].ToString();
				}
			}

			// Common side texts were added for every slot, so they share the slot index.
			for(int i = 0;i < player.m3CommonPowerUps.Count;i++) {
				commonAmountTexts[i].text = "x" + player.m3CommonPowerUps[i].ToString();
				commonTotalTexts[i].text = "x" + player.m3CommonPowerUps[i].ToString();
			}
		}

		if(gameType == Values.miniGameType.memoryMatch) {
			for(int i = 0, side = 0;i < player.memElitePowerUps.Count;i++) {
				eliteAmountTexts[i].text = "x" + player.memElitePowerUps[i].ToString();
				if(ButtonFunction(true,i) != null) {
					eliteTotalTexts[side++].text = "x" + player.memElitePowerUps[i].ToString();
				}
			}
			
			for(int i = 0;i < player.memCommonPowerUps.Count;i++) {
				commonAmountTexts[i].text = "x" + player.memCommonPowerUps[i].ToString();
				commonTotalTexts[i].text = "x" + player.memCommonPowerUps[i].ToString();
			}
		}
	}

	/// <summary>
	/// Builds the horizontal side bar: one button per elite slot that has an action and one per
	/// common slot. It then adds two labelled header panels to the type panel, sized to span the
	/// elite and common button groups.
	/// </summary>
	public void CreateSidePowerUps(List<int> elites,List<int> commons) {
		bool firstItem = true;
		// Taken from the first elite button's LayoutElement.minWidth. If no elite slot has an
		// action it stays 0, and both header widths then come from spacing alone.
		int childWidth = 0;
		int spacing = (int)powerUpSidePanel.GetComponent<HorizontalLayoutGroup>().spacing;
		int elitesCount = 0;
		int commonsCount = 0;

		for(int i = 0;i < elites.Count;i++) {
			UnityEngine.Events.UnityAction btnFunc = ButtonFunction(true,i);
			
			if(btnFunc != null) {
				elitesCount += 1;

				GameObject pu = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/PowerUps/PU Button"));
				pu.transform.SetParent(powerUpSidePanel.transform,false);
				
				Image goButton = pu.GetComponent<Image>();
				Text amount = pu.GetComponentInChildren<Text>();
				Button btn = pu.GetComponent<Button>();
				
				Sprite btnSprite = PowerUpSprite(true,i);
				goButton.sprite = btnSprite;		
				
				btn.onClick.AddListener(btnFunc);	
				amount.text = "x" + elites[i].ToString();
				
				if(!allPUButton.Contains(btn)) {
					allPUButton.Add(btn);
				}

				if(!eliteTotalTexts.Contains(amount)) {
					eliteTotalTexts.Add(amount);
				}

				if(firstItem) {
					childWidth = (int)pu.GetComponent<LayoutElement>().minWidth;
					firstItem = false;
				}
			}
		}

		for(int i = 0;i < commons.Count;i++) {
			UnityEngine.Events.UnityAction btnFunc = ButtonFunction(false,i);
			
			// Common slots are counted and built whether or not they have an action.
			commonsCount += 1;
			
			GameObject pu = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/PowerUps/PU Button"));
			pu.transform.SetParent(powerUpSidePanel.transform,false);
			
			Image goButton = pu.GetComponent<Image>();
			Text amount = pu.GetComponentInChildren<Text>();
			Button btn = pu.GetComponent<Button>();
			
			Sprite btnSprite = PowerUpSprite(false,i);
			goButton.sprite = btnSprite;			
			btn.onClick.AddListener(btnFunc);
			amount.text = "x" + commons[i].ToString();
			
			if(!allPUButton.Contains(btn)) {
				allPUButton.Add(btn);
			}
			
			if(!commonTotalTexts.Contains(amount)) {
				commonTotalTexts.Add(amount);
			}
		}
		
		// Width of n buttons plus the n-1 gaps between them. For example, childWidth 80, spacing
		// 10 and 4 commons give 4*80 + 3*10 = 350.
		int eliteWidth = (childWidth * elitesCount) + ((elitesCount - 1) * spacing);
		int commonWidth = (childWidth * commonsCount) + ((commonsCount - 1) * spacing);

		GameObject eliteType = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/PowerUps/PowerUpType Panel"));
		eliteType.transform.SetParent(typePanel.transform,false);
		
		LayoutElement eliteTypeLayoutElement = eliteType.GetComponent<LayoutElement>();
		Text eliteTypeText = eliteType.transform.GetChild(0).GetComponentInChildren<Text>();
		eliteTypeText.text = "elite";
		eliteTypeLayoutElement.minWidth = eliteWidth;
		eliteTypeLayoutElement.preferredWidth = eliteWidth;

		GameObject commonType = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/PowerUps/PowerUpType Panel"));							
		commonType.transform.SetParent(typePanel.transform,false);
		
		LayoutElement commonTypeLayoutElement = commonType.GetComponent<LayoutElement>();
		Text commonTypeText = commonType.transform.GetChild(0).GetComponentInChildren<Text>();
		commonTypeText.text = "common";
		commonTypeLayoutElement.minWidth = commonWidth;
		commonTypeLayoutElement.preferredWidth = commonWidth;
	}

	/// <summary>
	/// Besides the side-bar buttons, this also toggles the first Button that GetComponentInChildren
	/// finds on this object or below it.
	/// </summary>
	public void EnableDisableAllButton(bool enable) {
		foreach(Button btn in allPUButton) {
			btn.interactable = enable;
		}

		GetComponentInChildren<Button>().interactable = enable;
	}

	/// <summary>
	/// Refreshes one side-bar count from the match-3 lists, using type as the index into both the
	/// text list and the count list.
	/// </summary>
	public void UpdatePowerUpQuantity(bool isElite,int type) {
		if(isElite) {
			eliteTotalTexts[type].text = "x" + player.m3ElitePowerUps[type].ToString();
		}
		else {
			commonTotalTexts[type].text = "x" + player.m3CommonPowerUps[type].ToString();
		}
	}

	/// <summary>
	/// Same as UpdatePowerUpQuantity, but reads the memory-match count lists.
	/// </summary>
	public void UpdatePowerUpMemQuantity(bool isElite,int type) {
		if(isElite) {
			eliteTotalTexts[type].text = "x" + player.memElitePowerUps[type].ToString();
		}
		else {
			commonTotalTexts[type].text = "x" + player.memCommonPowerUps[type].ToString();
		}
	}

	/// <summary>
	/// Does nothing while the store list is empty. Otherwise it shows the purchase message,
	/// disables match-3 symbols, and initialises the message with the first store entry whose type
	/// is hidden, if there is one.
	/// </summary>
	public void OpenStoreMessage(bool isElite,string powerUpName = null) {	
		if(ServerData.Instance.store.storeData.Count > 0) {	
			storeMessage.gameObject.SetActive(true);
			
			if(match3 != null) {
				match3.EnableDisableSymbol(false);
			}

			StoreData data = null;
			string itemId = string.Empty;

			if(isElite) {
				itemId = "powerUpPack_07212015";
			}
			else {
				itemId = "powerUpCommon_07272015";
			}

			foreach(StoreData item in ServerData.Instance.store.storeData) {
				if(item.type == storePackType.hidden) {
					data = item;
					break;
				}
			}
			
			if(data != null) {
				storeMessage.Init(data,powerUpName,isElite);
			}

			// In the memory scene, the GameBoard object, looked up by name, is passed
			// DisableCards(false) while the offer is open.
			if(Application.loadedLevelName == Values.scenes[Values.scn_memory] && GameObject.Find("GameBoard")) {
				GameObject.Find("GameBoard").GetComponent<GameboardController>().DisableCards(false);
			}
		}
	}
	
	/// <summary>
	/// Places the confirmation prefab under this object's parent and wires its confirm action to
	/// ReplayMatch3Tutorial, so progress is reset only after the player confirms.
	/// </summary>
	public void ShowReplayTutConfirmation() {
		GameObject conBox = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));	
		conBox.transform.SetParent(transform.parent.gameObject.transform,false);
		
		ConfirmationManager conScript = conBox.GetComponent<ConfirmationManager>();
		conScript.closeButton.gameObject.SetActive(true);

		string conText = "Replay Match3 Tutorial?" + "\n" + "(Note: All your progress will be lost)";
		string btnTxt = "Replay";

		conScript.Init(conText,delegate {
			ReplayMatch3Tutorial();
		},string.Empty,0,btnTxt);
	}

	/// <summary>
	/// Sets the player's progress indices to season 1 and episode, location and sub-location 0, and
	/// sets Match3Mode.canReplayTut. All of this happens before the match-3 scene is loaded.
	/// </summary>
	public void ReplayMatch3Tutorial() {
		ServerData.Instance.my_player.seasonIdx = 1;
		ServerData.Instance.my_player.episodeIdx = 0;
		ServerData.Instance.my_player.locationIdx = 0;
		ServerData.Instance.my_player.subLocationIdx = 0;

		Match3Mode.canReplayTut = true;

		Util.loadScene(Values.scenes[Values.scn_match3]);
	}
}
