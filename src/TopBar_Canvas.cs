using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Top bar of most scenes: the player's name, level, gold, silver, energy and blood points, the
/// refill countdowns, the refill buttons and the store prompts.
/// </summary>
public class TopBar_Canvas : MonoBehaviour
{
	public Image panel;
	public GameObject blocker;
	public Text nameText;
	public Text levelText;
	public Text xpText;
	public Text goldText;
	public Text silverText;
	public Text energyText;
	public Text energyTimerText;
	public Text bpText;
	public Text bpTimerText;

	public PurchaseMessage purchaseMessage;
	public StoreMessage storeMessage;
	public SpecialStoreMessage specialStoreMessage;
	public CardMaxWindow cardMaxWindow;

	// While the rewards window is up it updates the texts itself, one reward at a time.
	public bool rewardsUp = false;

	GenericMsgScr message;
	IEnumerator bpCountDown;
	IEnumerator energyCountDown;

	void Awake()
	{
		// The prompts and the blocker open only when asked for.
		blocker.SetActive(false);
		purchaseMessage.gameObject.SetActive(false);
		storeMessage.gameObject.SetActive(false);
		specialStoreMessage.gameObject.SetActive(false);
		cardMaxWindow.gameObject.SetActive(false);
	}

	void OnEnable()
	{
		StartCoroutine(Refresh());
	}

	IEnumerator Refresh()
	{
		// One frame first, so whoever created the bar can set rewardsUp.
		yield return null;
		while (!Values.serverInitComplete() || ServerData.Instance.my_player == null)
		{
			yield return null;
		}
		if (!rewardsUp)
		{
			ChangeGold();
			ChangeSilver();
			ChangeXP();
		}
		ChangeName();
		ChangeBP();
		ChangeEnergy();
		TriggerBPCountDown();
		TriggerEnergyCountDown();
	}

	public void ChangeGold()
	{
		goldText.text = ServerData.Instance.my_player.gold.ToString();
	}

	public void ChangeSilver()
	{
		silverText.text = ServerData.Instance.my_player.silver.ToString();
	}

	public void ChangeXP()
	{
		PlayerData p = ServerData.Instance.my_player;
		levelText.text = p.level.ToString();
		xpText.text = p.xp + "/" + (int)p.getXpFromLevel(p.level);
	}

	public void ChangeName()
	{
		nameText.text = ServerData.Instance.my_player.username;
	}

	public void ChangeBP()
	{
		PlayerData p = ServerData.Instance.my_player;
		bpText.text = p.bloodPoints_current + "/" + p.bloodPoints_max;
	}

	public void ChangeEnergy()
	{
		PlayerData p = ServerData.Instance.my_player;
		energyText.text = p.energy_current + "/" + p.energy_max;
	}

	//###################################################
	//				REFILL COUNTDOWNS
	//###################################################

	public void TriggerBPCountDown()
	{
		if (bpCountDown != null)
			StopCoroutine(bpCountDown);
		bpCountDown = null;
		if (gameObject.activeInHierarchy)
		{
			bpCountDown = RefillCountDown(true);
			StartCoroutine(bpCountDown);
		}
	}

	public void TriggerEnergyCountDown()
	{
		if (energyCountDown != null)
			StopCoroutine(energyCountDown);
		energyCountDown = null;
		if (gameObject.activeInHierarchy)
		{
			energyCountDown = RefillCountDown(false);
			StartCoroutine(energyCountDown);
		}
	}

	/// <summary>
	/// One point comes back every Values.bpTimer (energyTimer) seconds after lastBPUsedDate
	/// (lastEnergyUsedDate), up to the max. The seconds left on the current point are kept in
	/// PlayerData.bpTimer (energyTimer), which SubtractBP (SubtractEnergy) reads.
	/// </summary>
	IEnumerator RefillCountDown(bool isBP)
	{
		PlayerData p = ServerData.Instance.my_player;
		Text timerText = isBP ? bpTimerText : energyTimerText;
		while (true)
		{
			int missing = isBP ? p.bloodPoints_max - p.bloodPoints_current : p.energy_max - p.energy_current;
			if (missing <= 0)
				break;
			int period = isBP ? Values.bpTimer : Values.energyTimer;
			DateTime last = isBP ? p.lastBPUsedDate : p.lastEnergyUsedDate;
			double elapsed = ServerData.Instance.GetCurrentServerTime().Subtract(last).TotalSeconds;
			int gained = (int)Math.Min(elapsed / period, missing);
			if (gained > 0)
			{
				// The date moves first so that the save in AddBP/AddEnergy carries it.
				if (isBP)
				{
					p.lastBPUsedDate = last.AddSeconds(gained * period);
					p.AddBP(gained);
					ChangeBP();
				}
				else
				{
					p.lastEnergyUsedDate = last.AddSeconds(gained * period);
					p.AddEnergy(gained);
					ChangeEnergy();
				}
				continue;
			}
			float left = (float)(period - elapsed);
			if (isBP)
				p.bpTimer = left;
			else
				p.energyTimer = left;
			timerText.text = Util.CountDownNoRoutine(left);
			yield return new WaitForSeconds(1f);
		}
		timerText.text = string.Empty;
	}

	//###################################################
	//				REFILLS FOR GOLD
	//###################################################

	public void OnButtonPressAddBP()
	{
		PlayerData p = ServerData.Instance.my_player;
		if (p.bloodPoints_current >= p.bloodPoints_max)
			InitMessage("Your blood points are already full", false);
		else
			purchaseMessage.init(storePriceTypes.gold, storePackType.bp, Values.bp_refillCost, PurchaseBP);
	}

	public void OnButtonPressAdEng()
	{
		PlayerData p = ServerData.Instance.my_player;
		if (p.energy_current >= p.energy_max)
			InitMessage("Your energy is already full", false);
		else
			purchaseMessage.init(storePriceTypes.gold, storePackType.energy, Values.energy_refillCost, PurchaseEnergy);
	}

	public void PurchaseBP()
	{
		PlayerData p = ServerData.Instance.my_player;
		if (!SpendGold(Values.bp_refillCost, Values.al_refillBlood))
			return;
		p.ChangeBloodPoints(p.bloodPoints_max);
		p.savePlayer();
		ChangeBP();
		TriggerBPCountDown();
	}

	public void PurchaseEnergy()
	{
		PlayerData p = ServerData.Instance.my_player;
		if (!SpendGold(Values.energy_refillCost, Values.al_refillEnergy))
			return;
		p.ChangeEnergy(p.energy_max);
		p.savePlayer();
		ChangeEnergy();
		TriggerEnergyCountDown();
	}

	// Short of gold, the "you need more gold" prompt opens instead.
	bool SpendGold(int cost, string refillEvent)
	{
		PlayerData p = ServerData.Instance.my_player;
		if (p.gold < cost)
		{
			Values.currStoreTab = 1;
			LoadStoreMessage(storePackType.gold);
			return false;
		}
		p.gold -= cost;
		ChangeGold();
		Util.LogEvents(refillEvent);
		Util.LogEvents(Values.al_goldSpent, new Dictionary<string, object>() { { "location", refillEvent }, { "amount", cost } });
		return true;
	}

	//###################################################
	//				MESSAGES
	//###################################################

	/// <summary>
	/// Shows a message over the bar. While waiting (for example "Tweeting...") it has no button;
	/// the next message replaces it.
	/// </summary>
	public void InitMessage(string msg, bool waiting)
	{
		if (message == null)
		{
			message = ((GameObject)Instantiate(Resources.Load("Prefabs/Utilities/GenericMessage"))).GetComponent<GenericMsgScr>();
			message.transform.SetParent(transform, false);
		}
		message.init(msg);
		message.showButton(!waiting);
	}

	public void LoadStoreMessage(storePackType type)
	{
		storeMessage.init(type);
	}

	public void LoadSpecialStoreMessage()
	{
		specialStoreMessage.Init();
	}
}
