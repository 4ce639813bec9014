using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Shown when the player holds more cards than inventorySlot allows: go to My Cards to sell or
/// sacrifice cards, or buy Values.additionalSlot more slots for Values.slotCost gold.
/// </summary>
public class CardMaxWindow : MonoBehaviour
{
	public Text messageText;
	public Text costText;

	public void init()
	{
		gameObject.SetActive(true);
		PlayerData p = ServerData.Instance.my_player;
		messageText.text = "Your card inventory is full (" + p.GetCardTotal() + "/" + p.inventorySlot
			+ "). Sell or sacrifice cards in My Cards, or add " + Values.additionalSlot + " slots.";
		costText.text = Values.slotCost.ToString();
	}

	public void OnButtonPressMyCards()
	{
		gameObject.SetActive(false);
		Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
	}

	public void OnButtonPressExpand()
	{
		PlayerData p = ServerData.Instance.my_player;
		TopBar_Canvas topBar = GetComponentInParent<TopBar_Canvas>();
		if (p.gold < Values.slotCost)
		{
			Values.currStoreTab = 1;
			topBar.LoadStoreMessage(storePackType.gold);
			return;
		}
		p.inventorySlot += Values.additionalSlot;
		p.SubtractGold(Values.slotCost);
		topBar.ChangeGold();
		Util.LogEvents(Values.al_expandInventory);
		Util.LogEvents(Values.al_goldSpent, new Dictionary<string, object>() { { "location", Values.al_expandInventory }, { "amount", Values.slotCost } });
		// Still over the limit: the window stays with the new count.
		if (p.GetCardTotal() > p.inventorySlot)
			init();
		else
			gameObject.SetActive(false);
	}
}
