/*
 * Shows one store pack and starts its purchase confirmation. init fills the image, title,
 * description and price text, with separate layouts for real-money and in-game prices and for sale
 * or regular pricing. While a sale is active, Update refreshes the countdown every frame and ends
 * the sale when the countdown returns null. OnButtonPress checks the connection, fills the
 * Store_Canvas's shared yes/no panel with this pack's details and cost icon, and hands the pack's
 * StoreData to the canvas.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Store_Object : MonoBehaviour
{

	public StoreData storeData;

	Store_Canvas storeCanvas;
	ServerData srvr;
	public Image image;
	public Text titleText;
	public Text descText;
	public Image costTextImage;
	public Text costText;
	public Button buyButton;

	/// <summary>
	/// Drives the countdown in Update and is changed only through ActivateSale.
	/// </summary>
	bool isSale;

	public Text saleText;
	public GameObject saleTimer;
	public Image saleTextImage;
	public Text saleTimerText;
	public Image saleStrikethrough;
	public GameObject saleImage;
	string timer;

	TopBar_Canvas topBar;

	public GameObject featuredPanel;

	GameSound sounds;

	bool makePurchase;

	public GameObject loadWindow;

	public Text percText;

	bool startPurchase;

	public Text bonusText;

	public Image bestValueImg;

	void Start ()
	{
		srvr = ServerData.Instance;
		topBar = GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ();
		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
	}

	void Update ()
	{
		//Check sale time
		if (isSale) {

			// A null result means the sale time has passed, so the sale visuals are switched off.
			timer = Util.CountdownGenerator (storeData.saleTime);
			if (timer == null) {
				ActivateSale (false);
			} else {
				saleTimerText.text = timer;
			}

		}
	}

	/// <summary>
	/// Keeps the flag and the three sale visuals in step.
	/// </summary>
	void ActivateSale (bool isOn)
	{
		isSale = isOn;
		saleTimer.SetActive (isOn);
		saleImage.SetActive (isOn);
		saleStrikethrough.enabled = isOn;
	}

	public void init (StoreData data, Sprite costSprite, Sprite rewardSprite, Store_Canvas sc)
	{
		gameObject.SetActive (true);
		storeCanvas = sc;
		storeData = data;
		image.overrideSprite = rewardSprite;
		if (costSprite != null) {
			costTextImage.overrideSprite = costSprite;
			saleTextImage.overrideSprite = costSprite;
		} else {
			// Without a sprite the cost icon is hidden; saleTextImage keeps its previous sprite.
			costTextImage.enabled = false;
		}
		// init only switches the featured panel on, never off.
		if (storeData.isFeatured) {
			featuredPanel.SetActive (true);
		}
		// The sale state is cleared first, so a pack that is not on sale never shows the sale
		// visuals.
		ActivateSale (false);
		titleText.text = data.packName;
		if (data.storeType == storePackType.powerUp) {
			descText.text = data.packDesc;
		} else {
			descText.text = data.bundleName;
		}
		if (data.onSale) {
			ActivateSale (true);
		}
		// In both price branches, a sale puts the price in costText, packDesc in saleText and
		// saleDesc in the title; without a sale, costText is emptied and the price goes into the
		// white saleText.
		if (data.priceType == storePriceTypes.realMoney) {
			if (isSale) {
				costText.text = "$" + data.price + " " + data.moneyType;
				saleText.text = data.packDesc;
				titleText.text = data.saleDesc ?? string.Empty;

				// An item value of 150 against a sale item value of 100 gives 1.5 × 10 = 15, shown
				// as "15% MORE!".
				var percentMore = (int)(((float)data.itemValue / (float)data.saleItemValue) * 10f);

				// When the result is not positive, percText keeps whatever text it already had.
				if (percentMore > 0) {
					percText.text = percentMore + "% MORE!";
				}
			} else {
				costText.text = string.Empty;
				saleText.color = Color.white;
				saleText.text = "$" + data.price + " " + data.moneyType;
			}
		} else {
			if (isSale) {
				costText.text = data.price.ToString ();
				saleText.text = data.packDesc;
				titleText.text = data.saleDesc ?? string.Empty;

				var percentMore = (int)(((float)data.itemValue / (float)data.saleItemValue) * 10f);

				if (percentMore > 0) {
					percText.text = percentMore + "% MORE!";
				}
			} else {
				costText.text = string.Empty;
				saleText.color = Color.white;
				saleText.text = data.price.ToString ();
			}
		}

		if (bestValueImg != null) {
			bestValueImg.gameObject.SetActive (data.bestValue);
		}
	}

	public void OnButtonPress ()
	{
		if (sounds) {
			sounds.PlayButtonSound ();
		}
		var networkStatus = ServerData.Instance.CheckInternetConnected (true, null);

		if (networkStatus) {
			// One yes/no panel on the canvas is shared by every pack and refilled on each press.
			storeCanvas.yesNoPanel.gameObject.SetActive (true);
			Util.AddCloseDialogToBackButton (storeCanvas.CloseYesNoPanel);
			// The tutorial's generic message is closed while the canvas's tutorial mode flag is
			// on.
			if (storeCanvas.isTutorialModeOn) {
				storeCanvas.genericMessage.close ();
			}
			storeCanvas.yesNoTitleText.text = "DO YOU WANT TO PURCHASE";
			if (storeData.storeType != storePackType.powerUp) {
				// Non-power-up packs add the bundle name on its own line, matching init, where
				// those packs show bundleName instead of packDesc.
				storeCanvas.yesNoTitleText.text += Environment.NewLine + storeData.bundleName + Environment.NewLine;
			}
			if (isSale) {
				storeCanvas.yesNoMessageText.text = storeData.saleDesc;
			} else {
				storeCanvas.yesNoMessageText.text = storeData.packDesc;
			}

			if (storeData.priceType == storePriceTypes.realMoney) {
				storeCanvas.yesNoCostText.text = "$" + storeData.price;
				storeCanvas.yesNoCostImage.gameObject.SetActive (false);
			} else {
				storeCanvas.yesNoCostText.text = storeData.price.ToString ();
				storeCanvas.yesNoCostImage.gameObject.SetActive (true);
				// Reuses the sprite chosen in init, so the dialog shows the same currency icon as
				// the pack.
				storeCanvas.yesNoCostImage.overrideSprite = costTextImage.overrideSprite;
			}

			storeCanvas.yesNoButton.interactable = true;
			storeCanvas.yesNoButton.gameObject.SetActive (true);
			// The canvas receives this pack's data so it knows which pack the open dialog is
			// about.
			storeCanvas.storeData = storeData;
		}
	}
}
