using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// My Cards tutorial (player state t_myCards): one hint per tab on its first visit, then a card's
/// details; closing them ends the main tutorial. Also the refill hint for an artifact with no uses
/// left (DeckBuilder.isRefillTutorialOn).
/// </summary>
public class MyCardTutorial : MonoBehaviour
{
	public GenericMsgScr genericMessage;
	public arrowBounce arrow;
	public GameObject tutorialMask;

	public bool charShown;
	public bool abiShown;
	public bool artShown;
	public bool doneShown;

	string tutorialText1 = "These are your character cards. The top row is your deck, the bottom row the rest of your cards. Drag a card up or down to move it. Now tap the ABILITIES tab.";
	string tutorialText2 = "Ability cards give your characters special powers in battle. Now tap the ARTIFACTS tab.";
	string tutorialText3 = "Artifacts make your cards stronger, but each use wears them out. Tap on any card to see its details.";
	string tutorialText4 = "Congratulations! Your deck is ready. Go out and explore the Demimonde!";
	string refillText = "This artifact has no uses left. Tap on it and refill it.";

	public void ShowCharacterTabTutorial()
	{
		charShown = true;
		tutorialMask.SetActive(true);
		genericMessage.init(tutorialText1);
		PointAt(GetComponent<TabSelecting>().abilitiesText.transform);

		Dictionary<string, object> custom = new Dictionary<string, object>();
		custom.Add("Stage", "My Cards Tutorial");
		Util.LogEvents(Values.al_tutorialEvent, custom);
	}

	public void ShowAbilitiesTabTutorial()
	{
		abiShown = true;
		genericMessage.init(tutorialText2);
		PointAt(GetComponent<TabSelecting>().artifactsText.transform);
	}

	/// <summary>
	/// During the refill tutorial the arrow points at the empty artifact instead.
	/// </summary>
	public void ShowArtifactTabTutorial()
	{
		if (DeckBuilder.isRefillTutorialOn)
		{
			tutorialMask.SetActive(true);
			genericMessage.init(refillText);
			PointAt(GetComponent<DeckBuilder>().FindEmptyArtifact().transform);
			return;
		}
		artShown = true;
		arrow.gameObject.SetActive(false);
		genericMessage.init(tutorialText3);
	}

	/// <summary>
	/// Runs when a card's details close; the tutorial ends only once every tab has been shown.
	/// </summary>
	public void ShowTutorialDone()
	{
		if (!charShown || !abiShown || !artShown || doneShown)
		{
			return;
		}
		doneShown = true;
		tutorialMask.SetActive(false);
		arrow.gameObject.SetActive(false);
		genericMessage.init(tutorialText4, "OK");

		DeckBuilder.isTutorialModeOn = false;
		PlayerData player = ServerData.Instance.my_player;
		player.setTutorialState(player.t_off);

		Dictionary<string, object> custom = new Dictionary<string, object>();
		custom.Add("Stage", "My Cards Tutorial Finished");
		Util.LogEvents(Values.al_tutorialEvent, custom);
	}

	/// <summary>
	/// Ends the refill tutorial once the refill popup is opened; the card's close button, locked
	/// for the tutorial, works again.
	/// </summary>
	public void CloseTutorial()
	{
		tutorialMask.SetActive(false);
		arrow.gameObject.SetActive(false);
		genericMessage.close();

		DeckBuilder.isRefillTutorialOn = false;
		ServerData.Instance.my_player.refillTutDone = true;
		ServerData.Instance.my_player.savePlayer();

		GetCard cardDetail = FindObjectOfType(typeof(GetCard)) as GetCard;
		if (cardDetail != null)
		{
			cardDetail.closeButton.interactable = true;
		}
		enabled = false;
	}

	void PointAt(Transform target)
	{
		// The arrow sits one unit above its target and points down at it.
		Vector3 pos = target.position;
		pos.z = 0;
		pos.y = pos.y + 1;
		arrow.gameObject.SetActive(true);
		arrow.transform.eulerAngles = new Vector3(0, 0, -90);
		arrow.arrowPointingTo = arrowDirection.down;
		arrow.setPositon(pos);
	}
}
