/*
 * Shows a help panel whose FAQ list matches the loaded scene, fetching the help page from
 * ServerData first if it has not been loaded yet. OpenFAQ disables the button, then either waits
 * on the load callbacks or builds the panel at once, and it pauses or hides the active game mode's
 * input. CloseFAQ re-enables the button and undoes that per-scene change. A failed load ends in
 * ShowError, which runs CloseFAQ so the button and scene are restored.
 */
using UnityEngine;
using UnityEngine.UI;

public  class HelpButton : MonoBehaviour {
	
	public Button helpButton;
	
	ServerData server;
	
	void Awake(){
		helpButton  =   GetComponent<Button>();
	}
	
	/// <summary>
	/// mainPanel must carry a Canvas, which shows and hides the loading indicator and becomes the
	/// FAQ panel's parent. A null mainPanel only logs a message.
	/// </summary>
	public void OpenFAQ(GameObject mainPanel){
		server  =   ServerData.Instance;
		
		if(mainPanel){
			helpButton.interactable = false;
			if(server.helpPage == null){
				Util.showLoading(mainPanel.gameObject.GetComponent<Canvas>());
				server.LoadHelpPage(()=>{
					OpenFAQWindow(mainPanel, true);
				}, ()=>{
					ShowError(mainPanel);
				});
			}else{
				// The page is already cached, so no loading indicator was shown and none needs
				// hiding.
				OpenFAQWindow(mainPanel, false);
			}
			
			//if we are in the battleMode, trigger the bool helpPageOpened?
			if(Application.loadedLevelName == Values.scenes [Values.scn_battle]){
				// Scene names are compared against the Values.scenes table, and each per-mode
				// change made here is reversed one for one in CloseFAQ.
				BattleMode battleMode	=	FindObjectOfType(typeof(BattleMode)) as BattleMode;
				if(battleMode){
					battleMode.helpPageOpened	=	true;
				}
			}else if(Application.loadedLevelName == Values.scenes [Values.scn_match3]){
				Match3Mode match3Mode		=	FindObjectOfType(typeof(Match3Mode)) as Match3Mode;
				if(match3Mode){
					match3Mode.EnableDisableSymbol(false);
				}
			}else if(Application.loadedLevelName == Values.scenes [Values.scn_memory]){
				GameboardController memoryMode		=	FindObjectOfType(typeof(GameboardController)) as GameboardController;
				if(memoryMode){
					memoryMode.DisableCards(false);
				}
			}

		}else{
			Debug.Log("No Canvas Panel Found!");
		}
	}
	
	void OpenFAQWindow(GameObject mainPanel, bool canHideLoading = true){

		if(canHideLoading)
			Util.hideLoading(mainPanel.gameObject.GetComponent<Canvas>());

		GameObject FAQPanel	=	Instantiate(Resources.Load<GameObject> ("Prefabs/HomeScreen/FAQ Panel"));
		
		FAQPanel.transform.SetParent(mainPanel.gameObject.transform, false);
		
		// Picks the FAQ list by scene name. Any scene not matched below gets the home screen list.
		if(Application.loadedLevelName == Values.scenes [Values.scn_homeScreen]){
			FAQPanel.GetComponent<FAQManager>().Init(server.helpPage.homeScreenFAQList);
		}else if(Application.loadedLevelName == Values.scenes [Values.scn_battle]){
			FAQPanel.GetComponent<FAQManager>().Init(server.helpPage.battleFAQList);			
		}else if(Application.loadedLevelName == Values.scenes [Values.scn_match3]){
			FAQPanel.GetComponent<FAQManager>().Init(server.helpPage.match3FAQList);			
		}else if(Application.loadedLevelName == Values.scenes [Values.scn_memory]){
			FAQPanel.GetComponent<FAQManager>().Init(server.helpPage.memoryFAQList);			
		}else if(Application.loadedLevelName == Values.scenes [Values.scn_tournament]){
			FAQPanel.GetComponent<FAQManager>().Init(server.helpPage.tournamentFAQList);			
		}else if(Application.loadedLevelName == Values.scenes [Values.scn_deckBuilder]){
			FAQPanel.GetComponent<FAQManager>().Init(server.helpPage.myDeckFAQList);			
		}else{
			FAQPanel.GetComponent<FAQManager>().Init(server.helpPage.homeScreenFAQList);			
		}
	}

	void ShowError(GameObject mainPanel){

		// CloseFAQ re-enables the button that OpenFAQ turned off, so the player can try again.
		CloseFAQ();
		Util.hideLoading(mainPanel.gameObject.GetComponent<Canvas>());

		// The error message appears only if a TopBar_Canvas object exists in the scene. Otherwise
		// the failure shows nothing beyond the loader being hidden.
		if(GameObject.Find("TopBar_Canvas") != null)
			GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().InitMessage("PLEASE TRY AGAIN", false);
			
	}

	
	public void CloseFAQ(){
		helpButton.interactable = true;
		
		if(Application.loadedLevelName == Values.scenes [Values.scn_battle]){
			BattleMode battleMode	=	FindObjectOfType(typeof(BattleMode)) as BattleMode;
			if(battleMode){
				battleMode.returnToPrevState();
			}
		}else if(Application.loadedLevelName == Values.scenes [Values.scn_match3]){
			Match3Mode match3Mode		=	FindObjectOfType(typeof(Match3Mode)) as Match3Mode;
			if(match3Mode){
				match3Mode.EnableDisableSymbol(true);
			}
		}else if(Application.loadedLevelName == Values.scenes [Values.scn_memory]){
			GameboardController memoryMode		=	FindObjectOfType(typeof(GameboardController)) as GameboardController;
			if(memoryMode){
				memoryMode.DisableCards(true);
			}
		}
	}
}
