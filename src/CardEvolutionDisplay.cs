using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The strip of evolving cards on the My Cards screen, each with its countdown, and the screen's
/// short notification popup. A collected card (EvolvableCardInfo.OpenDetail) joins the deck builder's
/// lists.
/// </summary>
public class CardEvolutionDisplay : MonoBehaviour {

	public static bool backFromEvolveScreen;

	// Named "Evolving Deck Panel": EvolvableCardInfo tells its own strip from other panels by it.
	public GameObject evolveDeckPanel;
	public GameObject evolvableCardPrefab;
	public RectTransform notificationPanel;
	public Text notificationText;

	List<EvolvableCardInfo> evolvingCards = new List<EvolvableCardInfo>();
	IEnumerator notification;

	IEnumerator Start () {
		notificationPanel.gameObject.SetActive(false);
		while (!Values.serverInitComplete()) {
			yield return null;
		}
		PlayerData player = ServerData.Instance.my_player;

		// EvolutionManager moves an evolving card out of the deck, so they are all in myCards.
		foreach (CardData card in player.myCards.Cards.Values) {
			if (card.isEvolving) {
				GameObject cardObj = Instantiate(evolvableCardPrefab) as GameObject;
				cardObj.transform.SetParent(evolveDeckPanel.transform, false);
				EvolvableCardInfo info = cardObj.GetComponent<EvolvableCardInfo>();
				info.InitCard(card, card.cardMeta);
				evolvingCards.Add(info);
				StartCoroutine(EvolutionManager.CountDown(EvolutionManager.GetRemainingTime(card, player), info.hourText, card, player));
			}
		}
		evolveDeckPanel.SetActive(evolvingCards.Count > 0);

		// Sent here from an "evolved" news item or the evolve screen.
		if (backFromEvolveScreen) {
			backFromEvolveScreen = false;
			if (evolvingCards.Count > 0) {
				OpenNotification("Tap on an evolved card to collect it");
			}
		}
	}

	void Update () {
		// A tile is destroyed when its card is collected; the card then goes into the lists.
		for (int i = evolvingCards.Count - 1; i >= 0; i--) {
			if (evolvingCards[i] == null) {
				CardData card = evolvingCards[i].cardData;
				evolvingCards.RemoveAt(i);
				if (!card.isEvolving) {
					GetComponent<DeckBuilder>().AddCard(card);
				}
			}
		}
	}

	/// <summary>
	/// Pops the message up for two seconds.
	/// </summary>
	public void OpenNotification (string message) {
		if (notification != null) {
			StopCoroutine(notification);
		}
		notification = ShowNotification(message);
		StartCoroutine(notification);
	}

	IEnumerator ShowNotification (string message) {
		notificationText.text = message;
		notificationPanel.gameObject.SetActive(true);
		notificationPanel.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		while (notificationPanel.localScale.x < 1.0f) {
			notificationPanel.localScale = Vector3.MoveTowards(notificationPanel.localScale, Vector3.one, 3 * Time.deltaTime);
			yield return null;
		}
		yield return new WaitForSeconds(2f);
		notificationPanel.gameObject.SetActive(false);
	}
}
