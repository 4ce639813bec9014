/*
 * Shows a store prompt whose picture, message and button label come from the pack type passed to
 * init, and turns on the top bar's blocker while it is open. The store button reads its own label
 * back to pick where to go: the deck builder, the PvP menu or the store. If the store is already
 * open, it selects the current tab again instead. Both buttons turn the blocker off and hide the
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreMessage : MonoBehaviour 
{
	private TopBar_Canvas topBar;

	public Sprite[] itemSprites;
	public Text text;
	public Text altText;
	public Image itemImage;
	public Text buttonText;
	private string myCardText = "my cards";
	private string battleText = "battle";

	public void init(storePackType _storePackType)
	{
		// This sends the device back button to the same path as the close button;
		// OnButtonPressClose resets it.
		Util.AddCloseDialogToBackButton(OnButtonPressClose);
		gameObject.SetActive(true);
		text.gameObject.SetActive(true);
		altText.gameObject.SetActive(false);
		itemImage.gameObject.SetActive(true);
		// The pack type's numeric value is used as the sprite index; value 0, or a value not below
		// the array length (for example 3 with three sprites), hides the image.
		if((int)_storePackType > 0 && (int)_storePackType < itemSprites.Length)
		{
			itemImage.overrideSprite = itemSprites[(int)_storePackType];
		}
		else
		{
			itemImage.gameObject.SetActive(false);
		}
		// Defaults are set first and the checks below override them per pack type; only powerUp
		// and hidden change the label, and the label later decides where the store button goes.
		buttonText.text = "store";
		text.text = "you need more";
		text.alignment = TextAnchor.UpperRight;
		if(_storePackType == storePackType.powerUp)
		{
			text.gameObject.SetActive(false);
			altText.gameObject.SetActive(true);
			altText.text = "need stronger cards? \n earn more gold by battling other players";
			buttonText.text = battleText;
		}

		if(_storePackType == storePackType.hidden)
		{
			text.gameObject.SetActive(false);
			altText.gameObject.SetActive(true);
			altText.text = "losing too often? \n Try evolving or enhancing your cards to be more powerful";
			buttonText.text = myCardText;
		}

		if(_storePackType == storePackType.cardpack)
		{
			text.gameObject.SetActive(false);
			altText.gameObject.SetActive(true);
			altText.text ="Having trouble? \nBuy more powerful cards!";
		}

		// The energy message shows the current sub-location's XP requirement only when it is
		// positive; otherwise the generic text stays.
		if(_storePackType == storePackType.energy && ServerData.Instance.getCurSubLocation().xp_req > 0)
		{
			text.text = "you need " + ServerData.Instance.getCurSubLocation().xp_req;
		}

		if(_storePackType == storePackType.bp)
		{
			text.text = "you need " + Values.bp_pvpCost;
		}

		topBar =  GameObject.Find ("TopBar_Canvas").GetComponent<TopBar_Canvas>();
		if(topBar)
		{
			topBar.blocker.SetActive(true);
		}
	}
	public void OnButtonPressStore()
	{
		if(topBar)
		{
			topBar.blocker.SetActive(false);
		}

		// In the battle scene, an open reward window is advanced as if its next button were
		// pressed.
		if (Application.loadedLevelName == Values.scenes[Values.scn_battle] && GameObject.Find("rewardWindow"))
		{
			GameObject.Find("rewardWindow").GetComponent<RewardsPF>().OnNextButtonPressed();
		}
		// In the store scene, no scene is loaded; the tab at Values.currStoreTab is selected
		// again.
		if(Application.loadedLevelName == Values.scenes[Values.scn_storeScreen])
		{
			Store_Canvas sCanvas = GameObject.Find("Canvas").GetComponent<Store_Canvas>();
			sCanvas.OnButtonPressTab(sCanvas.tabButtons[Values.currStoreTab]);
		}
		else
		{
			// The label set in init is compared with these same fields, so each label has to match
			// exactly to reach its scene.
			if(buttonText.text == myCardText)
			{
				Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
			}
			else if(buttonText.text == battleText)
			{
				Util.loadScene(Values.scenes[Values.scn_pvpMenu]);
			}
			else
			{
				Util.loadScene(Values.scenes[Values.scn_storeScreen]);
			}
		}
		gameObject.SetActive(false);
	}
	public void OnButtonPressClose()
	{
		if(topBar)
		{
			topBar.blocker.SetActive(false);
		}

		// If a GetCard object is present, its top bar is hidden as well.
		GetCard gc = FindObjectOfType(typeof(GetCard)) as GetCard;
		if(gc != null)
		{
			gc.HideTopBar();
		}

		Util.ResetPhysicalBackButton();
		gameObject.SetActive(false);
	}
}
