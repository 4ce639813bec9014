/*
 * Runs a three-tab chat panel (global, season 1 and season 2) on top of the chat client kept in
 * ServerData.Instance. Init clears the panels, routes the back button to CloseChatPanel and starts
 * InitChat. InitChat waits for a connection, then opens the requested tab and keeps the home
 * screen's loading indicator up until CountLoaded has been called once per history message.
 * SwitchTab sets currentChannel, swaps the visible panel, fills a still-empty panel from cached or
 * freshly fetched history, and subscribes to the channel if needed. Messages go out through
 * SendMessage, from the send button or from the touch keyboard that Update polls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Meltavio.Cardbreaking;
using Meltavio.HOS;

using UnityEngine.UI;

public class ChatManager : MonoBehaviour {

	/// <summary>
	/// Static, so the flags outlive this panel and any scene load; SwitchTab skips the server
	/// history fetch for a channel once its flag is true.
	/// </summary>
	public static bool gotSeason1ChatHistory = false;
	public static bool gotSeason2ChatHistory = false;
	public static bool gotGlobalChatHistory  = false;

    public GameObject globalChatPanel;
    public GameObject season1ChatPanel;
	public GameObject season2ChatPanel;
    public InputField textInputField;
    public Button sendButton;
    public ScrollRect mainScrollRect;

    public Text globalInitialMessage;
    public Text season1InitialMessage;
	public Text season2InitialMessage;

	public List<Button> tabButton = new List<Button>();
	public Sprite activeTabSprite;
	public Sprite inactiveTabSprite;

    /// <summary>
    /// These tab numbers also index tabButton, so that list must be ordered global, season 1,
    /// season 2.
    /// </summary>
    private int season1Tab = 1;
	private int season2Tab = 2;
    private string currentChannel;
    private RectTransform chatRect;
    private TouchScreenKeyboard keyboard;
    private int globalTab = 0;
    private bool switchedChannel = false; 

	private bool initChat = false;
	/// <summary>
	/// Seconds of frame time InitChat waits for a connection before it asks ServerData to start the
	/// chat itself.
	/// </summary>
	private float timer=4.0f;
	/// <summary>
	/// totalMessages is set by SwitchTab to the history size, and CountLoaded raises totalLoaded;
	/// InitChat waits until the two match.
	/// </summary>
	private int totalMessages = 0;
	private int totalLoaded   = 0;

	private HomeScreenManager homeScreen;

	/// <summary>
	/// Cleared when MoveChatPanel starts and set once the panel reaches its resting position.
	/// </summary>
	public bool doneMovingChat = false;

	/// <summary>
	/// The GameObject is activated first because Unity cannot start a coroutine on an inactive
	/// object.
	/// </summary>
	public void Init(int tab = 0){

		this.gameObject.SetActive(true);

		ClearPanel (globalChatPanel);
		ClearPanel (season1ChatPanel);
		ClearPanel (season2ChatPanel);

		Util.AddCloseDialogToBackButton(CloseChatPanel);
		StartCoroutine(InitChat(tab));
	}

	IEnumerator InitChat(int tab = 0){

		// Only the home screen provides a loading indicator; in other scenes homeScreen stays null
		// and the loading calls are skipped.
		if(Application.loadedLevelName == Values.scenes[Values.scn_homeScreen]){
			homeScreen = GameObject.FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
		}

		if(homeScreen){
			homeScreen.ShowLoading ();
		}	

		sendButton.interactable = false;
		textInputField.interactable = false;
		textInputField.text = "Connecting...";

		// Each frame lowers the timer. With the starting value of 4, InitPhotonChat is called once
		// after about four seconds without a connection, and initChat stops any repeat call.
		while(!ServerData.Instance.chatConnected){

			timer -= Time.deltaTime;

			if(timer < 0 && !initChat){

				ServerData.Instance.InitPhotonChat ();
				initChat = true;
			}
			yield return null;
		}
		 
		// SwitchTab runs as its own coroutine, so this method goes on without waiting for the
		// history to load.
		StartCoroutine(SwitchTab(tab));

		switchedChannel = false;
		sendButton.interactable = true;
		textInputField.interactable = true;
		textInputField.text = string.Empty;

		// Mute
		sendButton.interactable = ServerData.Instance.my_player.canUseChat;

		// A muted player gets a locked field that shows the notice. SendMessage also checks
		// canUseChat, so a keyboard submit still sends nothing.
		if (!sendButton.interactable) {
			textInputField.text = "Your chat has been disabled. Please contact our customer service";
			textInputField.interactable = false;
		}
		
		while(totalLoaded < totalMessages){
			yield return null;
		}

		if(homeScreen){
			homeScreen.HideLoading ();
		}
	}

	// Use this for initialization
	void Start () {

		chatRect = GetComponent<RectTransform> ();

		// Both offsets move by the same amount, so the panel starts 600 units below its place at
		// full size, ready for MoveChatPanel to slide it up.
		this.GetComponent<RectTransform> ().offsetMax = new Vector3 (0, -600);
		this.GetComponent<RectTransform> ().offsetMin = new Vector3 (0, -600);

		globalInitialMessage.text   = Values.globalInitialMessage;
		season1InitialMessage.text  = Values.season1InitialMessage;
		season2InitialMessage.text  = Values.season2InitialMessage;

		// On the episode selection scene, best-fit tab labels are capped at size 35.
		if(Application.loadedLevelName == Values.scenes[Values.scn_epiSelection]){

			foreach(Button tabbut in tabButton){
				tabbut.GetComponentInChildren<Text>().resizeTextMaxSize = 35;
			}
		}
	}

	// Update is called once per frame
	void Update () {

		// Polls the native keyboard opened by OnTextClicked and sends once when the player
		// confirms. Clearing the reference stops a second send on later frames.
		if(keyboard != null && !keyboard.wasCanceled && keyboard.done){
			SendMessage();
			keyboard = null;
		}		
	}

	public IEnumerator MoveChatPanel(){

		chatRect = GetComponent<RectTransform>();

		doneMovingChat = false;
		// Waits one frame so that Start has placed the panel at its start position.
		yield return null;
		// Both offsets move toward zero at 1000 units per second; from -600 that takes about 0.6
		// seconds. MoveTowards clamps at its target, so the exact-equality test does end the loop.
		while(chatRect.offsetMax.y != 0){
			chatRect.offsetMax = Vector2.MoveTowards(chatRect.offsetMax, Vector2.zero, 1000 * Time.deltaTime);
			chatRect.offsetMin = Vector2.MoveTowards(chatRect.offsetMin, Vector2.zero, 1000 * Time.deltaTime);

			yield return null;
		}

		doneMovingChat = true;
	}

	public void CloseChatPanel(){

		// Destroy takes effect at the end of the frame, so the cleanup below still runs.
		Destroy(this.gameObject);
		Util.ResetPhysicalBackButton();

		// Makes the chat button clickable again. On the episode selection scene it also restores
		// the canvas render mode and the colliders on the back button and arrows, each only if
		// present.
		ChatButton chatButton = GameObject.FindObjectOfType(typeof(ChatButton)) as ChatButton;
		if(chatButton){
			chatButton.GetComponent<Button>().interactable = true;
		}

		if(Application.loadedLevelName == Values.scenes[Values.scn_epiSelection] && chatButton){
			
			if(chatButton.mainCanvas){
				chatButton.mainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			}
			
			if(chatButton.backButton){
				chatButton.backButton.GetComponent<BoxCollider2D>().enabled = true;
			}
			
			if(chatButton.arrowLeft){
				chatButton.arrowLeft.GetComponent<BoxCollider>().enabled = true;
			}
			
			if(chatButton.arrowRight){
				chatButton.arrowRight.GetComponent<BoxCollider>().enabled = true;
			}
		}

		if(homeScreen){
			homeScreen.HideLoading ();
		}
	}

	public void ClearPanel(GameObject panel){

		// Below chatLimit, the "InitialMessage" child is kept and SwitchTab later sees a count of
		// 1. At or above the limit, every child is removed, that one included.
		if(panel.transform.childCount < Values.chatLimit){
			
			foreach(Transform child in panel.transform){

				if(child.name != "InitialMessage"){
					Destroy(child.gameObject);
				}
			}
		}else{

			foreach(Transform child in panel.transform){
				Destroy(child.gameObject);
			}
		}
	}

	public void SendMessage(){

		// The trimmed text is used only for the emptiness check; the untrimmed field text is what
		// gets published and saved.
		string messageSend = textInputField.text.Trim();

		if(string.IsNullOrEmpty(messageSend) || !ServerData.Instance.my_player.canUseChat){
			return;
		}

		ServerData.Instance.chatClient.PublishMessage(currentChannel, textInputField.text);

		if(Values.enableSaveChatToServer){
			ServerData.Instance.SaveChatToServer(textInputField.text, currentChannel);
		}

		textInputField.text = string.Empty;
	}

	public void CreateChatObject(Transform parent, string username, string avatarID, string message, bool isMod = false){

		// The oldest child is removed once the count passes chatLimit. Destroy is deferred, so
		// with a limit of 50 a panel settles at 51 children. Index 0 may be the initial message.
		if(parent.childCount > Values.chatLimit){
			Destroy(parent.transform.GetChild(0).gameObject);
		}

		// CountLoaded goes in as the callback, so each finished avatar counts toward InitChat's
		// loading wait.
		GameObject chatObject = Instantiate(Resources.Load<GameObject>("Prefabs/Chat/Chat Object")) as GameObject;
		ChatObject chat = chatObject.GetComponent<ChatObject>();
		chatObject.transform.SetParent(parent, false);
		chat.Init(username, avatarID, message, isMod, CountLoaded);
	}

	public void CountLoaded(){
		totalLoaded++;
	}

	public void SendChatMessage(){

		// Meant for the field's submit event: an edit the player cancelled sends nothing.
		if(!textInputField.wasCanceled){
			SendMessage();
		}
	}

	public void OnTextClicked(){

		TouchScreenKeyboard.hideInput = false;
		keyboard = TouchScreenKeyboard.Open(string.Empty);
	}

	public IEnumerator SwitchTab(int tab){

		// Each branch follows the same steps: set the channel, highlight its tab, show only its
		// panel, point the scroll view at it, then fill it from history.
		if(tab == globalTab){

			currentChannel = Values.globalChannel;
			HighlightTab(globalTab);
			UnHighlightTab(season1Tab);
			UnHighlightTab(season2Tab);

			globalChatPanel.SetActive(true);
			season1ChatPanel.SetActive(false);
			season2ChatPanel.SetActive(false);

			mainScrollRect.content = globalChatPanel.GetComponent<RectTransform>();

			// A count of 1 means only the initial message is left, so a panel is filled once and
			// not again on later tab switches.
			if(globalChatPanel.transform.childCount == 1){

				// History is fetched only when server saving is on, the client is connected, the
				// static flag is unset and the cache is empty. The requested count is therefore
				// the whole chatLimit. The loop then waits on ServerData's done flag.
				if(Values.enableSaveChatToServer && ServerData.Instance.chatConnected && !gotGlobalChatHistory && ServerData.Instance.globalChatHistory.Count <= 0){

					ServerData.Instance.GetChatHistory(Values.globalChannel, Values.chatLimit - ServerData.Instance.globalChatHistory.Count);

					while(!ServerData.Instance.doneGettingChatHistory){
						yield return null;
					}

					Debug.Log(ServerData.Instance.globalChatHistory.Count);
				}

				// Sets the figure that InitChat's loading wait compares against CountLoaded calls.
				totalMessages = ServerData.Instance.globalChatHistory.Count;
				
				foreach(ChatClass chatObj in ServerData.Instance.globalChatHistory){
					
					CreateChatObject(globalChatPanel.transform, chatObj.username, chatObj.avatarObjectId, chatObj.message, chatObj.isModerator);
				}
			}

		}else if(tab == season1Tab){

			currentChannel = Values.season1Channel;
			UnHighlightTab(globalTab);
			HighlightTab(season1Tab);
			UnHighlightTab(season2Tab);
	
			globalChatPanel.SetActive(false);
			season1ChatPanel.SetActive(true);
			season2ChatPanel.SetActive(false);

			mainScrollRect.content = season1ChatPanel.GetComponent<RectTransform>();

			if(season1ChatPanel.transform.childCount == 1){

				if(Values.enableSaveChatToServer && ServerData.Instance.chatConnected && !gotSeason1ChatHistory && ServerData.Instance.season1ChatHistory.Count <= 0){

					ServerData.Instance.GetChatHistory(Values.season1Channel, Values.chatLimit - ServerData.Instance.season1ChatHistory.Count);
					
					while(!ServerData.Instance.doneGettingChatHistory){
						yield return null;
					}

					Debug.Log(ServerData.Instance.globalChatHistory.Count);
				}

				totalMessages = ServerData.Instance.season1ChatHistory.Count;
				foreach(ChatClass chatObj in ServerData.Instance.season1ChatHistory){

					CreateChatObject(season1ChatPanel.transform, chatObj.username, chatObj.avatarObjectId, chatObj.message, chatObj.isModerator);
				}
			}

		}else if(tab == season2Tab){

			currentChannel = Values.season2Channel;
			UnHighlightTab(globalTab);
			UnHighlightTab(season1Tab);
			HighlightTab(season2Tab);
	
			globalChatPanel.SetActive(false);
			season1ChatPanel.SetActive(false);
			season2ChatPanel.SetActive(true);

			mainScrollRect.content = season2ChatPanel.GetComponent<RectTransform>();

			if(season2ChatPanel.transform.childCount == 1){

				if(Values.enableSaveChatToServer && ServerData.Instance.chatConnected && !gotSeason2ChatHistory && ServerData.Instance.season2ChatHistory.Count <= 0){

					ServerData.Instance.GetChatHistory(Values.season2Channel, Values.chatLimit - ServerData.Instance.season2ChatHistory.Count);
					
					while(!ServerData.Instance.doneGettingChatHistory){
						yield return null;
					}
				}

				totalMessages = ServerData.Instance.season2ChatHistory.Count;
				foreach(ChatClass chatObj in ServerData.Instance.season2ChatHistory){

					CreateChatObject(season2ChatPanel.transform, chatObj.username, chatObj.avatarObjectId, chatObj.message, chatObj.isModerator);
				}
			}
		}

		// Subscribes only when currentChannel is not already in the player's subscribed list,
		// passing chatLimit as the history count.
		bool canSubscribed = true;

		foreach(string channel in ServerData.Instance.my_player.chatSubscribedChannels){

			if(channel == currentChannel){
				canSubscribed = false;
			}
		}

		if(canSubscribed)
		ServerData.Instance.chatClient.Subscribe(new string[]{currentChannel}, Values.chatLimit);
	}

	/// <summary>
	/// The active tab is made non-clickable, so the player cannot reselect the tab already shown.
	/// </summary>
	public void HighlightTab(int tab){

		tabButton[tab].gameObject.GetComponent<Image>().sprite = activeTabSprite;
		tabButton[tab].gameObject.GetComponentInChildren<Text>().color = Color.red;

		tabButton[tab].interactable = false;
	}

	public void UnHighlightTab(int tab){

		tabButton[tab].gameObject.GetComponent<Image>().sprite = inactiveTabSprite;
		tabButton[tab].gameObject.GetComponentInChildren<Text>().color = Color.white;

		tabButton[tab].interactable = true;
	}

	/// <summary>
	/// Locks input and shows a notice until ServerData reports a connection, then reopens input.
	/// The null checks let it run while the UI is partly torn down.
	/// </summary>
	public IEnumerator ShowChatReconnecting(){

		if(sendButton != null){
			sendButton.interactable = false;
		}
		
		if(textInputField != null){
			textInputField.interactable = false;
			textInputField.text = "Chat Reconnecting...";
		}

		while(!ServerData.Instance.chatConnected){
			yield return null;
		}

		EnableChatInputField ();
	}

	public void EnableChatInputField(){
		
		if(sendButton != null){
			sendButton.interactable = true;
		}
		
		if(textInputField != null){
			textInputField.interactable = true;
			textInputField.text = string.Empty;
		}		
	}

    /// <summary>
    /// Click handlers for the three tab buttons.
    /// </summary>
    public void Season1Tab () {
        StartCoroutine(SwitchTab(season1Tab));
    }

	public void Season2Tab () {
		StartCoroutine(SwitchTab(season2Tab));
	}

    public void GlobalTab () {
        StartCoroutine(SwitchTab(globalTab));
    }
}
