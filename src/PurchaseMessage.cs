/*
 * Shows a confirmation dialog for refilling energy or blood points with a given currency and cost.
 * init stores the price type, cost and a callback, shows the top bar's blocker and routes the back
 * button to OnButtonNo. OnButtonYes compares the cost with the player's gold or silver. When the
 * player is short, it opens the top bar's store message for that currency instead of running the
 * callback. Every path then closes through OnButtonNo, which hides the blocker and resets the back
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PurchaseMessage : MonoBehaviour
{
	public Text descText;
	public Text costText;
	public Image costImage;
	public Sprite[] costImages;
	storePriceTypes priceType;
	storePackType purchasingType;
	TopBar_Canvas topBar;
	UnityAction action;
	int cost;
	public Text buyButtonText;

	public void init (storePriceTypes _priceType, storePackType _purchasingType, int _cost, UnityAction _action)
	{
		Util.AddCloseDialogToBackButton (OnButtonNo);
		gameObject.SetActive (true);
		topBar = GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ();
		if (topBar) {
			topBar.blocker.SetActive (true);
		}
		priceType = _priceType;
		purchasingType = _purchasingType;
		cost = _cost;
		// The price type's enum value is used as the index, so costImages must have an entry at
		// the position of each price type passed in.
		costImage.overrideSprite = costImages [((int)priceType)];
		action = _action;

		// The enum name of priceType is written into the sentence as the currency word.
		string msg = "would you like to spend " + cost + " " + priceType + " to refill your ";
		if (purchasingType == storePackType.energy) {
			msg += "<color=#06C32E>"
				+ " energy "
				+ "</color>";
		} else if (purchasingType == storePackType.bp) {
			msg += "<color=#C32D06>"
				+ " blood points "
				+ "</color>";
		}
		descText.text = msg;
		buyButtonText.text = cost.ToString ();

		Canvas canvas = transform.parent.GetComponent<Canvas> ();
		if (canvas != null) {
			canvas.sortingOrder = canvas.sortingOrder;
		}
	}
	public void OnButtonYes ()
	{
		// A purchase is refused only when the cost exceeds the balance: 50 gold against 40 opens
		// the store, and 50 against 50 runs the action. Other price types skip the check.
		if (priceType == storePriceTypes.gold && cost > ServerData.Instance.my_player.gold) {
			topBar.storeMessage.init (storePackType.gold);
		} else if (priceType == storePriceTypes.silver && cost > ServerData.Instance.my_player.silver) {
			topBar.storeMessage.init (storePackType.silver);
		} else {
			action ();
		}
		OnButtonNo ();
	}
	public void OnButtonNo ()
	{
		// Looked up again so the blocker is cleared even when init never set topBar.
		topBar = GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas> ();
		if (topBar) {
			topBar.blocker.SetActive (false);
		}
		Util.ResetPhysicalBackButton ();
		gameObject.SetActive (false);
	}
}
