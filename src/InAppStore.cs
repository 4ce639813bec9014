using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Real-money purchases through the phone store's billing. A paid purchase is credited the way
/// Store_Canvas.ValidateFacebookPurchase credits a Facebook one; every attempt goes to
/// purchaseHistory, and a failed one is told to the player on the top bar.
/// </summary>
public static class InAppStore
{
	public static void BuyProduct(StoreData item)
	{
		Dictionary<string, object> alitems = new Dictionary<string, object>();
		alitems.Add("packId", item.packId);
		alitems.Add("price", item.price);
		Util.LogEvents(Values.al_inAppPurchase, alitems);

		string itemDesc = item.onSale ? item.saleDesc : item.packDesc;
		Store_Canvas.isMakingPurchase = true;
		Billing.Store.Buy(item.packId, delegate(bool paid, string receiptOrError) {
			Store_Canvas.isMakingPurchase = false;
			if (paid)
			{
				Credit(item, alitems);
				ServerData.Instance.store.SavePurchaseHistory(true, item.packId, itemDesc, string.Empty, receiptOrError);
			}
			else
			{
				Debug.Log("PURCHASE FAILED: " + receiptOrError);
				ServerData.Instance.store.SavePurchaseHistory(false, item.packId, itemDesc, receiptOrError, string.Empty);
				GameObject topBarObj = GameObject.Find("TopBar_Canvas");
				if (topBarObj != null)
				{
					topBarObj.GetComponent<TopBar_Canvas>().InitMessage("purchase failed. please try again", false);
				}
			}
		});
	}

	static void Credit(StoreData item, Dictionary<string, object> alitems)
	{
		PlayerData player = ServerData.Instance.my_player;
		int itemValue = item.onSale ? item.saleItemValue : item.itemValue;
		GameObject topBarObj = GameObject.Find("TopBar_Canvas");
		TopBar_Canvas topBar = topBarObj != null ? topBarObj.GetComponent<TopBar_Canvas>() : null;

		player.paidUser = true;
		Util.LogEvents(Values.al_inAppPurchaseCompleted, alitems);
		Dictionary<string, object> earned = new Dictionary<string, object>();
		earned.Add("location", "store");
		earned.Add("amount", itemValue);
		if (item.storeType == storePackType.silver)
		{
			player.purchasedSilver += itemValue;
			player.AddSilver(itemValue);
			if (topBar) topBar.ChangeSilver();
			Util.LogEvents(Values.al_silverEarned, earned);
			return;
		}

		// Gold packs and featured packs both credit gold; a featured pack also opens its cards.
		player.purchasedGold += itemValue;
		player.AddGold(itemValue);
		if (topBar) topBar.ChangeGold();
		Util.LogEvents(Values.al_goldEarned, earned);
		PurchasePowerUp puPanel = (PurchasePowerUp)Object.FindObjectOfType(typeof(PurchasePowerUp));
		if (puPanel != null)
		{
			puPanel.totalGoldOwned.text = player.gold.ToString();
		}
		if (item.storeType == storePackType.featured && Application.loadedLevelName == Values.scenes[Values.scn_homeScreen])
		{
			ServerData.Instance.OpenCardPackReward(item);
		}
	}
}
