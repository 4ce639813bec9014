using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Card collections tutorial, in the shape of EnhancementTutorial. CardCollectionsManager starts one
/// of three: the spinner (spinTut) or card stealing (battleTut) through ShowBeginTutorial, or the
/// lock (lockTut) through ShowLockTutorial; the lock one ends with the profile hint.
/// </summary>
public class CardCollectionTutorial : MonoBehaviour
{
	public GenericMsgScr genericMessage;
	public arrowBounce arrow;
	public TopBar_Canvas topBar;
	public GameObject tutorialMask;

	public bool chooseCardShown;
	public bool actionShown;
	public bool battleShown;
	public bool lockButtonShown;

	string tutorialText1 = "Welcome to Card Collection! Collect the displayed cards to receive a reward.";
	string tutorialText2 = "Tap on a card you don't have yet.";
	string spinText = "Tap SPIN for a chance to win this card on the wheel of fortune.";
	string battleText = "Tap BATTLE to steal this card from another player.";
	string battleText2 = "Defeat its owner in battle and the card is yours. Tap YES to fight.";
	string lockText1 = "One of your cards has been stolen! Protect your cards with locks. Tap on one of your ability cards.";
	string lockText2 = "Tap LOCK to protect this card from thieves for 5 days.";
	string lockText3 = "Your card is protected now. Close the card to continue.";
	string profileText = "Tap on your name on the top bar to see your profile, with the locks you have left.";

	CardCollectionsManager manager { get { return GetComponent<CardCollectionsManager>(); } }

	public void ShowBeginTutorial()
	{
		tutorialMask.SetActive(true);
		genericMessage.init(tutorialText1, "OK", NextTutorial);

		Dictionary<string, object> custom = new Dictionary<string, object>();
		custom.Add("Stage", manager.spinTut ? "Spinner Tutorial" : "Card Stealing Tutorial");
		Util.LogEvents(Values.al_tutorialEvent, custom);
	}

	public void ShowLockTutorial()
	{
		tutorialMask.SetActive(true);
		genericMessage.init(lockText1);

		Dictionary<string, object> custom = new Dictionary<string, object>();
		custom.Add("Stage", "Lock Tutorial");
		Util.LogEvents(Values.al_tutorialEvent, custom);
	}

	/// <summary>
	/// Called by the OK button, by a tapped card (CardInfo), by the battle button
	/// (CardCollectionSubMenu) and by the lock button (GetCard); each call shows the next hint.
	/// </summary>
	public void NextTutorial()
	{
		arrow.gameObject.SetActive(false);
		genericMessage.close();
		if (CardCollectionsManager.lockTut)
		{
			if (!lockButtonShown)
			{
				lockButtonShown = true;
				genericMessage.init(lockText2);
			}
			else if (!manager.profileTut)
			{
				// OpenCardDetail shows the profile hint when the card closes.
				manager.profileTut = true;
				genericMessage.init(lockText3);
				GetCard cardDetail = FindObjectOfType(typeof(GetCard)) as GetCard;
				if (cardDetail != null)
				{
					cardDetail.closeButton.interactable = true;
				}
			}
		}
		else if (!chooseCardShown)
		{
			chooseCardShown = true;
			genericMessage.init(tutorialText2);
		}
		else if (!actionShown)
		{
			actionShown = true;
			if (manager.spinTut)
			{
				ServerData.Instance.my_player.spinnerTutDone = true;
				ServerData.Instance.my_player.savePlayer();
				genericMessage.init(spinText);
			}
			else
			{
				genericMessage.init(battleText);
			}
		}
		else if (manager.battleTut && !battleShown)
		{
			battleShown = true;
			genericMessage.init(battleText2);
		}
	}

	/// <summary>
	/// Last step of the lock tutorial: points at the player's name on the top bar and hands the
	/// screen back.
	/// </summary>
	public void ShowProfileTutorial()
	{
		manager.profileTut = false;
		CardCollectionsManager.lockTut = false;
		manager.isTutorialModeOn = false;
		manager.scrollRect.enabled = true;
		tutorialMask.SetActive(false);

		Vector3 pos = topBar.xpText.transform.position;
		pos.y -= 0.8f;
		arrow.gameObject.SetActive(true);
		arrow.transform.eulerAngles = new Vector3(0f, 0f, 90f);
		arrow.arrowPointingTo = arrowDirection.up;
		arrow.setPositon(pos);
		genericMessage.init(profileText, "OK", () => {
			arrow.gameObject.SetActive(false);
			enabled = false;
		});
	}
}
