using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// In-game offer for a power-up that has run out: buys the store's power-up pack (itemValue of the
/// named power-up, or random ones when no name is given) for the current mini-game with gold or
/// silver. Too little brings up the top bar's store prompt; a real-money pack is bought through
/// InAppStore.
/// </summary>
public class PurchasePowerUp : MonoBehaviour {

	public Text titleText;
	public Text descText;
	public Text priceText;
	public Text totalGoldOwned;
	public Image powerUpImage;

	StoreData storeData;
	string powerUpName;
	bool isElite;

	public void Init(StoreData data, string powerUpName, bool isElite)
	{
		Util.AddCloseDialogToBackButton(OnButtonClose);
		gameObject.SetActive(true);
		storeData = data;
		this.powerUpName = powerUpName;
		this.isElite = isElite;

		titleText.text = string.IsNullOrEmpty(powerUpName) || data.priceType == storePriceTypes.realMoney ? data.packName : powerUpName + " x" + Amount();
		descText.text = data.onSale ? data.saleDesc : data.packDesc;
		priceText.text = data.priceType == storePriceTypes.realMoney ? "$" + data.price : ((int)data.price).ToString();
		totalGoldOwned.text = ServerData.Instance.my_player.gold.ToString();
		if (!string.IsNullOrEmpty(powerUpName))
		{
			powerUpImage.sprite = Resources.Load<Sprite>("Sprites/PowerUp/" + powerUpName);
		}
	}

	int Amount()
	{
		return storeData.onSale ? storeData.saleItemValue : storeData.itemValue;
	}

	public void OnButtonBuy()
	{
		// A real-money pack goes through the phone store; the dialog stays open and InAppStore
		// updates totalGoldOwned once it is paid.
		if (storeData.priceType == storePriceTypes.realMoney)
		{
			InAppStore.BuyProduct(storeData);
			return;
		}
		PlayerData player = ServerData.Instance.my_player;
		int price = (int)storeData.price;
		bool silver = storeData.priceType == storePriceTypes.silver;
		TopBar_Canvas topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		if ((silver ? player.silver : player.gold) < price)
		{
			if (topBar)
			{
				topBar.LoadStoreMessage(silver ? storePackType.silver : storePackType.gold);
			}
			return;
		}

		PowerUpMenu menu = FindObjectOfType(typeof(PowerUpMenu)) as PowerUpMenu;
		Values.miniGameType gameType = Application.loadedLevelName == Values.scenes[Values.scn_memory] ? Values.miniGameType.memoryMatch : Values.miniGameType.match3;
		string[] names = gameType == Values.miniGameType.match3
			? (isElite ? Values.match3ElitePowerUp : Values.match3CommonPowerUp)
			: (isElite ? Values.memoryElitePowerUp : Values.memoryCommonPowerUp);
		int index = string.IsNullOrEmpty(powerUpName) ? -1 : System.Array.FindIndex(names, n => n.ToLower() == powerUpName.ToLower());

		if (silver) player.SubtractSilver(price); else player.SubtractGold(price);
		if (topBar && silver) topBar.ChangeSilver();
		else if (topBar) topBar.ChangeGold();
		totalGoldOwned.text = player.gold.ToString();
		if (index < 0 && isElite) player.AddRandomPowerUps_Elite(Amount(), gameType);
		else if (index < 0) player.AddRandomPowerUps_Common(Amount(), gameType);
		else if (isElite) player.AddElitePowerups(index, Amount(), gameType);
		else player.AddCommonPowerups(index, Amount(), gameType);

		Dictionary<string, object> alitems = new Dictionary<string, object>();
		alitems.Add("location", "in-game");
		alitems.Add("amount", price);
		alitems.Add("packId", storeData.packId);
		Util.LogEvents(silver ? Values.al_silverSpent : Values.al_goldSpent, alitems);
		Util.LogEvents(silver ? Values.al_purSilverPowerUp : Values.al_purGoldPowerUp, null);

		Close();
		if (menu != null)
		{
			menu.UpdatePowerUpCount();
		}
	}

	public void OnButtonClose()
	{
		Util.LogEvents(Values.al_inGamePowerUpPurCancel, null);
		Close();
	}

	/// <summary>
	/// Gives the board back the input PowerUpMenu.OpenStoreMessage took from it.
	/// </summary>
	void Close()
	{
		Util.ResetPhysicalBackButton();
		PowerUpMenu menu = FindObjectOfType(typeof(PowerUpMenu)) as PowerUpMenu;
		if (menu != null && menu.match3 != null)
		{
			menu.match3.EnableDisableSymbol(true);
		}
		if (Application.loadedLevelName == Values.scenes[Values.scn_memory] && GameObject.Find("GameBoard"))
		{
			GameObject.Find("GameBoard").GetComponent<GameboardController>().DisableCards(true);
		}
		gameObject.SetActive(false);
	}
}
