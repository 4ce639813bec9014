using UnityEngine;
using System.Collections;

/// <summary>
/// Stands in for posting to Twitter: there is no Twitter account or service here, so every post
/// fails and the game's own failure path runs (SpecialStoreMessage.HandleTweetFailed for the
/// free-gold tweet, a message window on the card detail for a card tweet).
/// </summary>
public static class TwitterUtil
{
	public static IEnumerator PostImageFromURL(CardMeta card, string status)
	{
		Debug.Log("Tweet not posted (no Twitter service): " + status + " " + card.name);
		yield return null;
		SpecialStoreMessage storeMessage = Object.FindObjectOfType(typeof(SpecialStoreMessage)) as SpecialStoreMessage;
		if (storeMessage != null)
		{
			storeMessage.HandleTweetFailed();
		}
	}

	public static void PostImageToTwitter(Sprite image, string status)
	{
		Debug.Log("Tweet not posted (no Twitter service): " + status);
		GetCard getCard = Object.FindObjectOfType(typeof(GetCard)) as GetCard;
		if (getCard != null)
		{
			getCard.OpenMessageWindow("tweet failed. please try again");
		}
	}
}
