/*
 * Shows one reward card face down that turns over when pressed, for either the store canvas or the
 * avatar chooser. Both Init overloads reset the card to its back, show the glow for rarity 40 or
 * above, and load the card's picture into the hidden cardRewardImage from ServerData's
 * cardsMetaList. A first press starts the FlipCard coroutine and tells whichever owner is set to
 * update its reveal button. Later presses open the card detail panel through OpenCardDetail's
 * static IDs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class Store_Card : MonoBehaviour
{

	Store_Canvas storeCanvas;
	ChooseAvatar chooseAvatar;
	public Image cardImage;
	public Button cardButton;
	string rewardId;

	public Image cardRewardImage;

	/// <summary>
	/// Set as soon as the flip coroutine starts, so a press during the animation opens the detail
	/// view instead of flipping again.
	/// </summary>
	public bool isFlipped;

	public Sprite cardBack;

	public GameObject legendaryGlow;

	OpenCardDetail openCardDetail;

	public void Init (CardMeta rewardMeta,Store_Canvas sc = null)
	{
		openCardDetail = GetComponent<OpenCardDetail> ();
		storeCanvas = sc;
		gameObject.SetActive (true);
		rewardId = rewardMeta.objectID;

		// Rarity 40 and above counts as legendary.
		if (rewardMeta.rarity >= 40) {
			//Legendary card glow
			legendaryGlow.SetActive (true);
		} else {
			legendaryGlow.SetActive (false);
		}
		isFlipped = false;
		cardButton.interactable = true;
		cardImage.overrideSprite = cardBack;
		CardMeta crd = ServerData.Instance.cardsMetaList [rewardId];
		crd.loadImageToSprite (null, cardRewardImage);
	}
	/// <summary>
	/// Same setup for the avatar chooser; storeCanvas keeps whatever value it had.
	/// </summary>
	public void Init (CardMeta rewardMeta,ChooseAvatar ca)
	{
		openCardDetail = GetComponent<OpenCardDetail> ();
		chooseAvatar = ca;
		gameObject.SetActive (true);
		rewardId = rewardMeta.objectID;

		if (rewardMeta.rarity >= 40) {
			//Legendary card glow
			legendaryGlow.SetActive (true);
		} else {
			legendaryGlow.SetActive (false);
		}
		isFlipped = false;
		cardButton.interactable = true;
		cardImage.overrideSprite = cardBack;
		CardMeta crd = ServerData.Instance.cardsMetaList [rewardId];
		crd.loadImageToSprite (null, cardRewardImage);
	}
	public void OnButtonPressed ()
	{
		if (!isFlipped) {
			StartCoroutine (FlipCard ());
			if (storeCanvas != null) {
				storeCanvas.ChangeRevealButton ();
			}
			if (chooseAvatar != null) {
				chooseAvatar.ChangeRevealButton ();
			}
		} else {
			// The static IDs are set before the panel opens; the empty data ID leaves only the
			// meta ID to identify the card.
			OpenCardDetail.cardMetaObjectID = rewardId;
			OpenCardDetail.cardDataObjectID = string.Empty;
			openCardDetail.OpenCardDetailPanel (null,null);
		}
	}
	public IEnumerator FlipCard ()
	{
		if (!isFlipped) {
			isFlipped = true;

			// Turns 0 to 90 degrees in 5-degree steps (19 poses), swaps the sprite while the card
			// is edge-on, then turns back from 90 to 0. Each tiny wait lasts at least one frame,
			// so the flip takes about 38 frames.
			for (float i = 0; i <= 90f; i += 5f) {
				GetComponent<RectTransform> ().localEulerAngles = new Vector3 (0f, i, 0f);

				yield return new WaitForSeconds (.001f);
			}

			// At 90 degrees the card is edge-on, so the swap from back to face is not visible.
			cardImage.overrideSprite = cardRewardImage.sprite;

			for (float i = 90; i >= 0f; i -= 5f) {
				GetComponent<RectTransform> ().localEulerAngles = new Vector3 (0f, i, 0f);

				yield return new WaitForSeconds (.001f);
			}
		}
	}
}
