using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Asks the player to confirm a fight against one opponent. Yes runs the caller's action, which
/// validates the battle (PVPServerData.ValidatePVPBattle), once blood points and deck allow it; No
/// closes. The PvP and tournament screens keep one panel and hide it; the home screen makes one
/// from the prefab for each fight and destroys it.
/// </summary>
public class Rematch_panel : MonoBehaviour {

	public Text titleText;
	public Text nameText;
	public Text messageText;
	public Image cardImage;
	public Image symbolImage;
	public Image stolenCardImage;
	public Button yesButton;
	public Button noButton;

	// Set by PVPServerData.UpdateFriendsList when an opponent is added as a friend.
	public static bool friendAdded;

	UnityAction yesAction;
	bool destroyOnClose;

	// A fight from the PvP or tournament list; the list entry's images are shown.
	public void CreateNewMatchPanel(CardData opponent, UnityAction action, Image card, Image symbol)
	{
		Open("fight", opponent.name, opponent.level, action, false);
		CopyImage(card, cardImage);
		CopyImage(symbol, symbolImage);
	}

	// A fight with a friend from the news feed.
	public void CreateNewMatchPanel(CardData opponent, UnityAction action, CardMeta avatar)
	{
		Open("fight", opponent.name, opponent.level, action, true);
		LoadAvatar(avatar);
	}

	public void CreateRematchPanel(AttackerMeta attacker, UnityAction action, CardMeta avatar)
	{
		Open("revenge", attacker.name, 0, action, true);
		LoadAvatar(avatar);
	}

	public void CreateRematchPanel(NotificationMeta attacker, UnityAction action, CardMeta avatar)
	{
		Open("revenge", attacker.attackerName, attacker.attackerLevel, action, true);
		LoadAvatar(avatar);
	}

	// A rematch from the recent fights; with stolenCardMetaId the card to win back is shown too.
	public void CreateRematchPanel(PVPHistoryData history, UnityAction action, Image card, Image symbol, string stolenCardMetaId)
	{
		string opponent = history.playerIsAttacker ? history.targetName : history.attackerName;
		Open("rematch", opponent, 0, action, false);
		CopyImage(card, cardImage);
		CopyImage(symbol, symbolImage);
		if (!string.IsNullOrEmpty(stolenCardMetaId) && ServerData.Instance.cardsMetaList.ContainsKey(stolenCardMetaId))
		{
			stolenCardImage.gameObject.SetActive(true);
			ServerData.Instance.cardsMetaList[stolenCardMetaId].loadImageToSprite(null, stolenCardImage);
			messageText.text += "\nwin back your card!";
		}
	}

	void Open(string title, string opponentName, int level, UnityAction action, bool destroy)
	{
		gameObject.SetActive(true);
		yesAction = action;
		destroyOnClose = destroy;
		titleText.text = title;
		nameText.text = level > 0 ? opponentName + "\nLevel " + level : opponentName;
		messageText.text = "fight " + opponentName + " for " + Values.bp_pvpCost + " blood point?";
		stolenCardImage.gameObject.SetActive(false);
		yesButton.interactable = true;
		yesButton.onClick.RemoveAllListeners();
		yesButton.onClick.AddListener(OnButtonYes);
		noButton.onClick.RemoveAllListeners();
		noButton.onClick.AddListener(OnButtonNo);
		Util.AddCloseDialogToBackButton(OnButtonNo);
	}

	void LoadAvatar(CardMeta avatar)
	{
		cardImage.gameObject.SetActive(avatar != null);
		if (avatar != null)
		{
			avatar.loadImageToSprite(null, cardImage);
		}
	}

	static void CopyImage(Image from, Image to)
	{
		to.overrideSprite = from.overrideSprite != null ? from.overrideSprite : from.sprite;
	}

	/// <summary>
	/// Checked as BattleForCardsPanel.ValidateBattle checks: too few blood points offers the
	/// refill, a deck not fit for battle gets Values.IsReadyForBattle's own message.
	/// </summary>
	public void OnButtonYes()
	{
		if (ServerData.Instance.my_player.bloodPoints_current < Values.bp_pvpCost)
		{
			OnButtonNo();
			TopBar_Canvas topbar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
			topbar.purchaseMessage.init(storePriceTypes.gold, storePackType.bp, Values.bp_refillCost, topbar.PurchaseBP);
		}
		else if (!Values.IsReadyForBattle())
		{
			OnButtonNo();
		}
		else
		{
			// One tap sends one validation.
			yesButton.interactable = false;
			yesAction();
			OnButtonNo();
		}
	}

	public void OnButtonNo()
	{
		Util.ResetPhysicalBackButton();
		// The list entries raise their screen's blocker when they open this panel.
		GameObject canvas = GameObject.Find("PVPMain_Canvas");
		if (canvas == null)
			canvas = GameObject.Find("Tournament_Canvas");
		if (canvas != null && canvas.transform.Find("blocker") != null)
			canvas.transform.Find("blocker").gameObject.SetActive(false);
		if (destroyOnClose)
			Destroy(gameObject);
		else
			gameObject.SetActive(false);
	}
}
