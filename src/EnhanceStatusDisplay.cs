using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// On the My Cards screen: cards whose enhancement time is over are made ready to use again, and
/// when the player came from an "enhanced" notice (goToEnhanceStatus) they are told so.
/// </summary>
public class EnhanceStatusDisplay : MonoBehaviour {

	public static bool goToEnhanceStatus;

	IEnumerator Start () {
		while (!Values.serverInitComplete()) {
			yield return null;
		}
		PlayerData player = ServerData.Instance.my_player;
		List<CardData> cards = new List<CardData>(player.myCards.Cards.Values);
		cards.AddRange(player.myDeck.Cards.Values);

		int enhanced = 0;
		foreach (CardData card in cards) {
			if (card.isEnhancing && EnhancementManager.GetRemainingTime(card, player) <= 0) {
				EnhancementManager.ChangeEnhanceStatus(card, player);
				enhanced++;
			}
		}

		if (goToEnhanceStatus) {
			goToEnhanceStatus = false;
			if (enhanced > 0) {
				GetComponent<CardEvolutionDisplay>().OpenNotification(enhanced + " enhanced card(s) ready to use");
			}
		}
	}
}
