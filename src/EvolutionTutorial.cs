using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Evolve screen tutorial, the twin of EnhancementTutorial: explanation, picking a card, the EVOLVE
/// button, then the speed up once the card is evolving.
/// </summary>
public class EvolutionTutorial : MonoBehaviour 
{
	public GenericMsgScr genericMessage;
	public arrowBounce arrow;
	public TopBar_Canvas topBar;
	public Button backButton;
	public GameObject tutorialMask;
	public GameObject tutorialMask2;
	public GameObject tutorialMask3;
	
	public bool explainShown;
	public bool chooseCardShown;
	public bool evolveShown;
	public bool speedUpShown;
	public bool doneShown;
	
	string tutorialText1 = "Welcome to card evolution! Here you can merge two identical cards of the same stage into one stronger card";
	string tutorialText2 = "The Bottom panel displays all the cards your card can be merged with.";
	string tutorialText3 = "Tap on any of these cards at the bottom to choose it.";
	string tutorialText4 = "Tap the EVOLVE button to merge the two cards.";
	string tutorialText5 = "Your card is evolving. This takes time, but you can tap SPEED UP to finish it now with gold.";
	string tutorialText6 = "Congratulations! You have completed the card evolution tutorial! Go to My Cards to equip it.";

	// Looked up when needed: EvolutionManager disables this script before its Start could run.
	EvolutionManager evolveManager { get { return GetComponent<EvolutionManager>(); } }
	
	public void ShowBeginningTutorial()
	{
		tutorialMask.SetActive(true);
		// Cards stay untappable until ShowChooseCard re-enables them.
		EnableDisableCards(false);
		genericMessage.init(tutorialText1, "OK", NextTutorial);

		Dictionary<string, object> custom = new Dictionary<string, object>();
		custom.Add("Stage", "Evolve Tutorial"); 
		Util.LogEvents(Values.al_tutorialEvent, custom);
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
	
	public void ShowTapOnEvolve()
	{
		evolveShown = true;
		tutorialMask2.SetActive(false);
		tutorialMask3.SetActive(true);
		
		// Marks the tutorial finished before the evolve tap, so leaving now does not repeat it.
		PlayerPrefs.SetInt("ActivateEvolveTutorial", 1);
		ServerData.Instance.my_player.evolveTutDone = true;
		ServerData.Instance.my_player.savePlayer();
		// Grants the evolve cost so the player can afford the tutorial evolution.
		ServerData.Instance.my_player.silver = ServerData.Instance.my_player.silver + int.Parse(evolveManager.evolveCostText.text);
		topBar.ChangeSilver();
		
		// Back is blocked until the speed up step so the player must press EVOLVE.
		backButton.interactable = false;
		genericMessage.init(tutorialText4);
		
		// The picked card can no longer be put back.
		evolveManager.evolveCardInfo.gameObject.GetComponent<Button>().enabled = false;
		PointAt(evolveManager.evolveButton.transform);
	}

	public void ShowSpeedUpTutorial()
	{
		speedUpShown = true;
		tutorialMask.SetActive(false);
		tutorialMask2.SetActive(false);
		tutorialMask3.SetActive(false);
		backButton.interactable = true;
		genericMessage.init(tutorialText5);
		PointAt(evolveManager.speedUpButton.transform);
	}
	
	public void ShowTutorialDone()
	{
		doneShown = true;
		arrow.gameObject.SetActive(false);
		genericMessage.init(tutorialText6, "OK");
	}

	/// <summary>
	/// Advances through explanation, card choice and evolve tap in that fixed order; after those it
	/// only clears the current hint.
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
		else if(!evolveShown)
		{
			ShowTapOnEvolve();
		}
	}
	
	public void EnableDisableCards(bool enable)
	{
		foreach (Transform child in evolveManager.evolveCardPanel)
		{
			child.GetComponent<Button>().enabled = enable;
		}
	}

	void PointAt(Transform target)
	{
		// The arrow sits one unit above its target and points down at it.
		arrow.gameObject.SetActive(true);
		Vector3 pos = target.position;
		pos.z = 0;
		pos.y = pos.y + 1;
		arrow.transform.eulerAngles = new Vector3(0,0,-90);
		arrow.arrowPointingTo = arrowDirection.down;
		arrow.setPositon(pos);
	}
}
