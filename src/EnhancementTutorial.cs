/*
 * Runs a step-by-step tutorial on the card enhancement screen using one shared message box.
 * ShowBeginTutorial starts it, and each OK press calls NextTutorial, which shows the first step
 * whose flag is not yet set: the explanation, then choosing a card, then tapping ENHANCE.
 * ShowTutorialDone is not part of that chain. Start must run first, because the card toggling and
 * the arrow placement both read the EnhancementManager it caches.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EnhancementTutorial : MonoBehaviour 
{
	public GenericMsgScr genericMessage;
	public arrowBounce arrow;
	public TopBar_Canvas topBar;
	public Button backButton;
	public GameObject tutorialMask;
	public GameObject tutorialMask2;
	public GameObject tutorialMask3;
	
	/// <summary>
	/// Flags for steps already shown; NextTutorial checks the first three in order to choose the
	/// next step.
	/// </summary>
	public bool explainShown;
	public bool chooseCardShown;
	public bool enhanceShown;
	public bool doneShown;
	
	string tutorialText1 = "Welcome to card enhancement! Here you can sacrifice a low level card to make your main card stronger";
	string tutorialText2 = "The Bottom panel displays all the cards that can be sacrificed. Choose carefully.";
	string tutorialText3 = "Tap on any of these cards at the bottom to start the enhancement.";
	string tutorialText4 = "Tap the ENHANCE button to begin the sacrifice.";
	string tutorialText5 = "Congratulations! You have completed the card enhancement tutorial! Go to My Cards to equip it.";

	EnhancementManager enhanceManager;
	
	void Start()
	{
		enhanceManager = gameObject.GetComponent<EnhancementManager>();
	}
	
	public void ShowBeginTutorial()
	{
		tutorialMask.SetActive(true);
		// Cards stay locked through the intro messages; only ShowChooseCard turns them back on.
		EnableDisableCards(false);
		genericMessage.init(tutorialText1, "OK", NextTutorial);


          Dictionary<string, object> custom = new Dictionary<string, object>();
          custom.Add("Stage", "Enhance Tutorial"); 
          Util.LogEvents( Values.al_tutorialEvent, custom);


	}	
	
	public void ShowExplaination()
	{
		explainShown = true;
		tutorialMask2.SetActive(true);
		genericMessage.init(tutorialText2, "OK", NextTutorial);
	}
	
	public void ShowChooseCard()
	{
		chooseCardShown = true;
		EnableDisableCards(true);
		genericMessage.init(tutorialText3);
	}
	
	public void ShowTapOnEnhance()
	{
		enhanceShown = true;
		tutorialMask2.SetActive(false);
		tutorialMask3.SetActive(true);
		
		// Marks the tutorial done, locally and on the saved player, at this step, before the
		// enhancement itself happens.
		PlayerPrefs.SetInt("ActivateEnhanceTutorial", 1);
		ServerData.Instance.my_player.enhanceTutDone = true;
		ServerData.Instance.my_player.savePlayer();
		// Adds one enhancement's cost to silver, so the enhancement this step asks for is covered,
		// and refreshes the top bar.
		ServerData.Instance.my_player.silver = ServerData.Instance.my_player.silver + Values.enhanceCost;
		topBar.ChangeSilver();
		
		backButton.interactable = false;
		genericMessage.init(tutorialText4);
		genericMessage.transform.position = new Vector3(genericMessage.transform.position.x, -2.77f, 0);
		
		// The main card's button and the back button stay off during this step; ShowTutorialDone
		// turns only the back button back on.
		enhanceManager.enhanceCardInfo.gameObject.GetComponent<Button>().enabled = false;
		
		arrow.gameObject.SetActive(true);
		// The arrow sits one unit above the enhance button, and its -90 degree rotation makes it
		// point down at it.
		Vector3 pos = enhanceManager.enhanceButton.gameObject.transform.position;
		pos.z = 0;
		pos.y = pos.y+1;
		arrow.transform.eulerAngles = new Vector3(0,0,-90);
		arrow.arrowPointingTo = arrowDirection.down;
		arrow.setPositon(pos);
	}
	
	public void ShowTutorialDone()
	{
		doneShown = true;
		tutorialMask3.SetActive(false);
		backButton.interactable = true;
		genericMessage.init(tutorialText5, "OK");
	}

	
	/// <summary>
	/// Once all three step flags are set, this only closes the message and hides the arrow.
	/// </summary>
	public void NextTutorial()
	{
		arrow.gameObject.SetActive(false);
		genericMessage.close();
		if(!explainShown)
		{
			ShowExplaination();
		}
		else if(!chooseCardShown)
		{
			ShowChooseCard();
		}
		else if(!enhanceShown)
		{
			ShowTapOnEnhance();
		}
	}
	
	public void EnableDisableCards(bool enable)
	{
		// Each child of the card panel is expected to carry a Button.
		foreach (Transform child in enhanceManager.enhanceCardPanel.transform)
		{
			child.GetComponent<Button>().enabled = enable;
		}
	}
}
